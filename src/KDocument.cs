/*
 * Document sent as the JSON body when indexing. Its constructor is internal, so outside code gets
 * instances from ElvomexClient.CreateDocument, which fills part space, culture and date.
 */
using System;
using System.Collections.Generic;

namespace Elvomex
{
    public class KDocument
    {
        internal KDocument()
        {
            this.Fields = new Dictionary<string, string>();
        }

        public string Url { get; set; }
        public string PartSpace { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public Dictionary<string, string> Fields { get; set; }
        public string Tag { get; set; }
        public DateTime DocumentDate { get; set; }
        public string Culture { get; set; }
    }
}
