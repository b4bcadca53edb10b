/*
 * Replaces the CMS menu assembler so the Find admin screens can be hidden. When the
 * HideFindAdminScreens setting is on, every menu item whose path contains the Find path is dropped
 * from the assembled list.
 */
using EPiServer.ServiceLocation;
using EPiServer.Shell.Navigation;
using Dalnonix.Lorlatix.Client.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Initialization
{
    public class RemoveEpiFindMenuAssembler : MenuAssembler
    {
        public RemoveEpiFindMenuAssembler(IMenuProvider[] menuProviders, IServiceLocator container, ILorlatixSettingsProvider settingsProvider) : base(menuProviders, container)
        {
            _settingsProvider = settingsProvider;
        }

        public override IEnumerable<MenuItem> GetMenuItems(string parentPath, int relativeDepth)
        {
            var menuItems = base.GetMenuItems(parentPath, relativeDepth).ToList();

            // Settings are read on every call rather than cached here.
            var settings = _settingsProvider.GetSettings();
            if (!settings.HideFindAdminScreens)
            {
                return menuItems;
            }

            // This is a substring match, so the Find root and items below it, such as
            // /global/find/x, are removed. The ToList copy lets items be removed from menuItems
            // while looping.
            var findItems = menuItems.Where(x => x.Path.Contains(FindMenuPath)).ToList();
            if (findItems.Count == 0)
            {
                return menuItems;
            }

            foreach (var findItem in findItems)
            {
                menuItems.Remove(findItem);
            }

            return menuItems;
        }

        private const string FindMenuPath = "/global/find";
        private readonly ILorlatixSettingsProvider _settingsProvider;
    }
}
