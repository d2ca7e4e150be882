// Stand-in for the postal code (CEP) lookups that InfoTravel's import calls: OpenCEP (GET
// /opencep/v1/{cep}, the address as {cep, logradouro, complemento, bairro, localidade, uf, ibge},
// 404 for a code it does not know; Web.config's UrlOpenCEP points at it). The same client's base
// address, Correios' (UrlCorreios), points here too; its one request goes to OpenCEP's full address.
// Addresses are put in by POST /opencep/enderecos.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class Cep
{
    private static readonly ConcurrentDictionary<string, JsonObject> enderecos = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/opencep/enderecos", async (HttpRequest req) =>
        {
            var endereco = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            string cep = Digitos((string)endereco?["cep"]);
            if (cep.Length != 8)
                return Results.Json(new { erro = "cep inválido" }, statusCode: 400);
            enderecos[cep] = endereco;
            return Results.Content(endereco.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/opencep/v1/{cep}", (string cep) =>
            enderecos.TryGetValue(Digitos(cep), out var endereco)
                ? Results.Content(endereco.ToJsonString(), "application/json")
                : Results.Json(new { erro = "CEP não encontrado" }, statusCode: 404));
    }

    private static string Digitos(string cep) => new string((cep ?? "").Where(char.IsDigit).ToArray());
}
