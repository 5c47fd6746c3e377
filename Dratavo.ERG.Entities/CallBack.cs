/*
 * Declares callback signatures for handling HTTP responses, HTTP exceptions, web responses with a
 * state object, and DNS lookups returning IP addresses, each paired with a proxy address or state.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Dratavo.ERG.Entities
{
    public delegate void ProcessHttpResponse(System.Net.Http.HttpResponseMessage result, Uri proxyAddress);

    public delegate void ProcessHttpResponseException(Exception ex, Uri proxyAddress);

    public delegate void authCallBack(System.Net.WebResponse result, object state);

    public  delegate void dnsResolveCallback(IPAddress[] ipAddresses, object state);
}
