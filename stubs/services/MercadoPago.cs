// Stand-in for the Mercado Pago payments API: a payment is created as the checkout creates it
// (POST /v1/payments, the payer's side, which the tests play) and looked up by its id as the
// back office does on a notification (GET /v1/payments/{id}). Under /mercadopago.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class MercadoPago
{
    private static readonly ConcurrentDictionary<long, JsonObject> pagamentos = new();
    private static long ultimo = 1000000000;

    public static void Map(WebApplication app)
    {
        // A card payment (payment_method_id other than pix; token stands for the card number) is
        // rejected when its holder is named OTHE, as in Mercado Pago's test cards; a Pix is
        // accredited at once.
        app.MapPost("/mercadopago/v1/payments", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "unauthorized", "invalid access token");
            var pagamento = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (pagamento == null || !decimal.TryParse(pagamento["transaction_amount"]?.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal valor) || valor <= 0)
                return Erro(400, "bad_request", "transaction_amount must be positive");
            string metodo = (string)pagamento["payment_method_id"] ?? "pix";
            bool aprovado = true;
            if (metodo != "pix")
            {
                string numero = new string(((string)pagamento["token"] ?? "").Where(char.IsDigit).ToArray());
                if (numero.Length < 13)
                    return Erro(400, "bad_request", "invalid card token");
                string titular = (string)pagamento["cardholder"]?["name"] ?? "";
                aprovado = titular != "OTHE";
                pagamento["card"] = new JsonObject
                {
                    ["first_six_digits"] = numero[..6],
                    ["last_four_digits"] = numero[^4..],
                    ["cardholder"] = new JsonObject { ["name"] = titular },
                };
                pagamento.Remove("token");
                pagamento.Remove("cardholder");
                if (aprovado)
                    pagamento["authorization_code"] = Math.Abs(numero.GetHashCode() % 1000000).ToString("D6");
            }
            long id = Interlocked.Increment(ref ultimo);
            pagamento["id"] = id;
            pagamento["payment_type_id"] = metodo == "pix" ? "bank_transfer" : "credit_card";
            pagamento["installments"] = (int?)pagamento["installments"] ?? 1;
            pagamento["status"] = aprovado ? "approved" : "rejected";
            pagamento["status_detail"] = aprovado ? "accredited" : "cc_rejected_other_reason";
            string agora = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
            pagamento["date_created"] = agora;
            pagamento["date_last_updated"] = agora;
            pagamentos[id] = pagamento;
            return Results.Content(pagamento.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/mercadopago/v1/payments/{id}", (HttpRequest req, string id) =>
        {
            if (!Autorizado(req)) return Erro(401, "unauthorized", "invalid access token");
            return long.TryParse(id, out long n) && pagamentos.TryGetValue(n, out var pagamento)
                ? Results.Content(pagamento.ToJsonString(), "application/json")
                : Erro(404, "not_found", "Payment not found");
        });
    }

    private static bool Autorizado(HttpRequest req) =>
        req.Headers.Authorization.ToString() is string a && a.StartsWith("Bearer ") && a.Length > 7;

    private static IResult Erro(int status, string erro, string mensagem) =>
        Results.Content(new JsonObject { ["message"] = mensagem, ["error"] = erro, ["status"] = status }.ToJsonString(), "application/json", null, status);
}
