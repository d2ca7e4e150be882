// Stand-in for the affiliates' system (the ws rows Afiliados and AfiliadosWebHook, under
// /afiliados): its bookings as the back office reads them, a paged list (GET
// /afiliados/reservas?page=n: current_page, data, last_page, per_page, total, in pages of two, as
// ImportacaoReceptivo.ConsultaOSAfiliadosII reads them). A booking is put in as the affiliates'
// system would hold it, by a POST of its JSON (the shape ReservaAfiliados reads: sr_id, vc_os,
// usuario, afiliado, produtos, pagamentos_aprovados, ...); a booking with an sr_id already held
// replaces it.
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class Afiliados
{
    private const int PorPagina = 2;
    private static readonly List<JsonObject> reservas = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/afiliados/reservas", async (HttpRequest req) =>
        {
            var reserva = (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            if (reserva == null || (int?)reserva["sr_id"] is not int id || id <= 0)
                return Results.Json(new { message = "sr_id é obrigatório" }, statusCode: 422);
            lock (reservas)
            {
                reservas.RemoveAll(r => (int)r["sr_id"] == id);
                reservas.Add(reserva);
            }
            return Results.Content(reserva.ToJsonString(), "application/json", null, 201);
        });

        app.MapGet("/afiliados/reservas", (HttpRequest req) =>
        {
            int pagina = int.TryParse(req.Query["page"], out int p) && p > 0 ? p : 1;
            lock (reservas)
            {
                int ultima = Math.Max(1, (reservas.Count + PorPagina - 1) / PorPagina);
                var dados = reservas.Skip((pagina - 1) * PorPagina).Take(PorPagina).Select(r => (JsonNode)r.DeepClone()).ToArray();
                string caminho = $"{req.Scheme}://{req.Host}{req.Path}";
                var pagina_ = new JsonObject
                {
                    ["current_page"] = pagina,
                    ["data"] = new JsonArray(dados),
                    ["first_page_url"] = $"{caminho}?page=1",
                    ["from"] = dados.Length == 0 ? null : (pagina - 1) * PorPagina + 1,
                    ["last_page"] = ultima,
                    ["last_page_url"] = $"{caminho}?page={ultima}",
                    ["next_page_url"] = pagina < ultima ? $"{caminho}?page={pagina + 1}" : null,
                    ["path"] = caminho,
                    ["per_page"] = PorPagina,
                    ["prev_page_url"] = pagina > 1 ? $"{caminho}?page={pagina - 1}" : null,
                    ["to"] = dados.Length == 0 ? null : (pagina - 1) * PorPagina + dados.Length,
                    ["total"] = reservas.Count,
                };
                return Results.Content(pagina_.ToJsonString(), "application/json");
            }
        });
    }
}
