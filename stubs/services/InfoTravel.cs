// Stand-in for InfoTravel's back office API that API.Model.InfoTravel calls (the dsurl2 of ws row
// 'InfoTravel', under /infotravel/): a booking by its id (GET backoffice/booking/{id}, the booking
// as {"bookingDetail": {...}}) and the search of bookings by period (GET backoffice/booking/search
// ?start=&end=&searchType=CREATION&bookingStatus=&hourStart=&hourEnd=, a list of {id, status}),
// each with "Authorization: <type> <token>" of a token that /infotravel/token issued. Bookings are
// put in by POST /infotravel/reservas with the booking's JSON ({"bookingDetail": {...}}).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class InfoTravel
{
    private static readonly ConcurrentDictionary<int, JsonObject> reservas = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/infotravel/reservas", async (HttpRequest req) =>
        {
            var reserva = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (reserva?["bookingDetail"] is not JsonObject detalhe || detalhe["id"] == null)
                return Erro(400, "bookingDetail.id é obrigatório");
            reservas[(int)detalhe["id"]] = reserva;
            return Json(reserva, 201);
        });

        // The search by creation date and hour, of the bookings in the status asked for.
        app.MapGet("/infotravel/backoffice/booking/search", (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            if ((string)req.Query["searchType"] != "CREATION") return Erro(400, "searchType inválido");
            if (!Momento(req.Query["start"], req.Query["hourStart"], "00:00", out DateTime? inicio)
                || !Momento(req.Query["end"], req.Query["hourEnd"], "23:59", out DateTime? fim))
                return Erro(400, "período inválido");
            string status = req.Query["bookingStatus"];
            var achadas = reservas.Values.Select(r => (JsonObject)r["bookingDetail"])
                .Where(d => string.IsNullOrEmpty(status) || (string)d["status"] == status)
                .Where(d =>
                {
                    DateTime criada = DateTime.Parse((string)d["createdAt"], CultureInfo.InvariantCulture);
                    criada = criada.AddTicks(-(criada.Ticks % TimeSpan.TicksPerMinute));
                    return (inicio == null || criada >= inicio) && (fim == null || criada <= fim);
                })
                .OrderBy(d => (int)d["id"])
                .Select(d => (JsonNode)new JsonObject { ["id"] = (int)d["id"], ["status"] = (string)d["status"] });
            return Json(new JsonArray(achadas.ToArray()));
        });

        app.MapGet("/infotravel/backoffice/booking/{id}", (HttpRequest req, string id) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            if (!int.TryParse(id, out int numero) || !reservas.TryGetValue(numero, out var reserva))
                return Erro(400, "reserva " + id + " não encontrada");
            return Json(reserva.DeepClone());
        });
    }

    /// <summary>A date (yyyy-MM-dd) and hour (HH:mm); none (null) when the date is empty.</summary>
    private static bool Momento(string data, string hora, string padrao, out DateTime? momento)
    {
        momento = null;
        if (string.IsNullOrEmpty(data)) return true;
        if (!DateTime.TryParseExact(data + " " + (string.IsNullOrEmpty(hora) ? padrao : hora), "yyyy-MM-dd HH:mm",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime valor))
            return false;
        momento = valor;
        return true;
    }

    private static bool Autorizado(HttpRequest req)
    {
        string[] partes = req.Headers.Authorization.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return partes.Length == 2 && TokensIntegradores.Valido("InfoTravel", partes[1]);
    }

    private static IResult Erro(int status, string mensagem) =>
        Json(new JsonObject { ["code"] = status, ["status"] = status == 401 ? "UNAUTHORIZED" : "BAD_REQUEST", ["message"] = mensagem }, status);

    private static IResult Json(JsonNode corpo, int status = 200) => Results.Content(corpo.ToJsonString(), "application/json", null, status);
}
