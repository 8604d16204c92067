/*
 * Carries the raw error body returned by the search service as its message.
 */
using System;

namespace Elvomex
{
    public class ElvomexException : Exception
    {
        public ElvomexException(string message)
            : base(message)
        {
        }
    }
}
