/*
 * Each test drives SoapRequest against a one-shot local HTTP server. Exchange writes the envelope
 * to a temp file, starts an HttpListener on a free loopback port and hands one incoming request to
 * Serve on a background task. It then builds the request through the test's factory and calls
 * Request(). Serve records what arrived (method, content type, SSL_CLIENT_CERT_S_DN_CN header,
 * body bytes) and answers with the given status and XML. The tests compare that record and the
 * string Request() returned with the expected values.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace EdecBeispielClient.Tests
{
    public class SoapRequestTests
    {
        /// <summary>
        /// The non-ASCII ü takes two bytes in UTF-8, so the byte comparison of the received body
        /// also checks that the envelope is sent as UTF-8.
        /// </summary>
        private const string Envelope =
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
            "<soapenv:Body><goodsDeclarations>Zürich</goodsDeclarations></soapenv:Body></soapenv:Envelope>";
        private const string Answer =
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
            "<soapenv:Body><goodsDeclarationsResponse/></soapenv:Body></soapenv:Envelope>";
        private const string Fault =
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
            "<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>refused</faultstring></soapenv:Fault>" +
            "</soapenv:Body></soapenv:Envelope>";
        /// <summary>
        /// Assert.Equal compares this text exactly, so spacing and case in the client's
        /// Content-Type must match it character for character.
        /// </summary>
        private const string XmlContentType = "text/xml;charset=UTF-8";

        [Fact]
        public void SendPostsTheEnvelopeAndReturnsTheResponse()
        {
            // The certificate file is looked up in the test output directory, so it has to be
            // copied there with the build.
            var certPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.p12");

            using (var certificate = new X509Certificate2(certPath, "secret"))
            {
                var received = Exchange(200, Answer, (endpoint, path) => new SoapRequest(endpoint, path, certificate));

                Assert.Equal("POST", received.Method);
                Assert.Equal(XmlContentType, received.ContentType);
                Assert.Equal(Encoding.UTF8.GetBytes(Envelope), received.Body);
                Assert.Equal(Answer, received.Response);
            }
        }

        [Fact]
        public void SendReturnsTheFaultBodyOfAServerError()
        {
            // The server answers 500, and the test requires Request() to return the fault envelope
            // as its result rather than throw.
            var received = Exchange(500, Fault, (endpoint, path) => new SoapRequest(endpoint, path));

            Assert.Equal(Fault, received.Response);
        }

        [Fact]
        public void SendWithoutCertificatePassesTheSpediteurInTheSslClientCertHeader()
        {
            // No certificate is passed here, so the test expects the Spediteur value to arrive as
            // the header the endpoint reads in place of a client certificate.
            var received = Exchange(200, Answer, (endpoint, path) =>
                new SoapRequest { Endpoint = endpoint, EnvelopePath = path, Spediteur = "ACME" });

            Assert.Equal("ACME", received.SslClientCertHeader);
            Assert.Equal(XmlContentType, received.ContentType);
            Assert.Equal(Answer, received.Response);
        }

        private class Received
        {
            public string Method { get; set; }
            public string ContentType { get; set; }
            public string SslClientCertHeader { get; set; }
            public byte[] Body { get; set; }
            public string Response { get; set; }
        }

        private static Received Exchange(int statusCode, string answer, Func<string, string, SoapRequest> createRequest)
        {
            var envelopePath = Path.GetTempFileName();
            File.WriteAllBytes(envelopePath, Encoding.UTF8.GetBytes(Envelope));
            // HttpListener accepts only prefixes that end in a slash, so the endpoint keeps its
            // trailing slash.
            var endpoint = $"http://127.0.0.1:{FreePort()}/edec/";

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(endpoint);
                listener.Start();
                // GetContext blocks until a request arrives, so it runs on a task started before
                // Request(); called on this thread, it would wait before anything was sent.
                var served = Task.Run(() => Serve(listener.GetContext(), statusCode, answer));

                var response = createRequest(endpoint, envelopePath).Request();

                // Result waits until Serve has read the body and sent the answer. An exception
                // inside Serve surfaces here wrapped in an AggregateException.
                var received = served.Result;
                received.Response = response;
                File.Delete(envelopePath);
                return received;
            }
        }

        private static Received Serve(HttpListenerContext context, int statusCode, string answer)
        {
            var received = new Received
            {
                Method = context.Request.HttpMethod,
                ContentType = context.Request.ContentType,
                SslClientCertHeader = context.Request.Headers["SSL_CLIENT_CERT_S_DN_CN"]
            };

            using (var body = new MemoryStream())
            {
                // The whole body is copied before the response is written, so Body holds exactly
                // the bytes the client posted.
                context.Request.InputStream.CopyTo(body);
                received.Body = body.ToArray();
            }

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = XmlContentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response ends it, which lets the client's read of the answer complete.
            context.Response.Close();
            return received;
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the operating system choose an unused port. It is released
            // again so that HttpListener can bind it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
