// Stand-in for the header collections of Microsoft.Http.Headers (WCF REST Starter Kit, not served
// on NuGet): header names and values, names compared without case.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Http.Headers
{
    public class HttpHeaders : Dictionary<string, string>
    {
        public HttpHeaders() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// One "Name: value" line a header.
        /// </summary>
        public override string ToString()
        {
            return String.Join(Environment.NewLine, this.Select(header => header.Key + ": " + header.Value));
        }
    }
}
