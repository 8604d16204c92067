/*
 * Builds three documents from an ElvomexClient, dating each one day earlier than the last, and
 * indexes the first alone and the other two in one batch. It then prints a relevance-ordered
 * search for "search" in the first document's part space, the suggestions for "se" and the phrases
 * of the second document.
 */
using System;
using System.Web.Util;
using Elvomex;

namespace Example
{
    /// <summary>
    /// Indexes three documents through ElvomexClient, then prints a search, suggestions and phrases.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Under Mono, HttpUtility's first escaping of a value otherwise reads the web configuration,
            // and ConfigurationManager then no longer finds the "elvomex" section.
            HttpEncoder.Current = new HttpEncoder();
            ElvomexClient client = new ElvomexClient();
            KDocument[] documents = new KDocument[3];
            string[] titles = { "Search engines", "Searching at home", "Cooking pasta" };
            string[] contents = { "An engine indexes pages. Search finds them!", "Home search: keys, phones; search again.", "Boil water, add salt." };
            for (int i = 0; i < documents.Length; i++)
            {
                documents[i] = client.CreateDocument();
                documents[i].Url = String.Format("http://example.org/doc/{0}", i);
                documents[i].Title = titles[i];
                documents[i].Content = contents[i];
                // Subtracts i days from the date CreateDocument set, so doc/0 keeps that date,
                // doc/1 is one day older and doc/2 two days older.
                documents[i].DocumentDate = documents[i].DocumentDate.AddDays(-i);
            }

            client.Index(documents[0]);
            // doc/1 and doc/2 go in one batch call, while doc/0 was sent on its own.
            client.BatchIndex(new[] { documents[1], documents[2] });

            // Asks for page 0 with up to 10 items, most relevant first, within the part space that
            // CreateDocument gave doc/0.
            KResult result = client.Search(documents[0].PartSpace, "search", KCriteria.RelationalDescending, 0, 10);
            Console.WriteLine(String.Format("Search \"search\" in {0}: {1} found", documents[0].PartSpace, result.ApproximateCount));
            foreach (KResultItem item in result.Items)
            {
                // The yyyy-MM-dd format prints only the date part of each item's DocumentDate.
                Console.WriteLine(String.Format("  {0} {1:yyyy-MM-dd} {2}", item.Url, item.DocumentDate, item.HTMLContent));
            }

            Console.WriteLine("Suggestions for \"se\": " + String.Join(", ", client.GetSugesstions("se")));
            // GetPhrases takes a Uri, so the stored Url string is parsed back into one here; the
            // Uri constructor throws on a malformed string.
            Console.WriteLine("Phrases of doc/1: " + String.Join(" | ", client.GetPhrases(new Uri(documents[1].Url))));
        }
    }
}
