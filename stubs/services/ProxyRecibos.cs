// Stand-in for the payment receipts' mail proxy, which mails a paid payment link's receipt
// (proxy/proxyImpressaoFatura.ashx?acao=EnviaEmail). Keeps each request; GET /recibos/envios
// lists them. Under /recibos.
using System.Collections.Concurrent;

namespace ServicesStub;

public record EnvioRecibo(int idVenda, string email, int idLink, DateTime recebido);

public static class ProxyRecibos
{
    private static readonly ConcurrentQueue<EnvioRecibo> envios = new();

    public static void Map(WebApplication app)
    {
        app.MapGet("/recibos/proxy/proxyImpressaoFatura.ashx", (HttpRequest req) =>
        {
            var q = req.Query;
            if (q["acao"] != "EnviaEmail")
                return Results.BadRequest("acao desconhecida");
            if (!int.TryParse(q["idVenda"], out int venda) || venda <= 0 || string.IsNullOrEmpty(q["Email"]))
                return Results.BadRequest("idVenda e Email são obrigatórios");
            envios.Enqueue(new EnvioRecibo(venda, q["Email"], int.TryParse(q["idLink"], out int link) ? link : 0, DateTime.Now));
            return Results.Text("Email enviado para " + q["Email"]);
        });
        app.MapGet("/recibos/envios", () => envios.ToList());
    }
}
