// Stand-in for Cielo's e-commerce API 3.0 (sales): create a card sale (captured, authorised or
// denied at once) and look a sale up by its PaymentId. Under /cielo.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class Cielo
{
    private static readonly ConcurrentDictionary<string, JsonObject> vendas = new(StringComparer.OrdinalIgnoreCase);

    public static void Map(WebApplication app)
    {
        // Denied (Status 3) when the card's security code is 000; otherwise captured (Status 2)
        // when Capture is true, else authorised (Status 1).
        app.MapPost("/cielo/1/sales", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, 114, "MerchantId or MerchantKey missing");
            var venda = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (venda == null || string.IsNullOrEmpty((string)venda["MerchantOrderId"]))
                return Erro(400, 122, "MerchantOrderId is required");
            if (venda["Payment"] is not JsonObject pagamento || !int.TryParse(pagamento["Amount"]?.ToString(), out int valor) || valor <= 0)
                return Erro(400, 114, "Payment Amount is required");
            JsonObject cartao = pagamento["CreditCard"] as JsonObject;
            string numero = new string(((string)cartao?["CardNumber"] ?? "").Where(char.IsDigit).ToArray());
            if (numero.Length < 13)
                return Erro(400, 126, "Credit Card Number is invalid");

            bool negado = (string)cartao["SecurityCode"] == "000";
            bool captura = pagamento["Capture"]?.GetValue<bool>() == true;
            string id = Guid.NewGuid().ToString();
            cartao["CardNumber"] = numero[..6] + "******" + numero[^4..];
            cartao.Remove("SecurityCode");
            pagamento["PaymentId"] = id;
            pagamento["Tid"] = DateTime.Now.ToString("MMddHHmmssfff");
            pagamento["Status"] = negado ? 3 : captura ? 2 : 1;
            pagamento["ReturnCode"] = negado ? "57" : captura ? "6" : "4";
            pagamento["ReturnMessage"] = negado ? "Não Autorizada" : "Operation Successful";
            if (!negado)
                pagamento["AuthorizationCode"] = Math.Abs(id.GetHashCode() % 1000000).ToString("D6");
            if (!negado && captura)
            {
                pagamento["CapturedAmount"] = valor;
                pagamento["CapturedDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            vendas[id] = venda;
            return Results.Content(venda.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/cielo/1/sales/{paymentId}", (HttpRequest req, string paymentId) =>
        {
            if (!Autorizado(req)) return Erro(401, 114, "MerchantId or MerchantKey missing");
            return vendas.TryGetValue(paymentId, out var venda)
                ? Results.Content(venda.ToJsonString(), "application/json")
                : Erro(404, 308, "Transaction not found");
        });
    }

    /// <summary>
    /// Any non-empty MerchantId and MerchantKey pass here, while Cielo checks them against the
    /// merchant's account.
    /// </summary>
    private static bool Autorizado(HttpRequest req) =>
        !string.IsNullOrEmpty(req.Headers["MerchantId"]) && !string.IsNullOrEmpty(req.Headers["MerchantKey"]);

    private static IResult Erro(int status, int codigo, string mensagem) =>
        Results.Content(new JsonObject { ["Code"] = codigo, ["Message"] = mensagem }.ToJsonString(), "application/json", null, status);
}
