// Stand-in for FunPay, the financings portal (IntegradorController.FunPay), under /funpay/api: the
// token (POST Token with Usuario and Senha) and the approved financings (GET
// Financiamentos/ListaAprovadosPorReferencia?DataProcessamento=…, Authorization: the token). Financings are put in
// by POST /funpay/api/Financiamentos; GET /funpay/pedidos lists the requests that came, and
// whether each was accepted.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class FunPay
{
    private static readonly ConcurrentDictionary<string, bool> tokens = new();
    private static readonly ConcurrentQueue<JsonObject> financiamentos = new();
    private static readonly ConcurrentQueue<JsonObject> pedidos = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/funpay/api/Token", async (HttpRequest req) =>
        {
            string texto = await new StreamReader(req.Body).ReadToEndAsync();
            var corpo = JsonNode.Parse(texto) as JsonObject;
            // Any non-empty Usuario and Senha get a token here, while the real portal checks them.
            bool aceito = !string.IsNullOrEmpty((string)corpo?["Usuario"]) && !string.IsNullOrEmpty((string)corpo["Senha"]);
            Registra(req, texto, aceito);
            if (!aceito)
                return Results.Json(new { erro = "usuário ou senha inválidos" }, statusCode: 401);
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Results.Json(new { token });
        });

        app.MapPost("/funpay/api/Financiamentos", async (HttpRequest req) =>
        {
            var financiamento = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            financiamentos.Enqueue(financiamento);
            return Results.Content(financiamento.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/funpay/api/Financiamentos/ListaAprovadosPorReferencia", (HttpRequest req) =>
        {
            bool aceito = tokens.ContainsKey(req.Headers.Authorization.ToString());
            Registra(req, null, aceito);
            if (!aceito)
                return Results.Json(new { erro = "token inválido" }, statusCode: 401);
            string data = req.Query["DataProcessamento"];
            var lista = new JsonArray(financiamentos.Where(f => (string)f["Status"] == "Aprovado" && (string.IsNullOrEmpty(data) || (string)f["DataProcessamento"] == data))
                .Select(f => f.DeepClone()).ToArray());
            return Results.Content(lista.ToJsonString(), "application/json");
        });

        app.MapGet("/funpay/pedidos", () => Results.Content(new JsonArray(pedidos.Select(p => p.DeepClone()).ToArray()).ToJsonString(), "application/json"));
    }

    private static void Registra(HttpRequest req, string corpo, bool aceito) => pedidos.Enqueue(new JsonObject
    {
        ["aceito"] = aceito,
        ["metodo"] = req.Method,
        ["caminho"] = req.Path.Value,
        ["consulta"] = req.QueryString.Value,
        ["autorizacao"] = req.Headers.Authorization.ToString(),
        ["corpo"] = corpo,
    });
}
