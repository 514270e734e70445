using System.Collections.Specialized;
using System.Net;
using System.Web;

namespace AncientDesk.Tests.Import;

/// <summary>
/// Answers each request from its URL as the source would, with the documents the test builds;
/// a URL the test does not serve gets 404. Records every URL asked for.
/// </summary>
internal sealed class FakeSource(Func<HttpRequestMessage, HttpResponseMessage?> answer) : HttpMessageHandler
{
    public List<Uri> Requests { get; } = [];

    public HttpClient Client() => new(this);

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Requests.Add(request.RequestUri!);
        return Task.FromResult(answer(request) ?? new HttpResponseMessage(HttpStatusCode.NotFound));
    }

    public static HttpResponseMessage Ok(string body) => new(HttpStatusCode.OK) { Content = new StringContent(body) };

    public static NameValueCollection Query(Uri uri) => HttpUtility.ParseQueryString(uri.Query);

    /// <summary>An Atom feed whose entries carry the given ids, as the numismatics.org feeds do.</summary>
    public static string Atom(params string[] ids) =>
        "<feed xmlns=\"http://www.w3.org/2005/Atom\">" +
        string.Concat(ids.Select(id => $"<entry><title>x</title><id>{id}</id></entry>")) + "</feed>";
}
