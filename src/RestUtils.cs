/*
 * Sends HTTP requests through one shared Apache HttpClient whose socket factory uses a TLSv1.2
 * context, and attaches this instance's username and password as credentials scoped to the target
 * host and port. getHttpClient builds the client once, under a lock, using getSSLFactory. sendMsg
 * builds a fresh context on each call and returns the response body as text. GET and DELETE put
 * param in the query string, while POST and PUT send it as a JSON body. An unrecognised method
 * yields an empty string, and any exception yields null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using org.apache.http.conn.ssl;
using javax.net.ssl;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.client.protocol;
using org.apache.http.conn;
using org.apache.http.client;
using org.apache.http.impl.client;
using org.apache.http;
using org.apache.http.util;
using org.apache.http.entity;
using org.apache.http.auth;

namespace com.galvorio.myhttpclient {
    public class RestUtils {
        public static CloseableHttpClient httpClient;
        public const string protocol = "TLSv1.2";

        /// <summary>
        /// Gets the shared http client, creating it on first use.
        /// </summary>
        /// <returns>http client.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static CloseableHttpClient getHttpClient() {
            // The Synchronized attribute runs this check and the assignment under a lock on the
            // type, so concurrent first calls build only one client. If either caught exception
            // occurs, the field stays null, so null is returned and the next call tries again.
            if (httpClient == null) {
                try {
                    httpClient = HttpClients.custom().setSSLSocketFactory(getSSLFactory()).build();
                } catch (java.security.KeyManagementException e) {
                    e.printStackTrace();
                } catch (java.security.NoSuchAlgorithmException e) {
                    e.printStackTrace();
                }
            }
            return httpClient;
        }

        public static SSLConnectionSocketFactory getSSLFactory() {
            // getInstance throws NoSuchAlgorithmException if TLSv1.2 is unavailable; getHttpClient
            // catches it.
            SSLContext sslContext = SSLContext.getInstance(protocol);

            // Use the platform's default trust managers
            sslContext.init(null, null, new java.security.SecureRandom());

            return new SSLConnectionSocketFactory(sslContext);
        }

        private string userName;
        private string password;

        public RestUtils(string userName, string password) {
            this.userName = userName;
            this.password = password;
        }

        public virtual string sendMsg(string serverUrl, string method, string param) {
            try {
                java.net.URL url = new java.net.URL(serverUrl);
                HttpClientContext localContext = HttpClientContext.create();
                BasicCredentialsProvider credsProvider = new BasicCredentialsProvider();
                credsProvider.setCredentials(new AuthScope(url.getHost(), url.getPort()), new UsernamePasswordCredentials(userName, password));
                localContext.setCredentialsProvider(credsProvider);
                // The comparison ignores case, so "get" and "Get" also take this branch.
                if ("GET".Equals(method, StringComparison.OrdinalIgnoreCase)) {
                    HttpGet get = new HttpGet(serverUrl + "?" + param);
                    get.addHeader("Content-Type", "application/json;charset=utf-8");
                    var response = getHttpClient().execute(get, localContext);
                    string result = EntityUtils.toString(response.getEntity());
                    return result;
                } else if ("POST".Equals(method, StringComparison.OrdinalIgnoreCase)) {
                    HttpPost post = new HttpPost(serverUrl);
                    post.addHeader("Content-Type", "application/json;charset=utf-8");
                    // A null param sends the request with no body.
                    if (param != null) {
                        post.setEntity(EntityBuilder.create().setText(param).setContentType(ContentType.APPLICATION_JSON).build());
                    }

                    var response = getHttpClient().execute(post, localContext);
                    string result = EntityUtils.toString(response.getEntity());
                    return result;
                } else if ("PUT".Equals(method, StringComparison.OrdinalIgnoreCase)) {
                    HttpPut put = new HttpPut(serverUrl);
                    put.addHeader("Content-Type", "application/json;charset=utf-8");
                    if (param != null) {
                        put.setEntity(EntityBuilder.create().setText(param).setContentType(ContentType.APPLICATION_JSON).build());
                    }

                    var response = getHttpClient().execute(put, localContext);
                    string result = EntityUtils.toString(response.getEntity());
                    return result;
                } else if ("DELETE".Equals(method, StringComparison.OrdinalIgnoreCase)) {
                    HttpDelete delete = new HttpDelete(serverUrl + "?" + param);
                    delete.addHeader("Content-Type", "application/json;charset=utf-8");
                    var response = getHttpClient().execute(delete, localContext);
                    string result = EntityUtils.toString(response.getEntity());
                    return result;
                }
            } catch (Exception e) {
                // Returning null here lets callers tell a failed request apart from the empty
                // string returned for an unsupported method.
                java.lang.Throwable.instancehelper_printStackTrace(e);
                return null;
            }
            // Reached only when method matches none of GET, POST, PUT or DELETE.
            return "";
        }
    }
}
