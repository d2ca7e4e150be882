// Stand-in for the booking integrators' token endpoints that Token.NovoToken calls (the dsurl of
// each ws row): Portal Genius (POST /portalgenius/token, form password grant), InfoTravel (POST
// /infotravel/token, JSON) and Travel Compositor (POST /travelcompositor/token, JSON). Each
// issues a token of an hour; GET /tokens lists the tokens issued, and Valido tells a booking
// endpoint whether a token is one of them.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class TokensIntegradores
{
    private static readonly ConcurrentQueue<(string integrador, string token)> emitidos = new();

    public static bool Valido(string integrador, string token) => emitidos.Any(e => e.integrador == integrador && e.token == token);

    public static void Map(WebApplication app)
    {
        app.MapPost("/portalgenius/token", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            if (form["grant_type"] != "password" || string.IsNullOrEmpty(form["username"]) || string.IsNullOrEmpty(form["password"]))
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            return Results.Json(new { access_token = Emite("Portal Genius"), token_type = "bearer", expires_in = 3600 });
        });
        app.MapPost("/infotravel/token", async (HttpRequest req) =>
        {
            var corpo = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (string.IsNullOrEmpty((string)corpo?["username"]) || string.IsNullOrEmpty((string)corpo["password"]) || string.IsNullOrEmpty((string)corpo["agency"]))
                return Results.Json(new { message = "credenciais inválidas" }, statusCode: 401);
            return Results.Json(new { accessToken = Emite("InfoTravel"), type = "Bearer", expire_seconds = 3600 });
        });
        app.MapPost("/travelcompositor/token", async (HttpRequest req) =>
        {
            var corpo = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (string.IsNullOrEmpty((string)corpo?["username"]) || string.IsNullOrEmpty((string)corpo["password"]) || string.IsNullOrEmpty((string)corpo["micrositeId"]))
                return Results.Json(new { message = "credenciais inválidas" }, statusCode: 401);
            return Results.Json(new { token = Emite("Travel Compositor"), expirationInSeconds = 3600 });
        });
        app.MapGet("/tokens", () => Results.Json(emitidos.Select(e => new { e.integrador, e.token })));
    }

    private static string Emite(string integrador)
    {
        string token = Guid.NewGuid().ToString("N");
        emitidos.Enqueue((integrador, token));
        return token;
    }
}
