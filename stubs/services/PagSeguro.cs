// Stand-in for the PagSeguro (PagBank) orders API: create an order (card charge paid or declined
// at once, Pix QR codes), look an order up, and the card fees calculation. Under /pagseguro.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class PagSeguro
{
    private static readonly ConcurrentDictionary<string, JsonObject> pedidos = new();

    public static void Map(WebApplication app)
    {
        // A card charge is paid unless its security code is 000 (declined); the card's
        // "encrypted" data stands for its number here (brand and digits come from it).
        app.MapPost("/pagseguro/orders", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "UNAUTHORIZED", "token ausente", "Authorization");
            var pedido = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (pedido == null || string.IsNullOrEmpty((string)pedido["reference_id"]))
                return Erro(400, "40002", "invalid_parameter", "reference_id");
            if (pedido["items"] is not JsonArray itens || itens.Count == 0)
                return Erro(400, "40002", "invalid_parameter", "items");

            string id = "ORDE_" + Guid.NewGuid().ToString("N").ToUpper();
            DateTime agora = DateTime.Now;
            pedido["id"] = id;
            pedido["created_at"] = agora.ToString("s");
            foreach (JsonObject qr in (pedido["qr_codes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                string qrId = "QRCO_" + Guid.NewGuid().ToString("N").ToUpper();
                qr["id"] = qrId;
                qr["text"] = "00020101021226830014br.gov.bcb.pix2561pix.pagseguro/" + qrId + "5204000053039865406" + (string)qr["amount"]?["value"];
            }
            foreach (JsonObject cobranca in (pedido["charges"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                JsonObject metodo = cobranca["payment_method"] as JsonObject ?? new JsonObject();
                JsonObject cartao = metodo["card"] as JsonObject;
                if (cartao == null)
                    return Erro(400, "40002", "invalid_parameter", "charges.payment_method.card");
                string numero = new string(((string)cartao["encrypted"] ?? "").Where(char.IsDigit).ToArray());
                if (numero.Length < 13)
                    return Erro(400, "40002", "invalid card", "charges.payment_method.card.encrypted");
                bool pago = (string)cartao["security_code"] != "000";
                int valor = int.Parse((string)cobranca["amount"]?["value"] ?? "0");
                cartao["brand"] = Bandeira(numero);
                cartao["first_digits"] = numero[..6];
                cartao["last_digits"] = numero[^4..];
                cartao.Remove("encrypted");
                cartao.Remove("security_code");
                cobranca["id"] = "CHAR_" + Guid.NewGuid().ToString("N").ToUpper();
                cobranca["status"] = pago ? "PAID" : "DECLINED";
                cobranca["created_at"] = agora.ToString("s");
                if (pago) cobranca["paid_at"] = agora.ToString("s");
                cobranca["amount"] = new JsonObject
                {
                    ["value"] = valor,
                    ["currency"] = (string)cobranca["amount"]?["currency"] ?? "BRL",
                    ["summary"] = new JsonObject { ["total"] = valor, ["paid"] = pago ? valor : 0, ["refunded"] = 0 },
                };
                cobranca["payment_response"] = new JsonObject
                {
                    ["code"] = pago ? "20000" : "10002",
                    ["message"] = pago ? "SUCESSO" : "NAO AUTORIZADA",
                    ["raw_data"] = pago ? new JsonObject { ["authorization_code"] = Math.Abs(id.GetHashCode() % 1000000).ToString("D6"), ["nsu"] = Math.Abs(cobranca["id"].ToString().GetHashCode() % 100000000).ToString("D8") } : null,
                };
            }
            pedidos[id] = pedido;
            return Results.Content(pedido.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/pagseguro/orders/{id}", (HttpRequest req, string id) =>
        {
            if (!Autorizado(req)) return Erro(401, "UNAUTHORIZED", "token ausente", "Authorization");
            return pedidos.TryGetValue(id, out var pedido)
                ? Results.Content(pedido.ToJsonString(), "application/json")
                : Erro(404, "40004", "order not found", "id");
        });

        // The plans from 1 to max_installments: up to max_installments_no_interest without
        // interest, above it 1.99% a month on the value.
        app.MapGet("/pagseguro/charges/fees/calculate", (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "UNAUTHORIZED", "token ausente", "Authorization");
            var q = req.Query;
            if (!int.TryParse(q["value"], out int valor) || valor <= 0)
                return Erro(400, "40002", "invalid_parameter", "value", "invalid_parameter");
            string bin = q["credit_card_bin"];
            if (string.IsNullOrEmpty(bin) || bin.Length < 6)
                return Erro(400, "40002", "invalid_parameter", "credit_card_bin", "invalid_parameter");
            int maximo = int.TryParse(q["max_installments"], out int m) && m > 0 ? m : 1;
            int semJuros = int.TryParse(q["max_installments_no_interest"], out int s) ? s : 1;
            var planos = new JsonArray();
            for (int n = 1; n <= maximo; n++)
            {
                bool livre = n <= semJuros;
                int total = livre ? valor : (int)Math.Round(valor * (1 + 0.0199m * n));
                planos.Add(new JsonObject
                {
                    ["installments"] = n,
                    ["installment_value"] = (int)Math.Round((decimal)total / n),
                    ["interest_free"] = livre,
                    ["amount"] = new JsonObject { ["value"] = total },
                });
            }
            var resposta = new JsonObject
            {
                ["payment_methods"] = new JsonObject
                {
                    ["credit_card"] = new JsonObject { [Bandeira(bin)] = new JsonObject { ["installment_plans"] = planos } },
                },
            };
            return Results.Content(resposta.ToJsonString(), "application/json");
        });
    }

    /// <summary>
    /// Any non-empty Bearer token passes here, where the real API rejects a token it did not issue.
    /// </summary>
    private static bool Autorizado(HttpRequest req) =>
        req.Headers.Authorization.ToString() is string a && a.StartsWith("Bearer ") && a.Length > 7;

    private static string Bandeira(string numero) =>
        numero.StartsWith("4") ? "visa" : numero.StartsWith("5") ? "mastercard" : numero.StartsWith("3") ? "amex" : "elo";

    private static IResult Erro(int status, string codigo, string descricao, string parametro, string erro = null) =>
        Results.Content(new JsonObject
        {
            ["error_messages"] = new JsonArray(new JsonObject
            {
                ["code"] = codigo,
                ["error"] = erro,
                ["description"] = descricao,
                ["parameter_name"] = parametro,
            }),
        }.ToJsonString(), "application/json", null, status);
}
