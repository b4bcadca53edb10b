// Stands in for the hosted search/recommendations/tracking service: every endpoint the client
// library calls, answered from what was sent and kept in memory per engine.
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorlatixService;

public static class ServiceApp
{
    sealed class Index
    {
        public Dictionary<string, JObject> Items = new();
        public Dictionary<string, JObject> Nodes = new();
    }

    sealed class Engine
    {
        public string Language, ApiKey, TrackingKey, Current;
        public int Created;
        public Dictionary<string, Index> Indexes = new(StringComparer.OrdinalIgnoreCase);
    }

    sealed class Failure(int status, string text) : Exception(text)
    {
        public int Status = status;
    }

    const string ChildItems = "hawk_child_attributes";

    /// <summary>Builds the app; "--engine language:apiKey:trackingKey" may be given many times.</summary>
    public static WebApplication Create(string[] args)
    {
        var engines = new List<Engine>();
        var rest = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] != "--engine") { rest.Add(args[i]); continue; }
            var p = i + 1 < args.Length ? args[++i].Split(':') : [];
            if (p.Length != 3) throw new ArgumentException("--engine takes <language>:<apiKey>:<trackingKey>");
            engines.Add(new Engine { Language = p[0], ApiKey = p[1], TrackingKey = p[2] });
        }

        var builder = WebApplication.CreateBuilder(rest.ToArray());
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();

        // Indexing, hierarchy, identify and sitemap-URL calls name their engine by the API key header.
        void ByKey(string method, string path, Func<Engine, JObject, HttpRequest, object> f) =>
            app.MapMethods(path, [method], (HttpRequest r) => Handle(r, method == "POST", body =>
            {
                var key = r.Headers["X-LorlaTix-ApiKey"].ToString();
                var e = engines.FirstOrDefault(x => x.ApiKey == key) ?? throw new Failure(401, "Unknown or missing X-LorlaTix-ApiKey header.");
                return f(e, body, r);
            }));
        // Search, autocomplete and recommendation calls name their engine by ClientGuid (the tracking key).
        void ByGuid(string path, Func<Engine, JObject, object> f) =>
            app.MapPost(path, (HttpRequest r) => Handle(r, true, body =>
            {
                var guid = Str(body, "ClientGuid");
                var e = engines.FirstOrDefault(x => x.TrackingKey == guid) ?? throw new Failure(401, $"Unknown ClientGuid '{guid}'.");
                return f(e, body);
            }));

        ByKey("POST", "/api/v2/indexing/create", (e, b, _) =>
        {
            var suffix = Str(b, "Suffix") ?? "";
            var name = $"{e.Language}-{DateTime.UtcNow:yyyyMMddHHmmss}-{++e.Created}";
            name += (suffix.Length > 0 && char.IsLetterOrDigit(suffix[0]) ? "-" : "") + suffix;
            e.Indexes[name] = new Index();
            return new { IndexName = name };
        });
        ByKey("GET", "/api/v2/indexing", (e, _, _) => e.Indexes.Count == 0
            ? throw new Failure(400, $"Engine {e.Language} has no indexes.")
            : new { IndexNames = e.Indexes.Keys.ToList(), Message = $"{e.Indexes.Count} index(es) in engine {e.Language}." });
        ByKey("GET", "/api/v2/indexing/current", (e, _, _) =>
            new { IndexName = e.Current ?? throw new Failure(404, $"Engine {e.Language} has no current index.") });
        ByKey("POST", "/api/v2/indexing/set-current", (e, b, _) =>
        {
            e.Current = Name(e, b);
            return new { IndexName = e.Current };
        });
        ByKey("POST", "/api/v2/indexing/delete-index", (e, b, _) =>
        {
            var name = Name(e, b);
            e.Indexes.Remove(name);
            if (name == e.Current) e.Current = null;
            return new { IndexName = name, Deleted = true };
        });
        ByKey("POST", "/api/v2/indexing/rebuild-all", (e, b, _) =>
        {
            var idx = Find(e, b);
            return new { IndexName = Name(e, b), Items = idx.Items.Count, Hierarchies = idx.Nodes.Count };
        });
        ByKey("POST", "/api/v2/indexing/index-items", (e, b, _) => IndexItems(Find(e, b), b));
        ByKey("POST", "/api/v2/indexing/delete-items", (e, b, _) =>
        {
            var idx = Find(e, b);
            return new { Deleted = Values(Get(b, "Ids")).Count(idx.Items.Remove) };
        });
        ByKey("POST", "/api/hierarchy/upsert", (e, b, _) =>
        {
            var idx = Find(e, b);
            var nodes = (Get(b, "Hierarchies") as JArray ?? []).OfType<JObject>().ToList();
            if (nodes.Any(n => string.IsNullOrEmpty(Str(n, "HierarchyId"))))
                throw new Failure(400, "Every hierarchy node needs a HierarchyId.");
            nodes.ForEach(n => idx.Nodes[Str(n, "HierarchyId")] = n);
            return new { Upserted = nodes.Count };
        });
        ByKey("POST", "/api/hierarchy/delete-items", (e, b, _) =>
        {
            var idx = Find(e, b);
            return new { Deleted = Values(Get(b, "Ids")).Count(idx.Nodes.Remove) };
        });
        ByKey("POST", "/api/hierarchy/rebuild", (e, b, _) =>
        {
            // Roots have no parent or themselves as parent; orphans name a parent that is not there.
            var idx = Find(e, b);
            string Parent(JObject n) => Str(n, "ParentHierarchyId") is { Length: > 0 } p && p != Str(n, "HierarchyId") ? p : null;
            return new
            {
                Nodes = idx.Nodes.Count,
                Roots = idx.Nodes.Values.Count(n => Parent(n) == null),
                Orphans = idx.Nodes.Values.Where(n => Parent(n) is { } p && !idx.Nodes.ContainsKey(p)).Select(n => Str(n, "HierarchyId")).ToList()
            };
        });
        ByKey("POST", "/api/identify", (e, b, _) =>
            string.IsNullOrEmpty(Str(b, "UserId")) || string.IsNullOrEmpty(Str(b, "VisitorId"))
                ? throw new Failure(400, "Identify needs UserId and VisitorId.")
                : new { UserId = Str(b, "UserId"), VisitorId = Str(b, "VisitorId"), VisitId = Str(b, "VisitId") });
        ByKey("GET", "/api/v9/sitemap/url", (e, _, r) => $"{r.Scheme}://{r.Host}/sitemaps/{e.Language}.zip");
        app.MapGet("/sitemaps/{language}.zip", (HttpRequest r, string language) => Handle(r, false, _ =>
            Sitemap(engines.FirstOrDefault(x => x.Language == language) ?? throw new Failure(404, $"No engine {language}."))));

        ByGuid("/api/v2/search", Search);
        ByGuid("/api/v2/autocomplete", Autocomplete);
        ByGuid("/api/recommendation/v2/getwidgetitems", (e, b) => Recommend(e,
            (Get(b, "WidgetUids") as JArray ?? []).OfType<JObject>().Select(w => (w, Get(b, "ContextProperties")))));
        ByGuid("/api/recommendation/v2/getbulkwidgetitems", (e, b) => Recommend(e,
            (Get(b, "Widgets") as JArray ?? []).OfType<JObject>().Select(w => (w, Get(w, "ContextProperties")))));
        return app;

        // Reads the body, runs the handler under one lock and turns a Failure into its status and text.
        async Task<IResult> Handle(HttpRequest r, bool readBody, Func<JObject, object> f)
        {
            try
            {
                var body = new JObject();
                if (readBody)
                {
                    var text = await new StreamReader(r.Body).ReadToEndAsync();
                    try { body = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? body; }
                    catch (JsonException x) { throw new Failure(400, "The body is not a JSON object: " + x.Message); }
                }
                lock (engines)
                {
                    var answer = f(body);
                    return answer as IResult ?? Results.Text(JsonConvert.SerializeObject(answer), "application/json");
                }
            }
            catch (Failure x)
            {
                return Results.Text(x.Message, "text/plain", null, x.Status);
            }
        }
    }

    static JToken Get(JObject o, string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);

    static string Str(JObject o, string name) => (Get(o, name) as JValue)?.Value?.ToString();

    /// <summary>The scalar values of a field stored as a scalar or a list of scalars.</summary>
    static IEnumerable<string> Values(JToken t) => t switch
    {
        JArray a => a.OfType<JValue>().Where(v => v.Value != null).Select(v => v.Value.ToString()),
        JValue { Value: not null } v => [v.Value.ToString()],
        _ => []
    };

    static string First(JObject item, string name) => Values(Get(item, name)).FirstOrDefault();

    static int Positive(JObject o, string name, int fallback) => (int?)Get(o, name) is int v && v > 0 ? v : fallback;

    static bool IsFlat(JToken t) => t is JValue || t is JArray a && a.All(v => v is JValue);

    static string Name(Engine e, JObject b)
    {
        var name = Str(b, "IndexName");
        if (string.IsNullOrEmpty(name)) throw new Failure(400, "IndexName is required.");
        return e.Indexes.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? throw new Failure(404, $"Index '{name}' does not exist in engine {e.Language}.");
    }

    static Index Find(Engine e, JObject b) => e.Indexes[Name(e, b)];

    /// <summary>The named index, or the current one when the request names none.</summary>
    static Index Searched(Engine e, JObject b) => !string.IsNullOrEmpty(Str(b, "IndexName")) ? Find(e, b)
        : e.Current != null ? e.Indexes[e.Current] : throw new Failure(400, $"Engine {e.Language} has no current index to search.");

    static object IndexItems(Index idx, JObject b)
    {
        var results = new List<object>();
        int ok = 0, failed = 0, warned = 0;
        foreach (var token in Get(b, "Items") as JArray ?? [])
        {
            var item = token as JObject;
            var id = item == null ? null : First(item, "Id");
            if (string.IsNullOrEmpty(id))
            {
                failed++;
                results.Add(new { Item = token.ToString(Formatting.None), Status = "Error", Message = "The item has no Id." });
                continue;
            }
            // Fields that are neither a scalar nor a list of scalars are dropped and reported.
            JObject Strip(JObject o, bool top)
            {
                var dropped = new JObject();
                foreach (var p in o.Properties().Where(p => !IsFlat(p.Value) && !(top && p.Name == ChildItems)).ToList())
                {
                    dropped.Add(p.Name, p.Value);
                    p.Remove();
                }
                return dropped;
            }
            var ignored = Strip(item, true);
            var children = (item[ChildItems] as JArray ?? []).OfType<JObject>().Select(c => Strip(c, false)).ToList();
            var warn = ignored.Count > 0 || children.Any(c => c.Count > 0);
            idx.Items[id] = item;
            if (warn) warned++; else ok++;
            results.Add(new
            {
                Item = id,
                Status = warn ? "Warning" : "Success",
                Message = warn ? "Indexed; some fields were ignored." : "Indexed.",
                IgnoredFields = ignored.Count > 0 ? ignored.ToString(Formatting.None) : null,
                IgnoredChildItems = children.Any(c => c.Count > 0) ? JsonConvert.SerializeObject(children) : null
            });
        }
        return new
        {
            Status = failed > 0 ? "Error" : warned > 0 ? "Warning" : "Success",
            Summary = new { Total = results.Count, Succeeded = ok, Failed = failed, Warnings = warned },
            Items = results
        };
    }

    /// <summary>Fields that only key or type an item: ids and type markers, not words to search.</summary>
    static readonly HashSet<string> KeyFields = new(StringComparer.OrdinalIgnoreCase)
        { "Id", "It", "ContentLink", "ParentLink", "CatalogId", "SiteId", "ItemType", "Category" };

    static string[] Words(string text) => Regex.Split(text ?? "", @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).ToArray();

    /// <summary>Whether a word of the text starts with the keyword word, ignoring case.</summary>
    static bool HasWord(string text, string word) => Words(text).Any(t => t.StartsWith(word, StringComparison.OrdinalIgnoreCase));

    /// <summary>Items whose text has a word starting with each word of the keyword, with their score, best first.</summary>
    static List<(JObject Item, int Score, string Fragment)> Match(Index idx, string keyword)
    {
        var words = Words(keyword);
        return idx.Items.Values.Select(item =>
        {
            var texts = item.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String
                && !KeyFields.Contains(v.Ancestors().OfType<JProperty>().First().Name)).Select(v => (string)v).ToList();
            var hits = words.Select(w => texts.Count(t => HasWord(t, w))).ToList();
            var fragment = words.Length == 0 ? null : texts.FirstOrDefault(t => HasWord(t, words[0]));
            return (item, Score: hits.Contains(0) ? -1 : hits.Sum(), fragment);
        }).Where(m => m.Score >= 0).OrderByDescending(m => m.Score).ToList();
    }

    static object Result((JObject Item, int Score, string Fragment) m) =>
        new { DocId = First(m.Item, "Id"), Score = m.Score, Document = m.Item, BestFragment = m.Fragment, IsPin = false };

    static object Search(Engine e, JObject b)
    {
        var selections = (Get(b, "FacetSelections") as JObject ?? []).Properties()
            .Select(p => (Field: p.Name, Accepted: Values(p.Value).ToList())).Where(s => s.Accepted.Count > 0).ToList();
        // An item passes a facet when the field (on the item or one of its children) holds an accepted value.
        var found = Match(Searched(e, b), Str(b, "Keyword")).Where(m => selections.All(s =>
            m.Item.Descendants().OfType<JProperty>().Where(p => p.Name.Equals(s.Field, StringComparison.OrdinalIgnoreCase))
                .SelectMany(p => Values(p.Value)).Any(v => s.Accepted.Contains(v, StringComparer.OrdinalIgnoreCase)))).ToList();
        int perPage = Positive(b, "MaxPerPage", 10), page = Positive(b, "PageNo", 1);
        return new
        {
            Success = true,
            Keyword = Str(b, "Keyword"),
            Pagination = new { NofResults = found.Count, CurrentPage = page, MaxPerPage = perPage, NofPages = (found.Count + perPage - 1) / perPage },
            Results = found.Skip((page - 1) * perPage).Take(perPage).Select(Result).ToList(),
            Selections = selections.ToDictionary(s => s.Field, s => new { Label = s.Field, Items = s.Accepted.Select(v => new { Label = v, Value = v }) })
        };
    }

    static object Autocomplete(Engine e, JObject b)
    {
        var idx = Searched(e, b);
        var keyword = Str(b, "Keyword") ?? "";
        var take = Positive(b, "ProductCount", 5);
        var found = Match(idx, keyword);
        var products = found.Where(m => First(m.Item, "It") == "product").Take(take).Select(m => new
        {
            ProductName = First(m.Item, "DisplayName") ?? First(m.Item, "Name"),
            Sku = First(m.Item, "Code") ?? First(m.Item, "Id"),
            Image = First(m.Item, "ImageUrl"),
            Url = First(m.Item, "Url"),
            Results = Result(m)
        }).ToList();
        var content = found.Where(m => First(m.Item, "It") == "content").Take(take).Select(m => new
        {
            Value = First(m.Item, "Name"), RawValue = First(m.Item, "Name"), Url = First(m.Item, "Url"), Results = Result(m)
        }).ToList();
        var categories = idx.Nodes.Values.Where(h => (Str(h, "Name") ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase))
            .Take(take).Select(h => new { Value = Str(h, "Name"), RawValue = Str(h, "HierarchyId") }).ToList();
        return new
        {
            Count = products.Count + content.Count + categories.Count,
            ProductCount = products.Count,
            ContentCount = content.Count,
            Products = products,
            Content = content,
            Categories = categories,
            KeywordField = keyword
        };
    }

    /// <summary>Products of the current index for each widget, leaving out items its context names.</summary>
    static object Recommend(Engine e, IEnumerable<(JObject Widget, JToken Context)> widgets)
    {
        var idx = e.Current == null ? null : e.Indexes[e.Current];
        var items = widgets.Select(w =>
        {
            var context = (w.Context as JObject ?? []).Properties().SelectMany(p => Values(p.Value)).ToHashSet();
            var recs = (idx?.Items.Values ?? Enumerable.Empty<JObject>())
                .Where(i => First(i, "It") == "product" && !context.Contains(First(i, "Id"))).Take(10)
                .Select((i, n) => new
                {
                    Id = First(i, "Id"), ItemName = First(i, "DisplayName") ?? First(i, "Name"), Sku = First(i, "Code"),
                    Url = First(i, "Url"), ImageUrl = First(i, "ImageUrl"), ItemIndex = n
                }).ToList();
            return new { WidgetGuid = Str(w.Widget, "WidgetGuid"), WidgetName = Str(w.Widget, "UniqueId"), RecommendationItems = recs, ItemsCount = recs.Count };
        }).ToList();
        return new { WidgetItems = items, IsSuccess = idx != null, RequestId = Guid.NewGuid().ToString("N") };
    }

    /// <summary>A zip with one sitemap file per item type, listing the current index's item URLs.</summary>
    static IResult Sitemap(Engine e)
    {
        var idx = e.Current == null ? throw new Failure(404, $"Engine {e.Language} has no current index.") : e.Indexes[e.Current];
        XNamespace ns = "http://www.sitemaps.org/schemas/sitemap/0.9";
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            foreach (var group in idx.Items.Values.GroupBy(i => First(i, "It") ?? "item"))
            {
                var urls = group.SelectMany(i => Values(Get(i, "Url"))).Distinct();
                using var w = new StreamWriter(zip.CreateEntry($"sitemap-{group.Key}.xml").Open(), new System.Text.UTF8Encoding(false));
                new XDocument(new XElement(ns + "urlset", urls.Select(u => new XElement(ns + "url", new XElement(ns + "loc", u))))).Save(w);
            }
        }
        return Results.File(ms.ToArray(), "application/x-zip-compressed", $"sitemap-{e.Language}.zip");
    }
}
