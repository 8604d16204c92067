// Stand-in for the hosted search service that ElvomexClient calls: it answers only the requests
// APIClient sends, from documents kept in memory, so the library can run without the real service.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace SearchService
{
    /// <summary>
    /// A document as the client serializes KDocument.
    /// </summary>
    public class Document
    {
        public string Url { get; set; }
        public string PartSpace { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public Dictionary<string, string> Fields { get; set; }
        public string Tag { get; set; }
        public DateTime DocumentDate { get; set; }
        public string Culture { get; set; }
    }

    /// <summary>
    /// Listens on a prefix and serves {prefix}{key}/{resource} for the one key it accepts.
    /// </summary>
    public class SearchService
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly List<Document> documents = new List<Document>();
        private readonly string basePath;
        private readonly string key;

        public SearchService(string prefix, string key)
        {
            this.listener.Prefixes.Add(prefix);
            this.basePath = new Uri(prefix).AbsolutePath;
            this.key = key;
        }

        public static void Main(string[] args)
        {
            SearchService service = new SearchService(args[0], args[1]);
            service.Start();
            Console.WriteLine(String.Format("Search service stand-in listening on {0}", args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status = 200;
                object reply;
                try
                {
                    reply = this.Handle(context.Request, ref status);
                }
                catch (Exception ex)
                {
                    status = 400;
                    reply = new { Message = ex.Message };
                }

                byte[] bytes = Encoding.UTF8.GetBytes(this.serializer.Serialize(reply));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private object Handle(HttpListenerRequest request, ref int status)
        {
            string[] path = request.Url.AbsolutePath.Substring(this.basePath.Length).Split('/');
            if (path[0] != this.key)
            {
                status = 401;
                return new { Message = "Invalid API key" };
            }

            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            var query = request.QueryString;
            string route = request.HttpMethod + " " + (path.Length > 1 ? path[1] : String.Empty);
            lock (this.documents)
            {
                switch (route)
                {
                    case "POST documents":
                        return this.Store(new[] { this.serializer.Deserialize<Document>(body) });
                    case "PUT documents":
                        return this.Store(this.serializer.Deserialize<Document[]>(body));
                    case "DELETE documents":
                        return this.documents.RemoveAll(d => Matches(d.Url, query["url"]) && Matches(d.PartSpace, query["partSpace"]));
                    case "GET partspaces":
                        return this.documents.Select(d => d.PartSpace).Distinct().ToArray();
                    case "GET phrases":
                        Document document = this.documents.FirstOrDefault(d => d.Url == query["url"]);
                        if (document == null)
                        {
                            status = 404;
                            return new { Message = String.Format("No document has the url {0}", query["url"]) };
                        }
                        return Phrases(document).ToArray();
                    case "GET suggestions":
                        return this.documents
                            .SelectMany(d => Regex.Matches(Text(d), @"\w+").Cast<Match>().Select(m => m.Value))
                            .Where(w => w.StartsWith(query["term"], StringComparison.OrdinalIgnoreCase))
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .OrderBy(w => w, StringComparer.OrdinalIgnoreCase)
                            .ToArray();
                    case "GET search":
                        return this.Search(query["partSpace"], query["term"], Int32.Parse(query["criteria"]), Int32.Parse(query["pageIndex"]), Int32.Parse(query["pageLength"]), query["startEpoch"], query["endEpoch"]);
                    default:
                        status = 404;
                        return new { Message = String.Format("No resource answers {0}", route) };
                }
            }
        }

        private int Store(Document[] stored)
        {
            foreach (Document document in stored)
            {
                this.documents.RemoveAll(d => d.Url == document.Url && d.PartSpace == document.PartSpace);
                this.documents.Add(document);
            }
            return stored.Length;
        }

        private object Search(string partSpace, string term, int criteria, int pageIndex, int pageLength, string startEpoch, string endEpoch)
        {
            Stopwatch watch = Stopwatch.StartNew();
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime start = startEpoch == null ? DateTime.MinValue : epoch.AddSeconds(Int64.Parse(startEpoch));
            DateTime end = endEpoch == null ? DateTime.MaxValue : epoch.AddSeconds(Int64.Parse(endEpoch));
            Regex pattern = new Regex(Regex.Escape(term), RegexOptions.IgnoreCase);

            var matches = this.documents
                .Where(d => d.PartSpace == partSpace && pattern.IsMatch(Text(d)))
                .Where(d => d.DocumentDate >= start && d.DocumentDate <= end);
            Func<Document, int> occurrences = d => pattern.Matches(Text(d)).Count;
            switch (criteria)
            {
                case 0: matches = matches.OrderByDescending(occurrences); break;
                case 1: matches = matches.OrderBy(occurrences); break;
                case 2: matches = matches.OrderByDescending(d => d.DocumentDate); break;
                default: matches = matches.OrderBy(d => d.DocumentDate); break;
            }

            List<Document> found = matches.ToList();
            var items = found.Skip(pageIndex * pageLength).Take(pageLength).Select(d => new
            {
                d.Url,
                d.Title,
                d.Content,
                HTMLContent = pattern.Replace(d.Content ?? String.Empty, "<b>$0</b>"),
                d.Fields,
                d.DocumentDate,
                Phrases = Phrases(d).Where(p => pattern.IsMatch(p)).ToArray()
            }).ToArray();

            return new
            {
                ApproximateCount = found.Count,
                Phrases = items.SelectMany(i => i.Phrases).Distinct().ToArray(),
                Items = items,
                Duration = watch.Elapsed.TotalSeconds
            };
        }

        private static bool Matches(string value, string filter)
        {
            return String.IsNullOrEmpty(filter) || value == filter;
        }

        private static string Text(Document document)
        {
            return document.Title + "\n" + document.Content;
        }

        private static IEnumerable<string> Phrases(Document document)
        {
            return Regex.Split(Text(document), @"[.,;:!?\r\n]")
                .Select(p => p.Trim())
                .Where(p => p.Length > 0);
        }
    }
}
