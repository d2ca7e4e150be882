// Stand-in for the CRM (Bitrix) card endpoint that ImportacaoReceptivo.criaCardPassageiroBitrix
// posts to (the dsurl of the ws row BitrixCard, /bitrix/cards): a sale's service order
// ({"OrdemServico": {idVenda, DataEmissao, Cliente, ..., "Contato": {idVenda, NomePax, Telefone,
// Email}}}) becomes a deal with its contact. A contact is found again by its e-mail (else by its
// phone); a card is refused (400) when its contact has neither. GET /bitrix/cards lists the cards received, with the ids assigned.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class Bitrix
{
    private static readonly List<JsonObject> cards = new();
    private static readonly ConcurrentDictionary<string, int> contatos = new();
    private static int ultimoDeal = 7000, ultimoContato = 300;

    public static void Map(WebApplication app)
    {
        app.MapPost("/bitrix/cards", async (HttpRequest req) =>
        {
            var corpo = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            var os = corpo?["OrdemServico"] as JsonObject;
            var contato = os?["Contato"] as JsonObject;
            if (os == null || contato == null)
                return Results.Json(new { success = false, message = "OrdemServico e Contato são obrigatórios" }, statusCode: 400);
            string email = ((string)contato["Email"] ?? "").Trim().ToLowerInvariant(), telefone = (string)contato["Telefone"] ?? "";
            if (email == "" && telefone == "")
                return Results.Json(new { success = false, message = "contato sem e-mail e sem telefone" }, statusCode: 400);
            lock (cards)
            {
                int contact = contatos.GetOrAdd(email != "" ? email : telefone, _ => Interlocked.Increment(ref ultimoContato));
                int deal = Interlocked.Increment(ref ultimoDeal);
                var card = (JsonObject)corpo.DeepClone();
                card["deal_id"] = deal;
                card["contact_id"] = contact;
                cards.Add(card);
                return Results.Json(new { success = true, deal_id = deal, contact_id = contact, message = "card criado" });
            }
        });

        app.MapGet("/bitrix/cards", () =>
        {
            lock (cards)
                return Results.Content(new JsonArray(cards.Select(c => (JsonNode)c.DeepClone()).ToArray()).ToJsonString(), "application/json");
        });
    }
}
