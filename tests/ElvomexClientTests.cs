/*
 * ServiceFixture runs one in-memory SearchService for the whole test class. xUnit creates a new
 * ElvomexClientTests for each test, and its constructor calls Truncate, so every test begins with
 * an empty store. The Document helper gives each document the title "Title" and a date offset in
 * whole days from UTC now. Urls reduces a search to its item Urls. Each expected value follows
 * from the shown SearchService rules on matching, ordering, paging and splitting.
 */
using System;
using System.Linq;
using System.Web.Util;
using Elvomex;
using Xunit;

namespace Elvomex.Tests
{
    /// <summary>
    /// Starts the stand-in search service for the tests and stops it after the last one.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// The service strips the prefix path /search/v1/ from each request and then answers only
        /// when the next path segment is exactly test-key.
        /// </summary>
        private readonly SearchService.SearchService service = new SearchService.SearchService("http://127.0.0.1:8766/search/v1/", "test-key");

        public ServiceFixture()
        {
            // Under Mono, HttpUtility's first escaping of a value otherwise reads the web configuration,
            // and ConfigurationManager then no longer finds the "elvomex" section.
            HttpEncoder.Current = new HttpEncoder();
            // Local time runs away from UTC, so a local date taken as UTC shows in the results.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // TimeZoneInfo caches the local zone, so without this call the TZ change would not
            // affect later conversions between local time and UTC.
            TimeZoneInfo.ClearCachedData();
            // The listener is started before its thread, so requests sent straight after Start
            // wait in its queue instead of failing.
            this.service.Start();
        }

        public void Dispose()
        {
            this.service.Stop();
        }
    }

    /// <summary>
    /// One test a job of ElvomexClient, each starting from an empty service.
    /// </summary>
    public class ElvomexClientTests : IClassFixture<ServiceFixture>
    {
        private readonly ElvomexClient client = new ElvomexClient();

        public ElvomexClientTests()
        {
            // xUnit builds the fixture before this instance, so the service is already up when
            // Truncate runs.
            this.client.Truncate();
        }

        private KDocument Document(string url, string partSpace, string content, int days = 0)
        {
            KDocument document = this.client.CreateDocument();
            document.Url = url;
            document.PartSpace = partSpace;
            document.Title = "Title";
            document.Content = content;
            // Dates are set in UTC on purpose, so the date bounds in
            // SearchLeavesOutDatesOutsideBounds are checked against UTC instants.
            document.DocumentDate = DateTime.UtcNow.AddDays(days);
            return document;
        }

        private string[] Urls(string partSpace, string term, KCriteria criteria = KCriteria.ChronologicalAscending, int pageIndex = 0, int pageLength = 10)
        {
            return this.client.Search(partSpace, term, criteria, pageIndex, pageLength).Items.Select(i => i.Url).ToArray();
        }

        [Fact]
        public void CreateDocumentTakesConfiguredDefaults()
        {
            DateTime before = DateTime.Now;
            KDocument document = this.client.CreateDocument();
            Assert.Equal("tests", document.PartSpace);
            Assert.Equal("fr", document.Culture);
            Assert.InRange(document.DocumentDate, before, DateTime.Now);
        }

        [Fact]
        public void IndexedDocumentIsFound()
        {
            this.client.Index(this.Document("http://t/1", "tests", "alpha beta"));
            // The service escapes the term and matches without regard to case, so "BETA" finds
            // "alpha beta".
            Assert.Equal(new[] { "http://t/1" }, this.Urls("tests", "BETA"));
        }

        [Fact]
        public void BatchIndexStoresEveryDocument()
        {
            this.client.BatchIndex(new[] { this.Document("http://t/1", "tests", "word", -1), this.Document("http://t/2", "tests", "a word") });
            // With ascending chronological order, t/1, dated a day earlier, comes before t/2.
            Assert.Equal(new[] { "http://t/1", "http://t/2" }, this.Urls("tests", "word"));
        }

        [Fact]
        public void SearchOrdersByCriteriaAndPages()
        {
            this.client.BatchIndex(new[] {
                this.Document("http://t/once", "tests", "term", -2),
                this.Document("http://t/thrice", "tests", "term term term", -1),
                this.Document("http://t/twice", "tests", "term term") });
            // Counts of "term" in "Title\n" plus the content are 1, 3 and 2, so relevance order is
            // thrice, twice, once. ApproximateCount counts all 3 matches before paging, and page 0
            // of length 2 takes the first two.
            KResult page = this.client.Search("tests", "term", KCriteria.RelationalDescending, 0, 2);
            Assert.Equal(3, page.ApproximateCount);
            Assert.Equal(new[] { "http://t/thrice", "http://t/twice" }, page.Items.Select(i => i.Url));
            // Page 1 skips 1×2 items and leaves only once.
            Assert.Equal(new[] { "http://t/once" }, this.Urls("tests", "term", KCriteria.RelationalDescending, 1, 2));
            // The dates are 0, −1 and −2 days, so the newest-first order is twice, thrice, once.
            Assert.Equal(new[] { "http://t/twice", "http://t/thrice", "http://t/once" }, this.Urls("tests", "term", KCriteria.ChronologicalDescending));
        }

        [Fact]
        public void SearchLeavesOutDatesOutsideBounds()
        {
            this.client.BatchIndex(new[] { this.Document("http://t/old", "tests", "news", -10), this.Document("http://t/mid", "tests", "news", -5), this.Document("http://t/new", "tests", "news") });
            // The bounds run from −6 to −1 days, which keeps only mid at −5; old at −10 and new at
            // 0 fall outside.
            KResult result = this.client.Search("tests", "news", KCriteria.ChronologicalAscending, 0, 10, DateTime.UtcNow.AddDays(-6), DateTime.UtcNow.AddDays(-1));
            Assert.Equal("http://t/mid", Assert.Single(result.Items).Url);
            // These bounds are local Tokyo times. The assert passes only if they reach the service
            // as UTC instants: read as UTC, they would lie nine hours ahead and miss new, which is
            // dated UtcNow.
            result = this.client.Search("tests", "news", KCriteria.ChronologicalAscending, 0, 10, DateTime.Now.AddHours(-2), DateTime.Now.AddHours(1));
            Assert.Equal("http://t/new", Assert.Single(result.Items).Url);
        }

        [Fact]
        public void UnIndexRemovesOneDocument()
        {
            this.client.BatchIndex(new[] { this.Document("http://t/1", "tests", "word"), this.Document("http://t/1", "other", "word"), this.Document("http://t/2", "tests", "word", 1) });
            // The service deletes only documents that match both the url and the partSpace
            // filters, so the copy of t/1 in "other" stays.
            this.client.UnIndex(new Uri("http://t/1"), "tests");
            Assert.Equal(new[] { "http://t/2" }, this.Urls("tests", "word"));
            Assert.Equal(new[] { "http://t/1" }, this.Urls("other", "word"));
        }

        [Fact]
        public void DeletePartSpaceKeepsTheOthers()
        {
            this.client.BatchIndex(new[] { this.Document("http://t/1", "tests", "word"), this.Document("http://t/2", "other", "word") });
            this.client.DeletePartSpace("other");
            Assert.Equal(new[] { "tests" }, this.client.GetPartSpaces());
        }

        [Fact]
        public void TruncateRemovesEverything()
        {
            this.client.BatchIndex(new[] { this.Document("http://t/1", "tests", "word"), this.Document("http://t/2", "other", "word") });
            this.client.Truncate();
            Assert.Empty(this.client.GetPartSpaces());
        }

        [Fact]
        public void GetPhrasesSplitsTheDocument()
        {
            this.client.Index(this.Document("http://t/1", "tests", "One, two; three!\nfour."));
            // The text is "Title\n" plus the content, split at . , ; : ! ? and line breaks, then
            // trimmed. Empty pieces, such as the one after the final period, are dropped.
            Assert.Equal(new[] { "Title", "One", "two", "three", "four" }, this.client.GetPhrases(new Uri("http://t/1")));
        }

        [Fact]
        public void GetSugesstionsListsWordsStartingWithTheTerm()
        {
            this.client.BatchIndex(new[] { this.Document("http://t/1", "tests", "Search engines"), this.Document("http://t/2", "other", "sea searching") });
            // Suggestions come from every part space and from titles too. "Search", "sea" and
            // "searching" start with SEA when case is ignored, and sorting without case gives sea,
            // Search, searching.
            Assert.Equal(new[] { "sea", "Search", "searching" }, this.client.GetSugesstions("SEA"));
        }

        [Fact]
        public void WrongKeyEndsInServiceMessage()
        {
            ElvomexException exception = Assert.Throws<ElvomexException>(() => new ElvomexClient("wrong").GetPartSpaces());
            // The service answers a wrong key with 401 and the JSON body {"Message":"Invalid API
            // key"}. The test expects that raw body as the exception message.
            Assert.Equal("{\"Message\":\"Invalid API key\"}", exception.Message);
        }
    }
}
