// Stand-in for the Java class library classes that RestUtils calls, as IKVM gives them to .NET.
using System;
using System.Security.Authentication;

namespace java.lang {
    public class Throwable(string message = null) : Exception(message) {
        public void printStackTrace() => instancehelper_printStackTrace(this);

        public static void instancehelper_printStackTrace(Exception e) => Console.Error.WriteLine(e);
    }
}

namespace java.security {
    public class KeyManagementException : java.lang.Throwable;

    public class NoSuchAlgorithmException(string message) : java.lang.Throwable(message);

    public class SecureRandom;
}

namespace java.net {
    public class URL(string spec) {
        private readonly Uri uri = new(spec);

        public string getHost() => uri.Host;

        /// <summary>
        /// Gives -1 also for an explicitly written default port, unlike java.net.URL, which returns
        /// -1 only when the URL names no port.
        /// </summary>
        public int getPort() => uri.IsDefaultPort ? -1 : uri.Port;
    }
}

namespace javax.net.ssl {
    public record SSLContext(SslProtocols protocol) {
        public static SSLContext getInstance(string protocol) => new(protocol == "TLSv1.2" ? SslProtocols.Tls12
            : throw new java.security.NoSuchAlgorithmException(protocol));

        // Null managers keep the platform's trust.
        public void init(object[] keyManagers, object[] trustManagers, java.security.SecureRandom random) {
        }
    }
}
