// Stand-in for the Apache HttpClient 4 classes that RestUtils calls; System.Net.Http does the work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using org.apache.http.auth;
using org.apache.http.client.methods;
using org.apache.http.client.protocol;
using org.apache.http.conn.ssl;
using org.apache.http.impl.client;

namespace org.apache.http {
    public class HttpResponse(HttpContent entity) {
        public HttpContent getEntity() => entity;
    }
}

// Imported by RestUtils; empty.
namespace org.apache.http.client { }
namespace org.apache.http.conn { }

namespace org.apache.http.util {
    public static class EntityUtils {
        public static string toString(HttpContent entity) => entity.ReadAsStringAsync().Result;
    }
}

namespace org.apache.http.auth {
    public class AuthScope(string host, int port) {
        internal bool matches(Uri uri) => string.Equals(host, uri.Host, StringComparison.OrdinalIgnoreCase) && (port == -1 || port == uri.Port);
    }

    public class UsernamePasswordCredentials(string userName, string password) {
        internal AuthenticationHeaderValue toBasic() => new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
    }
}

namespace org.apache.http.conn.ssl {
    public record SSLConnectionSocketFactory(javax.net.ssl.SSLContext sslContext);
}

namespace org.apache.http.entity {
    public record ContentType(Encoding charset) {
        public static readonly ContentType APPLICATION_JSON = new(Encoding.UTF8);
    }
}

namespace org.apache.http.client.entity {
    public class EntityBuilder {
        private string text;
        private Encoding charset = Encoding.Latin1;

        public static EntityBuilder create() => new();

        public EntityBuilder setText(string text) {
            this.text = text;
            return this;
        }

        public EntityBuilder setContentType(org.apache.http.entity.ContentType contentType) {
            charset = contentType.charset;
            return this;
        }

        /// <summary>
        /// Gives only the encoded text and keeps no content type, unlike Apache HttpClient, whose
        /// built entity also supplies the Content-Type header.
        /// </summary>
        public byte[] build() => charset.GetBytes(text);
    }
}

namespace org.apache.http.client.methods {
    public abstract class HttpRequestBase(string method, string uri) {
        internal readonly Uri uri = new(uri);
        private readonly List<(string name, string value)> headers = new();
        private byte[] entity;

        public void addHeader(string name, string value) => headers.Add((name, value));

        public void setEntity(byte[] entity) => this.entity = entity;

        internal HttpRequestMessage toMessage(AuthenticationHeaderValue authorization) {
            // Every request gets a body here, empty when none is set, unlike Apache HttpClient,
            // where HttpGet and HttpDelete take no entity.
            var message = new HttpRequestMessage(new HttpMethod(method), uri) { Content = new ByteArrayContent(entity ?? []) };
            message.Headers.Authorization = authorization;
            foreach (var (name, value) in headers) {
                if (!message.Headers.TryAddWithoutValidation(name, value)) {
                    message.Content.Headers.TryAddWithoutValidation(name, value);
                }
            }
            return message;
        }
    }

    public class HttpGet(string uri) : HttpRequestBase("GET", uri);

    public class HttpPost(string uri) : HttpRequestBase("POST", uri);

    public class HttpPut(string uri) : HttpRequestBase("PUT", uri);

    public class HttpDelete(string uri) : HttpRequestBase("DELETE", uri);
}

namespace org.apache.http.client.protocol {
    public class HttpClientContext {
        internal BasicCredentialsProvider credentialsProvider;

        public static HttpClientContext create() => new();

        public void setCredentialsProvider(BasicCredentialsProvider credentialsProvider) => this.credentialsProvider = credentialsProvider;
    }
}

namespace org.apache.http.impl.client {
    public class BasicCredentialsProvider {
        private readonly List<(AuthScope scope, UsernamePasswordCredentials credentials)> entries = new();

        public void setCredentials(AuthScope scope, UsernamePasswordCredentials credentials) => entries.Add((scope, credentials));

        internal UsernamePasswordCredentials getCredentials(Uri uri) => entries.FindLast(entry => entry.scope.matches(uri)).credentials;
    }

    public static class HttpClients {
        public static HttpClientBuilder custom() => new();
    }

    public class HttpClientBuilder {
        private SSLConnectionSocketFactory sslSocketFactory;

        public HttpClientBuilder setSSLSocketFactory(SSLConnectionSocketFactory sslSocketFactory) {
            this.sslSocketFactory = sslSocketFactory;
            return this;
        }

        /// <summary>
        /// Throws when setSSLSocketFactory was not called and uses only the context's protocol,
        /// unlike Apache HttpClient, whose builder falls back to a default socket factory.
        /// </summary>
        public CloseableHttpClient build() => new(new HttpClient(new SocketsHttpHandler {
            SslOptions = { EnabledSslProtocols = sslSocketFactory.sslContext.protocol }
        }));
    }

    public class CloseableHttpClient(HttpClient client) {
        // Sends credentials once, after a 401 with a Basic challenge.
        public HttpResponse execute(HttpRequestBase request, HttpClientContext context) {
            var response = client.Send(request.toMessage(null));
            if (response.StatusCode == HttpStatusCode.Unauthorized && response.Headers.WwwAuthenticate.Any(c => c.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))) {
                var credentials = context.credentialsProvider.getCredentials(request.uri);
                if (credentials != null) {
                    response = client.Send(request.toMessage(credentials.toBasic()));
                }
            }
            return new HttpResponse(response.Content);
        }
    }
}
