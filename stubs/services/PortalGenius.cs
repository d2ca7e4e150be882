// Stand-in for Portal Genius, the booking portal that IntegracaoCompreFacil imports from (the
// dsurl2 of ws row 'Portal Genius': /portalgenius/api/). Its token is issued by TokensIntegradores
// (/portalgenius/token); the booking endpoints answer 401 to any other bearer token:
//   GET  reservas/reservasporperiodo/?ReservaId=&DataInicial=yyyy-MM-dd&DataFinal=yyyy-MM-dd
//        the bookings [{Id, DataPagamento}] of that id, else paid in that period (days inclusive),
//        by id;
//   GET  Reserva/{id}  the booking as it was put in (404 with a Message when there is none).
// A booking is put in by POST /portalgenius/api/Reserva with its JSON (ReservaCompreFacil: Id,
// DataPagamento, Agencia, Pessoas, Hoteis, Pagamentos...); a second POST of the same Id replaces it.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class PortalGenius
{
    private static readonly ConcurrentDictionary<int, JsonObject> reservas = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/portalgenius/api/Reserva", async (HttpRequest req) =>
        {
            var reserva = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (reserva?["Id"] is not JsonValue id || !id.TryGetValue(out int numero) || numero <= 0)
                return Results.Json(new { Message = "a reserva precisa de um Id" }, statusCode: 400);
            reservas[numero] = reserva;
            return Results.Content(reserva.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/portalgenius/api/reservas/reservasporperiodo", (HttpRequest req) =>
        {
            if (!Autorizado(req))
                return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
            string reservaId = req.Query["ReservaId"], inicial = req.Query["DataInicial"], final = req.Query["DataFinal"];
            IEnumerable<JsonObject> achadas;
            if (!string.IsNullOrEmpty(reservaId))
            {
                if (!int.TryParse(reservaId, out int numero))
                    return Results.Json(new { Message = "ReservaId inválido" }, statusCode: 400);
                achadas = reservas.TryGetValue(numero, out var reserva) ? new[] { reserva } : Array.Empty<JsonObject>();
            }
            else
            {
                if (!DateTime.TryParseExact(inicial, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var de)
                    || !DateTime.TryParseExact(final, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var ate))
                    return Results.Json(new { Message = "DataInicial e DataFinal (yyyy-MM-dd) são obrigatórias" }, statusCode: 400);
                achadas = reservas.Values.Where(r => Pagamento(r) is DateTime pago && pago.Date >= de && pago.Date <= ate);
            }
            var lista = new JsonArray(achadas.OrderBy(r => (int)r["Id"]).Select(r =>
            {
                var item = new JsonObject { ["Id"] = (int)r["Id"] };
                if (r["DataPagamento"] != null)
                    item["DataPagamento"] = r["DataPagamento"].DeepClone();
                return (JsonNode)item;
            }).ToArray());
            return Results.Content(lista.ToJsonString(), "application/json");
        });

        app.MapGet("/portalgenius/api/Reserva/{id:int}", (HttpRequest req, int id) =>
        {
            if (!Autorizado(req))
                return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
            if (!reservas.TryGetValue(id, out var reserva))
                return Results.Json(new { Message = $"Reserva {id} não encontrada" }, statusCode: 404);
            return Results.Content(reserva.ToJsonString(), "application/json");
        });
    }

    /// <summary>Authorization: "bearer &lt;token&gt;" with a token that /portalgenius/token issued.</summary>
    private static bool Autorizado(HttpRequest req)
    {
        string[] partes = req.Headers.Authorization.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return partes.Length == 2 && partes[0].Equals("bearer", StringComparison.OrdinalIgnoreCase)
            && TokensIntegradores.Valido("Portal Genius", partes[1]);
    }

    private static DateTime? Pagamento(JsonObject reserva) =>
        reserva["DataPagamento"] is JsonValue v && v.TryGetValue(out string texto)
            && DateTime.TryParse(texto, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : null;
}
