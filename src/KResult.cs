/*
 * Shapes of a search reply, filled by JavaScriptSerializer from the JSON by property name; KResult
 * holds timing, approximate count and phrases for the query, and one KResultItem per returned
 * item.
 */
using System;
using System.Collections.Generic;

namespace Elvomex
{
    public class KResultItem
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string HTMLContent { get; set; }
        public Dictionary<string, string> Fields { get; set; }
        public string[] Phrases { get; set; }
        public DateTime DocumentDate { get; set; }
    }

    public class KResult
    {
        public double Duration { get; set; }
        public int ApproximateCount { get; set; }
        public string[] Phrases { get; set; }
        public KResultItem[] Items { get; set; }
    }
}
