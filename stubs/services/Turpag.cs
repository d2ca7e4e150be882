// Stand-in for the Turpag payments API: a card payment is made as the payer makes it on Turpag
// (POST /pagamentos, the payer's side, which the tests play) and the back office lists the
// payments by status (GET /pagamentos?status=aprovado). Under /turpag.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class Turpag
{
    private static readonly ConcurrentQueue<JsonObject> pagamentos = new();
    private static int nsu = 500000;

    public static void Map(WebApplication app)
    {
        // Body: pag_referencia (the sale), pag_nome, pag_email, pag_documento, and the card:
        // cartao, cvv, valor (reais), parcelas. Refused (recusado) when the cvv is 000.
        app.MapPost("/turpag/pagamentos", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            var corpo = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            string numero = new string(((string)corpo?["cartao"] ?? "").Where(char.IsDigit).ToArray());
            if (numero.Length < 13)
                return Erro(400, "cartão inválido");
            if (!decimal.TryParse(corpo["valor"]?.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal valor) || valor <= 0)
                return Erro(400, "valor inválido");
            bool aprovado = (string)corpo["cvv"] != "000";
            string nsuTransacao = Interlocked.Increment(ref nsu).ToString();
            var pagamento = new JsonObject
            {
                ["pag_id"] = Guid.NewGuid().ToString("N")[..12],
                ["pag_status"] = aprovado ? "aprovado" : "recusado",
                ["pag_referencia"] = (int?)corpo["pag_referencia"] ?? 0,
                ["pag_nome"] = (string)corpo["pag_nome"],
                ["pag_email"] = (string)corpo["pag_email"],
                ["pag_documento"] = (string)corpo["pag_documento"],
                ["transacoes"] = new JsonArray(new JsonObject
                {
                    ["tra_nsu"] = nsuTransacao,
                    ["tra_autorizacao_arp"] = aprovado ? Math.Abs((numero + nsuTransacao).GetHashCode() % 1000000).ToString("D6") : null,
                    ["tra_valor"] = valor,
                    ["tra_parcelas"] = (int?)corpo["parcelas"] ?? 1,
                    ["tra_data"] = DateTime.Now.ToString("s"),
                    ["tra_bandeira"] = numero.StartsWith("4") ? "VISA" : numero.StartsWith("5") ? "MASTERCARD" : "ELO",
                    ["tra_cartao"] = numero[..6] + "******" + numero[^4..],
                }),
            };
            pagamentos.Enqueue(pagamento);
            return Results.Content(pagamento.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/turpag/pagamentos", (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            string status = req.Query["status"];
            var lista = new JsonArray(pagamentos.Where(p => string.IsNullOrEmpty(status) || (string)p["pag_status"] == status)
                .Select(p => (JsonNode)p.DeepClone()).ToArray());
            return Results.Content(lista.ToJsonString(), "application/json");
        });
    }

    /// <summary>
    /// Any non-empty Bearer token passes here, where the real service checks the token itself.
    /// </summary>
    private static bool Autorizado(HttpRequest req) =>
        req.Headers.Authorization.ToString() is string a && a.StartsWith("Bearer ") && a.Length > 7;

    private static IResult Erro(int status, string mensagem) =>
        Results.Content(new JsonObject { ["erro"] = mensagem }.ToJsonString(), "application/json", null, status);
}
