// Stand-in for the outside services that the API calls: each service's HTTP endpoints under its
// own path (one file each) and an SMTP server that keeps the mail it is sent.
// Usage: ServicesStub <httpPort> <smtpPort>; prints "ready <httpPort> <smtpPort>" when listening.
using ServicesStub;

if (args.Length != 2 || !int.TryParse(args[0], out int httpPort) || !int.TryParse(args[1], out int smtpPort))
{
    Console.Error.WriteLine("usage: dotnet ServicesStub.dll <httpPort> <smtpPort>");
    return 2;
}
Smtp.AceitaTls10();
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{httpPort}");
var app = builder.Build();

var smtp = new Smtp(smtpPort);
smtp.Map(app);
FocusNfse.Map(app);
PagSeguro.Map(app);
PagarMe.Map(app);
MercadoPago.Map(app);
Cielo.Map(app);
Turpag.Map(app);
ProxyRecibos.Map(app);
Limber.Map(app);
FunPay.Map(app);
TokensIntegradores.Map(app);
Wooba.Map(app);
InfoTravel.Map(app);
TravelCompositor.Map(app);
Cep.Map(app);
PortalGenius.Map(app);
Bitrix.Map(app);
Afiliados.Map(app);

smtp.Start();
await app.StartAsync();
Console.Out.WriteLine($"ready {httpPort} {smtpPort}");
Console.Out.Flush();
await app.WaitForShutdownAsync();
return 0;
