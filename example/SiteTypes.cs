using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Core;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Shell.Navigation;

namespace Lorlatix.Example;

// The site's content types, as a real site defines them; [IncludeInLorlatix] properties go into the index.
public class Node : NodeContent { }

public class Product : ProductContent
{
    [IncludeInLorlatix] public string Brand { get; set; }
}

public class Variant : VariationContent
{
    [IncludeInLorlatix] public string Color { get; set; }
    [IncludeInLorlatix] public string Size { get; set; }
}

public class Bundle : BundleContent { }

public class Package : PackageContent { }

public class Page : PageData { }

/// <summary>The admin menu items of the site and its other add-ons (from the data file).</summary>
public class SiteMenuProvider(IEnumerable<MenuItem> items) : IMenuProvider
{
    public IEnumerable<MenuItem> GetMenuItems() => items;
}
