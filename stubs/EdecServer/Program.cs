// Stands in for the eDEC SOAP endpoint so that the client can be tried; it is not the customs service.
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Server.Kestrel.Https;

const string SslClientCertHeader = "SSL_CLIENT_CERT_S_DN_CN";
XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https =>
{
    https.ClientCertificateMode = ClientCertificateMode.AllowCertificate;
    https.AllowAnyClientCertificate();
}));
var app = builder.Build();

app.MapPost("/{**path}", async (HttpContext context) =>
{
    var sender = context.Connection.ClientCertificate?.GetNameInfo(X509NameType.SimpleName, false)
                 ?? context.Request.Headers[SslClientCertHeader].ToString();
    if (string.IsNullOrEmpty(sender))
    {
        return Answer(403, Fault("Client", $"No client certificate and no {SslClientCertHeader} header"));
    }

    var mediaType = context.Request.ContentType?.Split(';')[0].Trim();
    if (!string.Equals(mediaType, "text/xml", StringComparison.OrdinalIgnoreCase))
    {
        return Answer(415, Fault("Client", $"Content-Type {context.Request.ContentType} is not text/xml"));
    }

    XDocument request;
    try
    {
        request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
    }
    catch (XmlException ex)
    {
        return Answer(500, Fault("Client", $"The request is not XML: {ex.Message}"));
    }

    if (request.Root?.Name != soap + "Envelope")
    {
        return Answer(500, Fault("Client", $"The request is {request.Root?.Name}, not a SOAP Envelope"));
    }

    var operation = request.Root.Element(soap + "Body")?.Elements().FirstOrDefault();
    if (operation == null)
    {
        return Answer(500, Fault("Client", "The SOAP Envelope has no Body with an operation"));
    }

    var response = operation.Name.Namespace + (operation.Name.LocalName + "Response");
    return Answer(200, new XElement(response, sender));
});

app.Run();

IResult Answer(int statusCode, XElement content)
{
    var envelope = new XElement(soap + "Envelope",
        new XAttribute(XNamespace.Xmlns + "soapenv", soap),
        new XElement(soap + "Body", content));
    return Results.Text(envelope.ToString(), "text/xml; charset=utf-8", statusCode: statusCode);
}

XElement Fault(string code, string message)
{
    return new XElement(soap + "Fault",
        new XElement("faultcode", $"soapenv:{code}"),
        new XElement("faultstring", message));
}
