/*
 * Exposes the search service's operations as methods, each building a fresh APIClient with the
 * stored key, setting method, resource and query, and running one request. Document operations
 * share the "documents" resource and differ by HTTP method and query: POST indexes one, PUT
 * indexes many, DELETE removes by url and part space, by part space alone, or with no query at
 * all. Read operations deserialize the reply into string arrays or KResult; service errors surface
 * as ElvomexException.
 */
using System;
using System.Configuration;
using Elvomex.Config;

namespace Elvomex
{
    public class ElvomexClient
    {
        /// <summary>
        /// Used by CreateDocument only when no "elvomex" section is configured.
        /// </summary>
        private const string defaultPartSpace = "ps";
        private const string defaultCulture = "en";

        /// <summary>
        /// Null after the parameterless constructor, which makes each APIClient read the key from
        /// configuration.
        /// </summary>
        private string apiKey;

        public ElvomexClient()
        {
        }

        public ElvomexClient(string apiKey)
        {
            this.apiKey = apiKey;
        }

        public KDocument CreateDocument()
        {
            // GetSection returns null when the section is absent, so the defaults apply; a section
            // of another type makes this cast throw.
            ElvomexConfigurationSection config = (ElvomexConfigurationSection)ConfigurationManager.GetSection("elvomex");
            // DocumentDate is local time from DateTime.Now; Url, Title, Content and Tag are left
            // for the caller to fill.
            KDocument document =
                new KDocument
                {
                    PartSpace = config == null ? defaultPartSpace : config.Document.DefaultPartSpace,
                    Culture = config == null ? defaultCulture : config.Document.DefaultCulture,
                    DocumentDate = DateTime.Now
                };

            return document;
        }

        public void Index(KDocument elvomexDocument)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "POST";
            client.Resource = "documents";
            client.Body = elvomexDocument;
            // The reply is parsed as object and discarded; only an exception signals failure.
            client.Execute();
        }

        public void BatchIndex(KDocument[] elvomexDocuments)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "PUT";
            client.Resource = "documents";
            client.Body = elvomexDocuments;
            client.Execute();
        }

        public void UnIndex(Uri uri, string partSpace)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "DELETE";
            client.Resource = "documents";
            // A null uri throws here, before any request is made, because AbsoluteUri is read.
            client.Query.Add("url", uri.AbsoluteUri);
            client.Query.Add("partSpace", partSpace);
            client.Execute();
        }

        public void Truncate()
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "DELETE";
            client.Resource = "documents";
            // No query entries are added, unlike UnIndex and DeletePartSpace on the same resource,
            // so the URL ends at "documents".
            client.Execute();
        }

        public string[] GetPartSpaces()
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "GET";
            client.Resource = "partspaces";

            return client.Execute<string[]>();
        }

        public void DeletePartSpace(string partSpace)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "DELETE";
            client.Resource = "documents";
            client.Query.Add("partSpace", partSpace);
            client.Execute();
        }

        public string[] GetPhrases(Uri uri)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "GET";
            client.Resource = "phrases";
            client.Query.Add("url", uri.AbsoluteUri);

            return client.Execute<string[]>();
        }

        public string[] GetSugesstions(string term)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "GET";
            client.Resource = "suggestions";
            client.Query.Add("term", term);

            return client.Execute<string[]>();
        }

        public KResult Search(string partSpace, string term, KCriteria criteria, int pageIndex, int pageLength)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "GET";
            client.Resource = "search";
            client.Query.Add("partSpace", partSpace);
            client.Query.Add("term", term);
            // The enum goes out as its number, for example ChronologicalDescending becomes "2".
            client.Query.Add("criteria", Convert.ToByte(criteria).ToString());
            client.Query.Add("pageIndex", pageIndex.ToString());
            client.Query.Add("pageLength", pageLength.ToString());

            return client.Execute<KResult>();
        }

        public KResult Search(string partSpace, string term, KCriteria criteria, int pageIndex, int pageLength, DateTime? startDate, DateTime? endDate)
        {
            APIClient client = new APIClient(apiKey);
            client.HttpMethod = "GET";
            client.Resource = "search";
            client.Query.Add("partSpace", partSpace);
            client.Query.Add("term", term);
            client.Query.Add("criteria", Convert.ToByte(criteria).ToString());
            client.Query.Add("pageIndex", pageIndex.ToString());
            client.Query.Add("pageLength", pageLength.ToString());

            // Dates are converted to UTC (an Unspecified kind counts as local) and sent as seconds
            // since the Unix epoch; one day after the epoch gives 86400, and Convert.ToInt64
            // rounds any fraction to the nearest whole second.
            if (startDate.HasValue)
                client.Query.Add("startEpoch", Convert.ToInt64((startDate.Value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString());

            if (endDate.HasValue)
                client.Query.Add("endEpoch", Convert.ToInt64((endDate.Value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString());

            return client.Execute<KResult>();
        }
    }
}
