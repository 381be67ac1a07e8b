/*
 * Checks RestUtils against a loopback HttpListener that demands Basic credentials and echoes each
 * request's method, raw URL, content type and body. xUnit builds a new instance for each test
 * case, so each case gets its own port, listener and serving loop, closed by Dispose. A bare TLS
 * socket with a self-signed certificate covers HTTPS.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using com.galvorio.myhttpclient;
using Xunit;

public class RestUtilsTests : IDisposable {
    /// <summary>
    /// With the Basic scheme the listener itself answers a request that lacks credentials with a
    /// 401 challenge, so serve only receives requests that carry a Basic identity.
    /// </summary>
    private readonly HttpListener listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
    private readonly string url = $"http://127.0.0.1:{freePort()}/";

    public RestUtilsTests() {
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(serve);
    }

    public void Dispose() => listener.Close();

    /// <summary>
    /// Binding port 0 lets the system choose an unused port, which is read and then released for
    /// the caller.
    /// </summary>
    private static int freePort() {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    // Asks for Basic credentials and echoes the request.
    private async Task serve() {
        while (true) {
            var context = await listener.GetContextAsync();
            var request = context.Request;
            // For GET with id=7 this gives "GET /?id=7 application/json;charset=utf-8 " with an
            // empty body at the end.
            var answer = $"{request.HttpMethod} {request.RawUrl} {request.ContentType} {new StreamReader(request.InputStream).ReadToEnd()}";
            if (((HttpListenerBasicIdentity)context.User.Identity).Password != "secret") {
                context.Response.StatusCode = 401;
                answer = "denied";
            }
            context.Response.Close(Encoding.UTF8.GetBytes(answer), false);
        }
    }

    private const string json = " application/json;charset=utf-8 ";

    [Theory]
    [InlineData("GET", "id=7", "GET /?id=7" + json)]
    [InlineData("DELETE", "id=7", "DELETE /?id=7" + json)]
    [InlineData("post", "Ω", "POST /" + json + "Ω")]
    [InlineData("PUT", "Zoë", "PUT /" + json + "Zoë")]
    [InlineData("POST", null, "POST /" + json)]
    public void SendsEachMethodWithBasicCredentials(string method, string param, string answer) {
        Assert.Equal(answer, new RestUtils("user", "secret").sendMsg(url, method, param));
    }

    [Fact]
    public void AnswersWrongPasswordUnknownMethodAndNothingListening() {
        Assert.Equal("denied", new RestUtils("user", "wrong").sendMsg(url, "GET", null));
        Assert.Equal("", new RestUtils("user", "secret").sendMsg(url, "PATCH", null));
        Assert.Null(new RestUtils("user", "secret").sendMsg($"http://127.0.0.1:{freePort()}/", "GET", null));
    }

    [Fact]
    public async Task HttpsSpeaksOnlyTls12AndChecksTheCertificate() {
        var tls = new TcpListener(IPAddress.Loopback, 0);
        tls.Start();
        // The test expects sendMsg to return null for this freshly made self-signed certificate,
        // while the server still reports the protocol that was negotiated.
        var certificate = new CertificateRequest("CN=localhost", ECDsa.Create(), HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        var server = Task.Run(async () => {
            using var stream = new SslStream((await tls.AcceptTcpClientAsync()).GetStream());
            await stream.AuthenticateAsServerAsync(certificate);
            return stream.SslProtocol;
        });
        Assert.Null(new RestUtils("user", "secret").sendMsg($"https://localhost:{((IPEndPoint)tls.LocalEndpoint).Port}/", "GET", null));
        Assert.Equal(SslProtocols.Tls12, await server);
    }
}
