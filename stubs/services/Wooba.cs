// Stand-in for the Wooba sales API that IntegracaoWooba calls, under /wooba (the ws row's dsurl):
// POST /wooba/list (the transactions of a period or of a locator, by type and state) and
// POST /wooba/Details (a transaction in full, by its unique id), both asking for the
// developer-token and developer-access-code headers and the company's credentials in the body.
// The sales are put in as the agency's sales system would hold them: POST /wooba/vendas with a
// transaction's JSON (Header - the list's fields -, Context, User, Payments, CommercialDetail,
// ProductDetail); GET /wooba/vendas lists what it holds.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class Wooba
{
    private static readonly ConcurrentDictionary<string, JsonObject> vendas = new();

    public static void Map(WebApplication app)
    {
        // The sales system's side: a transaction; its Header.UniqueId is given one when it has none.
        app.MapPost("/wooba/vendas", async (HttpRequest req) =>
        {
            var venda = (JsonObject)JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
            var cabecalho = venda["Header"] as JsonObject;
            if (cabecalho == null || string.IsNullOrEmpty((string)cabecalho["Locator"]))
                return Results.Content(new JsonObject { ["erro"] = "Header.Locator é obrigatório" }.ToJsonString(), "application/json", null, 400);
            if (string.IsNullOrEmpty((string)cabecalho["UniqueId"]))
                cabecalho["UniqueId"] = Guid.NewGuid().ToString();
            vendas[(string)cabecalho["UniqueId"]] = venda;
            return Results.Content(cabecalho.ToJsonString(), "application/json", null, 201);
        });
        app.MapGet("/wooba/vendas", () =>
            Results.Content(new JsonArray(vendas.Values.Select(v => v.DeepClone()).ToArray()).ToJsonString(), "application/json"));

        // Body: DateFrom, DateTo (empty when a locator is asked for), TransactionTypes and
        // TransactionStates (as text), Locator, AccessCredentials.Company (Identifier, Password).
        app.MapPost("/wooba/list", async (HttpRequest req) =>
        {
            var corpo = (JsonObject)JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
            string erro = Recusa(req, corpo);
            if (erro != null)
                return Lista(new JsonArray(), erro);
            string localizador = (string)corpo["Locator"] ?? "";
            DateTime.TryParse((string)corpo["DateFrom"], out DateTime de);
            bool temAte = DateTime.TryParse((string)corpo["DateTo"], out DateTime ate);
            var tipos = Textos(corpo["TransactionTypes"]);
            var estados = Textos(corpo["TransactionStates"]);
            var achadas = vendas.Values.Select(v => (JsonObject)v["Header"]).Where(h =>
                (localizador != "" ? (string)h["Locator"] == localizador
                    : temAte && DateTime.TryParse(h["LastUpdate"]?.ToString(), out DateTime quando) && quando >= de && quando <= ate)
                && (tipos.Count == 0 || tipos.Contains(h["TransactionType"]?.ToString()))
                && (estados.Count == 0 || estados.Contains(h["TransactionState"]?.ToString())))
                .OrderBy(h => h["LastUpdate"]?.ToString())
                .Select(h => h.DeepClone()).ToArray();
            return Lista(new JsonArray(achadas), null);
        });

        // Body: TransactionUniqueId, AccessCredentials.
        app.MapPost("/wooba/Details", async (HttpRequest req) =>
        {
            var corpo = (JsonObject)JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
            string erro = Recusa(req, corpo);
            string id = (string)corpo["TransactionUniqueId"] ?? "";
            if (erro == null && !vendas.ContainsKey(id))
                erro = "Transação " + id + " não encontrada";
            var resposta = new JsonObject
            {
                ["Request"] = corpo.DeepClone(),
                ["Transaction"] = erro == null ? vendas[id].DeepClone() : null,
                ["Errors"] = erro == null ? new JsonArray() : new JsonArray(erro),
                ["Success"] = erro == null,
                ["RequestDate"] = DateTime.Now.ToString("s"),
            };
            return Results.Content(resposta.ToJsonString(), "application/json");
        });
    }

    /// <summary>Why the request is refused (the developer's headers or the company's credentials missing); null when it is not.</summary>
    private static string Recusa(HttpRequest req, JsonObject corpo)
    {
        if (string.IsNullOrEmpty(req.Headers["developer-token"]) || string.IsNullOrEmpty(req.Headers["developer-access-code"]))
            return "Desenvolvedor não autenticado";
        var empresa = corpo?["AccessCredentials"]?["Company"];
        if (string.IsNullOrEmpty((string)empresa?["Identifier"]) || string.IsNullOrEmpty((string)empresa?["Password"]))
            return "Credenciais da empresa inválidas";
        return null;
    }

    private static HashSet<string> Textos(JsonNode lista) =>
        (lista as JsonArray ?? new JsonArray()).Select(t => t?.ToString()).Where(t => !string.IsNullOrEmpty(t)).ToHashSet();

    private static IResult Lista(JsonArray transacoes, string erro) =>
        Results.Content(new JsonObject
        {
            ["Transactions"] = transacoes,
            ["Errors"] = erro == null ? new JsonArray() : new JsonArray(new JsonObject { ["Message"] = erro }),
            ["Success"] = erro == null,
            ["RequestDate"] = DateTime.Now.ToString("s"),
        }.ToJsonString(), "application/json");
}
