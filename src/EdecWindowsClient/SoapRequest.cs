/*
 * Sends one SOAP envelope file as an HTTP POST and returns the reply body as a string. Request
 * reads the file and builds an HttpWebRequest that authenticates either with a TLS client
 * certificate or, when none is given, with a header carrying Spediteur. It then writes the bytes
 * and reads the response. HTTP error replies are returned like successes, so fault bodies reach
 * the caller.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace EdecBeispielClient
{
    public class SoapRequest
    {
        // Header and value helping a webserver that terminates ssl
        // to proxy the client certificate information to the soap server
        private static readonly string POST = "POST";
        private static readonly string XML_CONTENT_TYPE = "text/xml;charset=UTF-8";
        private static readonly string SSL_CLIENT_CERT_S_DN_CN = "SSL_CLIENT_CERT_S_DN_CN";

        public string Endpoint { get; set; }
        public string EnvelopePath { get; set; }
        public X509Certificate2 Certificate { get; set; }
        public string Spediteur { get; set; }

        public SoapRequest() { }
        /// <summary>
        /// The certificate is optional; without one, Request falls back to the Spediteur header,
        /// which this constructor does not set.
        /// </summary>
        public SoapRequest(string endpoint, string envelopePath, X509Certificate2 certificate = null)
        {
            Endpoint = endpoint;
            EnvelopePath = envelopePath;
            Certificate = certificate;
        }

        public string Request()
        {
            return Request(Endpoint, EnvelopePath, Certificate);
        }

        private string Request(string uri, string envelopePath, X509Certificate2 certificate = null)
        {
            var requestBody = File.ReadAllBytes(envelopePath);
            // A certificate takes precedence; the header path is used only when it is null, and it
            // adds no header when Spediteur is also null.
            var webRequest = certificate != null
                    ? CreateEdecWebRequest(uri, certificate)
                    : CreateEdecWebRequest(uri, null, Spediteur);

            // Disposing the response releases the connection after the body has been read.
            using (var response = StreamSoapRequest(webRequest, requestBody))
            {
                return GetBodyFromWebResponse(response);
            }
        }

        private HttpWebRequest CreateEdecWebRequest(
            string requestUri, X509Certificate2 certificate = null, string sslClientCertHeader = null)
        {
            var request = CreateHttpWebRequest(requestUri);

            if (certificate != null)
                request.ClientCertificates = new X509Certificate2Collection(certificate);
            else if (sslClientCertHeader != null)
                request.Headers.Add(SSL_CLIENT_CERT_S_DN_CN, sslClientCertHeader);

            return request;
        }

        private HttpWebRequest CreateHttpWebRequest(string requestUri)
        {
            var request = WebRequest.CreateHttp(requestUri);
            request.Method = POST;
            request.ContentType = XML_CONTENT_TYPE;
            request.KeepAlive = true;
            return request;
        }

        private WebResponse StreamSoapRequest(HttpWebRequest request, byte[] requestBody)
        {
            // ContentLength is set to the byte count before the request stream is opened, as
            // HttpWebRequest requires, and the whole envelope is written in one call.
            request.ContentLength = requestBody.Length;

            using (var stream = request.GetRequestStream())
            {
                stream.Write(requestBody, 0, requestBody.Length);
            }

            return GetWebResponseFromRequest(request);
        }

        private WebResponse GetWebResponseFromRequest(WebRequest request)
        {
            // Replies with an HTTP error status, such as a SOAP fault, come back as the error
            // response so that their body is read; failures with no response at all, such as an
            // unreachable host, still throw.
            try
            {
                return request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return ex.Response;
            }
        }

        private string GetBodyFromWebResponse(WebResponse response)
        {
            using (var respStream = response.GetResponseStream())
            {
                return ReadStreamToEnd(respStream);
            }
        }

        private string ReadStreamToEnd(Stream stream)
        {
            // StreamReader decodes as UTF-8 unless a byte order mark says otherwise; disposing it
            // also closes the response stream.
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
