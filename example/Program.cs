/*
 * Loads the site data from a JSON file into the host and, if asked, applies a second JSON file of
 * changes. It then runs one command, named by the second remaining argument: a scheduled job, a
 * menu listing, or a call to the search, autocomplete, recommendations or login-tracking client.
 * Every client call uses the first engine language from the settings provider. Bad usage prints to
 * standard error and returns 2. A completed command uninitializes the host and returns 0.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Recommendations;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Jobs;
using EPiServer;
using EPiServer.Core;
using EPiServer.Scheduler;
using EPiServer.Shell.Navigation;
using StructureMap;

namespace Lorlatix.Example;

/// <summary>Usage: &lt;data.json&gt; [--changes changes.json] &lt;command&gt; [args]; see the README.</summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var list = args.ToList();
        var at = list.IndexOf("--changes");
        string changes = null;
        // --changes may appear anywhere, and it is removed together with its value, so what
        // remains is the data file, the command, then its arguments. Example: "data.json --changes
        // c.json search shoe" leaves [data.json, search, shoe]. A trailing --changes with no value
        // stays in the list as an ordinary argument.
        if (at >= 0 && at + 1 < list.Count) { changes = list[at + 1]; list.RemoveRange(at, 2); }
        if (list.Count < 2)
        {
            Console.Error.WriteLine("usage: <data.json> [--changes changes.json] full|incremental|orders|sitemap|menu|search <keyword>|autocomplete <keyword>|recommend|identify <user> <visitor>");
            return 2;
        }

        // The initial data is loaded before the modules start, but the changes are applied
        // afterwards, so the running modules see them.
        var engine = SiteData.StartHost(File.ReadAllText(list[0]));
        var container = engine.Container;
        if (changes != null)
            foreach (var line in SiteData.ApplyChanges(container, File.ReadAllText(changes))) Console.WriteLine("changed: " + line);

        // Takes index 0 of the engine languages, so an empty language list throws here before any
        // command runs.
        var language = new CultureInfo(container.GetInstance<ILorlatixSettingsProvider>().GetAllEngineLanguages()[0]);
        var arg = list.Skip(2).ToList();
        switch (list[1])
        {
            case "full": RunJob<FullIndexingJob>(container); break;
            case "incremental": RunJob<IncrementalIndexingJob>(container); break;
            // After the job runs, prints every media file in the tree under the global block
            // folder, with its text.
            case "orders": RunJob<OrderDataExportJob>(container); PrintMedia(container.GetInstance<IContentLoader>(), ContentReference.GlobalBlockFolder, ""); break;
            case "sitemap": RunJob<SitemapFetchJob>(container); PrintMedia(container.GetInstance<IContentLoader>(), ContentReference.GlobalBlockFolder, ""); break;
            case "menu":
                Console.WriteLine("Menu items under /global:");
                foreach (var item in container.GetInstance<MenuAssembler>().GetMenuItems("/global", 10)) Console.WriteLine($"  {item.Path}  {item.Text}");
                break;
            // The when guards send a wrong argument count to the default case, which reports an
            // error and returns 2.
            case "search" when arg.Count == 1:
                var found = container.GetInstance<SearchClient>().Search<LorlatixProductItem>(new SearchRequest { Keyword = arg[0], Language = language, PageNo = 1, MaxPerPage = 10 });
                Console.WriteLine($"{found.Pagination?.NofResults} result(s) for '{arg[0]}' ({language.Name}):");
                // Results and each document's list fields may be null; only the first value of
                // each field is shown.
                foreach (var r in found.Results ?? []) Console.WriteLine($"  {r.DocId}  {r.Document.ItemType?.FirstOrDefault()}  {r.Document.Name?.FirstOrDefault()}  {r.Document.Url?.FirstOrDefault()}");
                break;
            case "autocomplete" when arg.Count == 1:
                var suggested = container.GetInstance<SearchClient>().Autocomplete<LorlatixProductItem, LorlatixContentItem>(new AutocompleteRequest { Keyword = arg[0], Language = language, ProductCount = 5 });
                Console.WriteLine($"{suggested.ProductCount} product(s), {suggested.ContentCount} content item(s) for '{arg[0]}' ({language.Name}):");
                foreach (var p in suggested.Products ?? []) Console.WriteLine($"  product  {p.ProductName}  {p.Url}");
                foreach (var c in suggested.Content ?? []) Console.WriteLine($"  content  {c.Value}  {c.Url}");
                break;
            case "recommend":
                // The visitor, the visit and the single widget are fixed values.
                var widgets = container.GetInstance<RecommendationsClient>().GetWidgetItems(new RecommendationWidgetsRequest
                {
                    Language = language, VisitorId = "visitor-1", VisitId = "visit-1", WidgetUids = [new WidgetUid { WidgetGuid = "home-widget", UniqueId = "home" }],
                });
                Console.WriteLine($"Success: {widgets.IsSuccess} ({language.Name})");
                foreach (var w in widgets.WidgetItems ?? [])
                {
                    Console.WriteLine($"  widget {w.WidgetGuid}: {w.ItemsCount} item(s)");
                    foreach (var i in w.RecommendationItems ?? []) Console.WriteLine($"    {i.Id}  {i.ItemName}  {i.Url}");
                }
                break;
            case "identify" when arg.Count == 2:
                container.GetInstance<LoginTrackingClient>().TrackLogin(new LoginTrackingRequest { UserId = arg[0], VisitorId = arg[1], VisitId = "visit-1", Language = language });
                Console.WriteLine($"Login of user '{arg[0]}' tracked for visitor '{arg[1]}' ({language.Name}).");
                break;
            default:
                Console.Error.WriteLine($"Unknown command or wrong arguments: {string.Join(' ', list.Skip(1))}");
                return 2;
        }

        // Reached only by commands that succeeded; the error path returns 2 before this line.
        engine.Uninitialize();
        return 0;
    }

    /// <summary>Runs the job through the host's scheduler and prints its message as text; Ctrl+C asks it to stop.</summary>
    private static void RunJob<TJob>(IContainer container) where TJob : ScheduledJobBase
    {
        var runner = container.GetInstance<ScheduledJobRunner>();
        // Setting Cancel to true keeps the process alive. That happens only when the runner
        // accepts the stop request; otherwise Ctrl+C ends the process as usual.
        ConsoleCancelEventHandler stop = (_, e) =>
        {
            e.Cancel = runner.Stop(typeof(TJob));
            if (e.Cancel) Console.Error.WriteLine($"Stopping {typeof(TJob).Name}...");
        };
        Console.CancelKeyPress += stop;
        try
        {
            var message = runner.Run<TJob>();
            // Turns the HTML message into text. <br>, </pre> and <div> become newlines and other
            // tags are dropped, then runs of newlines collapse to one and entities are decoded.
            // Example: "Done<br><b>3</b> &amp; more" prints "Done", then "3 & more".
            var text = Regex.Replace(Regex.Replace(message, "<br>|</pre>|<div>", "\n"), "<[^>]+>", "");
            Console.WriteLine(WebUtility.HtmlDecode(Regex.Replace(text, "\n{2,}", "\n")).TrimEnd());
        }
        finally
        {
            // Removed in finally, so a later run does not keep a handler that stops this job type.
            Console.CancelKeyPress -= stop;
        }
    }

    /// <summary>Prints every media file under the folder, with its folder path and content.</summary>
    private static void PrintMedia(IContentLoader contents, ContentReference folder, string path)
    {
        // Subfolders are printed first, depth-first, each adding "/Name" to the path. The top
        // folder's path is "", so a file a.txt in subfolder Exports prints as "---
        // /Exports/a.txt".
        foreach (var child in contents.GetChildren<ContentFolder>(folder)) PrintMedia(contents, child.ContentLink, path + "/" + child.Name);
        // Files are decoded as UTF-8; a file with null binary data prints an empty body.
        foreach (var file in contents.GetChildren<MediaData>(folder))
            Console.WriteLine($"--- {path}/{file.Name}{Environment.NewLine}{Encoding.UTF8.GetString(file.BinaryData ?? []).TrimEnd()}");
    }
}
