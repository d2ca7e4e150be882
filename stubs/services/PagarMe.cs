// Stand-in for the Pagar.me core API (v5 orders): create an order with one charge, paid or failed
// at once for a card, pending with a QR code for Pix; a charge is looked up by its id as the back
// office does on a notification (GET charges/{id}), and a Pix charge is paid as the payer would
// (POST charges/{id}/pix, for the tests). Under /pagarme.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class PagarMe
{
    private static readonly ConcurrentDictionary<string, JsonObject> cobrancas = new();

    public static void Map(WebApplication app)
    {
        // A card is refused when its cvv is 000; amounts are in cents.
        app.MapPost("/pagarme/orders", async (HttpRequest req) =>
        {
            if (!Autorizado(req))
                return Erro(401, "Authorization has been denied for this request.");
            var corpo = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (corpo?["items"] is not JsonArray itens || itens.Count == 0)
                return Erro(422, "The items field is required.");
            if (corpo["customer"] is not JsonObject cliente || string.IsNullOrEmpty((string)cliente["name"]))
                return Erro(422, "The customer field is required.");
            // Only the first entry of payments is read, so an order always gets one charge for the
            // whole item total, while Pagar.me creates one charge per payment entry of an order.
            if (corpo["payments"] is not JsonArray pagamentos || pagamentos.FirstOrDefault() is not JsonObject pagamento)
                return Erro(422, "The payments field is required.");

            int valor = itens.OfType<JsonObject>().Sum(i => (int)i["amount"] * ((int?)i["quantity"] ?? 1));
            string metodo = (string)pagamento["payment_method"];
            string id = "or_" + Guid.NewGuid().ToString("N")[..16];
            string agora = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            var transacao = new JsonObject
            {
                ["id"] = "tran_" + Guid.NewGuid().ToString("N")[..16],
                ["amount"] = valor,
                ["created_at"] = agora,
                ["transaction_type"] = metodo,
            };
            string status;
            if (metodo == "credit_card")
            {
                JsonObject cc = pagamento["credit_card"] as JsonObject;
                JsonObject cartao = cc?["card"] as JsonObject;
                string numero = new string(((string)cartao?["number"] ?? "").Where(char.IsDigit).ToArray());
                if (numero.Length < 13)
                    return Erro(422, "The card number is invalid.");
                bool recusado = (string)cartao["cvv"] == "000";
                status = recusado ? "failed" : "paid";
                transacao["status"] = recusado ? "not_authorized" : "captured";
                transacao["installments"] = (int?)cc["installments"] ?? 1;
                transacao["acquirer_message"] = recusado ? "Transação recusada pelo emissor" : "Transação capturada com sucesso";
                transacao["gateway_response"] = new JsonObject { ["code"] = recusado ? "400" : "200", ["errors"] = new JsonArray() };
                if (!recusado)
                    transacao["acquirer_auth_code"] = Math.Abs(id.GetHashCode() % 1000000).ToString("D6");
                transacao["card"] = new JsonObject
                {
                    ["brand"] = numero.StartsWith("4") ? "Visa" : numero.StartsWith("5") ? "Mastercard" : numero.StartsWith("3") ? "Amex" : "Elo",
                    ["holder_name"] = (string)cartao["holder_name"],
                    ["holder_document"] = (string)cartao["holder_document"] ?? (string)cliente["document"],
                    ["first_six_digits"] = numero[..6],
                    ["last_four_digits"] = numero[^4..],
                };
            }
            else if (metodo == "pix")
            {
                status = "pending";
                transacao["status"] = "waiting_payment";
                transacao["qr_code"] = "00020101021226820014br.gov.bcb.pix2560pix.pagar.me/" + id;
                transacao["expires_at"] = DateTime.UtcNow.AddSeconds((int?)pagamento["pix"]?["expires_in"] ?? 3600).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
            else
                return Erro(422, "The payment_method " + metodo + " is invalid.");

            var cobranca = new JsonObject
            {
                ["id"] = "ch_" + Guid.NewGuid().ToString("N")[..16],
                ["amount"] = valor,
                ["status"] = status,
                ["payment_method"] = metodo,
                ["created_at"] = agora,
                ["customer"] = cliente.DeepClone(),
                ["order"] = new JsonObject { ["id"] = id },
                ["last_transaction"] = transacao,
            };
            cobrancas[(string)cobranca["id"]] = cobranca;
            var pedido = new JsonObject
            {
                ["id"] = id,
                ["code"] = (string)corpo["code"] ?? id,
                ["amount"] = valor,
                ["currency"] = "BRL",
                ["status"] = status,
                ["created_at"] = agora,
                ["items"] = itens.DeepClone(),
                ["customer"] = cliente.DeepClone(),
                ["charges"] = new JsonArray(cobranca.DeepClone()),
            };
            return Results.Content(pedido.ToJsonString(), "application/json");
        });

        app.MapGet("/pagarme/charges/{id}", (HttpRequest req, string id) =>
            !Autorizado(req) ? Erro(401, "Authorization has been denied for this request.")
            : cobrancas.TryGetValue(id, out JsonObject cobranca) ? Results.Content(cobranca.ToJsonString(), "application/json")
            : Erro(404, "Charge not found."));

        // The payer (name, document) pays a pending Pix charge's QR code.
        app.MapPost("/pagarme/charges/{id}/pix", (string id, JsonObject pagador) =>
        {
            if (!cobrancas.TryGetValue(id, out JsonObject cobranca) || (string)cobranca["payment_method"] != "pix" || (string)cobranca["status"] != "pending")
                return Erro(404, "Pending Pix charge not found.");
            cobranca["status"] = "paid";
            cobranca["last_transaction"]["status"] = "paid";
            cobranca["last_transaction"]["pix_provider_tid"] = "E" + Guid.NewGuid().ToString("N")[..24].ToUpperInvariant();
            cobranca["last_transaction"]["payer"] = new JsonObject { ["name"] = (string)pagador["name"], ["document"] = (string)pagador["document"] };
            return Results.Content(cobranca.ToJsonString(), "application/json");
        });
    }

    /// <summary>
    /// Any key passes here as long as it is sent as Basic user name with an empty password (base64
    /// of "key:"); Pagar.me itself answers 401 to a secret key it does not know.
    /// </summary>
    private static bool Autorizado(HttpRequest req)
    {
        string auth = req.Headers.Authorization.ToString();
        return auth.StartsWith("Basic ") && Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).EndsWith(":");
    }

    private static IResult Erro(int status, string mensagem) =>
        Results.Content(new JsonObject { ["message"] = mensagem }.ToJsonString(), "application/json", null, status);
}
