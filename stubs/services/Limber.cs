// Stand-in for the partner's ticket API (Limber) that IntegracaoLimber calls, under /limber:
// authentication, the SKUs of a partner (put in by the partner's side: POST /limber/skus, each
// category with its daily capacity and price lists), the stock of a SKU on a date, bookings and
// their locators, cancellation by booking or by locator, rescheduling, confirmation, and the
// countries (put in by POST /limber/paises). A booking takes its tickets from the stock of its date.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class Limber
{
    private static readonly ConcurrentDictionary<string, bool> tokens = new();
    private static readonly ConcurrentDictionary<int, JsonObject> skus = new();
    private static readonly ConcurrentDictionary<int, JsonObject> reservas = new();
    private static JsonArray paises = new();
    private static int codigo = 1000;

    public static void Map(WebApplication app)
    {
        app.MapPost("/limber/autenticacao", async (HttpRequest req) =>
        {
            var corpo = await Corpo(req);
            // Any non-empty usuario and senha get a token here, while the real service checks
            // them.
            if (string.IsNullOrEmpty((string)corpo?["usuario"]) || string.IsNullOrEmpty((string)corpo["senha"]))
                return Erro(401, "usuário ou senha inválidos");
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Json(new JsonObject { ["token"] = token });
        });

        // The partner's side: a SKU {idSku, nome, idParceiro, categorias: [{idCategoria, nome, capacidade, receitas: [{idReceita, valor}]}]}.
        app.MapPost("/limber/skus", async (HttpRequest req) =>
        {
            var sku = await Corpo(req);
            skus[(int)sku["idSku"]] = sku;
            return Json(sku, 201);
        });
        app.MapPost("/limber/paises", async (HttpRequest req) =>
        {
            paises = (JsonArray)JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
            return Json(paises, 201);
        });

        app.MapGet("/limber/paises", (HttpRequest req) => !Autorizado(req) ? Erro(401, "token inválido") : Json(paises.DeepClone()));

        // sku 0 (or none): every SKU of the partner.
        app.MapGet("/limber/parceiros/{idParceiro}/skus", (HttpRequest req, int idParceiro) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            int.TryParse(req.Query["sku"], out int sku);
            return Json(new JsonArray(skus.Values.Where(s => (int)s["idParceiro"] == idParceiro && (sku == 0 || (int)s["idSku"] == sku))
                .OrderBy(s => (int)s["idSku"]).Select(s => s.DeepClone()).ToArray()));
        });

        // {sku, dataVisita, idReceita, categorias: [ids]} → each category's free tickets on that date at that price list.
        app.MapPost("/limber/estoque", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            var corpo = await Corpo(req);
            if (!skus.TryGetValue(int.Parse(corpo["sku"].ToString()), out var sku)) return Erro(404, "SKU não encontrado");
            string data = (string)corpo["dataVisita"];
            int idReceita = (int?)corpo["idReceita"] ?? 0;
            var ids = (corpo["categorias"] as JsonArray ?? new JsonArray()).Select(c => (int)c).ToHashSet();
            return Json(new JsonArray(Categorias(sku).Where(c => ids.Contains((int)c["idCategoria"])).Select(c => (JsonNode)new JsonObject
            {
                ["idCategoria"] = (int)c["idCategoria"],
                ["dataVisita"] = data,
                ["disponivel"] = Livres(sku, c, data),
                ["valor"] = Preco(c, idReceita),
            }).ToArray()));
        });

        // A booking {idParceiro, sku, dataVisita, dataHoraUso, nome, email, itens: [{idCategoria, quantidade}]} → its locator.
        app.MapPost("/limber/reservas", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            var reserva = await Corpo(req);
            if (!skus.TryGetValue((int?)reserva?["sku"] ?? 0, out var sku) || (int)sku["idParceiro"] != ((int?)reserva["idParceiro"] ?? 0))
                return Erro(404, "SKU não encontrado");
            string erro = Reserva(sku, (string)reserva["dataVisita"], reserva["itens"] as JsonArray, null, out decimal total);
            if (erro != null) return Erro(400, erro);
            int id = Interlocked.Increment(ref codigo);
            reserva["codigo"] = id;
            reserva["localizador"] = "LB" + id;
            reserva["status"] = "pendente";
            reserva["valorTotal"] = total;
            reservas[id] = reserva;
            return Json(new JsonObject { ["localizador"] = "LB" + id, ["codigo"] = id, ["valorTotal"] = total }, 201);
        });

        app.MapGet("/limber/parceiros/{idParceiro}/reservas", (HttpRequest req, int idParceiro) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            string data = req.Query["dataVisita"], uso = req.Query["dataHoraUso"];
            return Json(new JsonArray(reservas.Values.Where(r => (int)r["idParceiro"] == idParceiro
                    && (string.IsNullOrEmpty(data) || (string)r["dataVisita"] == data)
                    && (string.IsNullOrEmpty(uso) || (string)r["dataHoraUso"] == uso))
                .OrderBy(r => (int)r["codigo"]).Select(r => r.DeepClone()).ToArray()));
        });

        // The booking's tickets become those listed (each {sku, idcategoria}), on the same date.
        app.MapPost("/limber/reservas/remarcacao", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            var corpo = await Corpo(req);
            var reserva = PorLocalizador((string)corpo["localizador"]);
            if (reserva == null || (string)reserva["status"] == "cancelada") return Erro(404, "reserva não encontrada");
            var ingressos = (corpo["ingressos"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
            if (ingressos.Count == 0 || !skus.TryGetValue((int)ingressos[0]["sku"], out var sku)) return Erro(400, "ingressos inválidos");
            var itens = new JsonArray(ingressos.GroupBy(i => (int)i["idcategoria"])
                .Select(g => (JsonNode)new JsonObject { ["idCategoria"] = g.Key, ["quantidade"] = g.Count() }).ToArray());
            string erro = Reserva(sku, (string)reserva["dataVisita"], itens, reserva, out decimal total);
            if (erro != null) return Erro(400, erro);
            reserva["sku"] = (int)sku["idSku"];
            reserva["itens"] = itens;
            reserva["valorTotal"] = total;
            return Json(new JsonObject { ["localizador"] = (string)reserva["localizador"], ["status"] = "remarcada", ["valorTotal"] = total });
        });

        app.MapPost("/limber/reservas/confirmacao", async (HttpRequest req) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            var corpo = await Corpo(req);
            var reserva = PorLocalizador((string)corpo["localizador"]);
            if (reserva == null || (string)reserva["status"] != "pendente") return Erro(404, "reserva pendente não encontrada");
            reserva["status"] = "confirmada";
            reserva["pagamento"] = corpo.DeepClone();
            return Json(new JsonObject { ["localizador"] = (string)reserva["localizador"], ["status"] = "confirmada" });
        });

        // By booking: only a confirmed (approved) one; by locator: any that is not cancelled yet.
        app.MapPost("/limber/reservas/{id}/cancelamento", (HttpRequest req, int id) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            if (!reservas.TryGetValue(id, out var reserva)) return Erro(404, "reserva não encontrada");
            if ((string)reserva["status"] != "confirmada") return Erro(400, "reserva não aprovada");
            return Cancela(reserva);
        });
        app.MapPost("/limber/localizadores/{localizador}/cancelamento", (HttpRequest req, string localizador) =>
        {
            if (!Autorizado(req)) return Erro(401, "token inválido");
            var reserva = PorLocalizador(localizador);
            if (reserva == null || (string)reserva["status"] == "cancelada") return Erro(404, "localizador não encontrado");
            return Cancela(reserva);
        });
    }

    private static IResult Cancela(JsonObject reserva)
    {
        reserva["status"] = "cancelada";
        return Json(new JsonObject { ["localizador"] = (string)reserva["localizador"], ["status"] = "cancelada" });
    }

    /// <summary>Checks the stock of each item on the date (leaving out the tickets of the booking being changed) and totals the price.</summary>
    private static string Reserva(JsonObject sku, string data, JsonArray itens, JsonObject alterada, out decimal total)
    {
        total = 0;
        if (string.IsNullOrEmpty(data) || itens == null || itens.Count == 0) return "data e itens são obrigatórios";
        foreach (JsonObject item in itens.OfType<JsonObject>())
        {
            var categoria = Categorias(sku).FirstOrDefault(c => (int)c["idCategoria"] == (int)item["idCategoria"]);
            if (categoria == null) return $"categoria {item["idCategoria"]} não encontrada";
            int quantidade = (int)item["quantidade"];
            if (quantidade > Livres(sku, categoria, data, alterada)) return $"sem estoque para a categoria {item["idCategoria"]}";
            total += quantidade * Preco(categoria, 0);
        }
        return null;
    }

    private static IEnumerable<JsonObject> Categorias(JsonObject sku) => (sku["categorias"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

    private static int Livres(JsonObject sku, JsonObject categoria, string data, JsonObject exceto = null) =>
        (int)categoria["capacidade"] - reservas.Values
            .Where(r => r != exceto && (string)r["status"] != "cancelada" && (int)r["sku"] == (int)sku["idSku"] && (string)r["dataVisita"] == data)
            .SelectMany(r => (r["itens"] as JsonArray).OfType<JsonObject>())
            .Where(i => (int)i["idCategoria"] == (int)categoria["idCategoria"]).Sum(i => (int)i["quantidade"]);

    /// <summary>The price of the category's price list (its first when the id is 0 or unknown).</summary>
    private static decimal Preco(JsonObject categoria, int idReceita)
    {
        var receitas = (categoria["receitas"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
        var receita = receitas.FirstOrDefault(r => (int)r["idReceita"] == idReceita) ?? receitas.FirstOrDefault();
        return receita == null ? 0 : (decimal)receita["valor"];
    }

    private static JsonObject PorLocalizador(string localizador) =>
        reservas.Values.FirstOrDefault(r => (string)r["localizador"] == localizador);

    private static async Task<JsonObject> Corpo(HttpRequest req) => (await JsonNode.ParseAsync(req.Body)) as JsonObject;

    private static bool Autorizado(HttpRequest req) =>
        req.Headers.Authorization.ToString() is string a && a.StartsWith("Bearer ") && tokens.ContainsKey(a[7..]);

    private static IResult Json(JsonNode corpo, int status = 200) => Results.Content(corpo.ToJsonString(), "application/json", null, status);

    private static IResult Erro(int status, string mensagem) => Json(new JsonObject { ["erro"] = mensagem }, status);
}
