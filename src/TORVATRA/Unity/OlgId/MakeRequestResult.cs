/*
 * Public copy of a network request result, exposing its rc as StatusCode along with the body and
 * headers.
 */
using System.Collections.Generic;

namespace TORVATRA.Unity.OlgId
{
    public struct MakeRequestResult
    {
        public int StatusCode;
        public string Body;
        public Dictionary<string, string> Headers;

        internal MakeRequestResult(Net.MakeRequestResult result)
        {
            StatusCode = result.rc;
            Body = result.body;
            Headers = result.headers;
        }
    }
}
