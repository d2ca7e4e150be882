// Stand-in for Travel Compositor's booking API that API.Model.TravelCompositor calls (the dsurl2
// of ws row 'Travel Compositor', under /travelcompositor): a booking of a microsite by its id,
// the locator that the back office keeps (GET /travelcompositor/booking/getBookings/{microsite}/{id},
// header auth-token: a token that /travelcompositor/token issued). Bookings are put in by POST
// /travelcompositor/reservas/{microsite} with the booking's JSON (TravelCompositorBooking).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class TravelCompositor
{
    private static readonly ConcurrentDictionary<(string microsite, string id), JsonObject> reservas = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/travelcompositor/reservas/{microsite}", async (HttpRequest req, string microsite) =>
        {
            var reserva = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (string.IsNullOrEmpty((string)reserva?["id"]))
                return Erro(400, "BAD_REQUEST", "id é obrigatório");
            reservas[(microsite, (string)reserva["id"])] = reserva;
            return Json(reserva, 201);
        });

        app.MapGet("/travelcompositor/booking/getBookings/{microsite}/{id}", (HttpRequest req, string microsite, string id) =>
        {
            if (!TokensIntegradores.Valido("Travel Compositor", req.Headers["auth-token"].ToString()))
                return Erro(401, "UNAUTHORIZED", "invalid auth-token");
            if (!reservas.TryGetValue((microsite, id), out var reserva))
                return Erro(404, "NOT_FOUND", "Booking " + id + " not found in microsite " + microsite);
            return Json(reserva.DeepClone());
        });
    }

    private static IResult Erro(int status, string situacao, string mensagem) =>
        Json(new JsonObject { ["status"] = situacao, ["error"] = new JsonArray(mensagem) }, status);

    private static IResult Json(JsonNode corpo, int status = 200) => Results.Content(corpo.ToJsonString(), "application/json", null, status);
}
