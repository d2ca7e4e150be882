// Stand-in for the NFS-e provider's API (Focus NFe v2, ws row FOCUSNFSE: dsurl = .../nfse/v2):
// POST nfse?ref= (municipal) and nfsen?ref= (national) take a note for authorisation and answer
// from what was sent; GET nfse/{ref} and nfsen/{ref} give a note's state to the token that sent it;
// POST /nfse/processa/{ref} puts in the municipality's outcome for a note received (status
// autorizado with numero and links, or erro_autorizacao), for the tests; GET /nfse/recebidas lists
// the notes received.
using System.Text;
using System.Text.Json.Nodes;

namespace ServicesStub;

public static class FocusNfse
{
    public record Nota(string @ref, string tipo, string token, JsonNode corpo, int status, JsonNode resposta);

    private static readonly List<Nota> notas = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/nfse/v2/nfse", (HttpRequest req, string @ref, JsonNode corpo) =>
            Recebe(req, @ref, "nfse", corpo, (string)(corpo as JsonObject)?["prestador"]?["cnpj"],
                   (corpo as JsonObject)?["tomador"]?["cnpj"] ?? (corpo as JsonObject)?["tomador"]?["cpf"], (corpo as JsonObject)?["servico"]?["valor_servicos"]));
        app.MapPost("/nfse/v2/nfsen", (HttpRequest req, string @ref, JsonNode corpo) =>
            Recebe(req, @ref, "nfsen", corpo, (string)(corpo as JsonObject)?["cnpj_prestador"],
                   (corpo as JsonObject)?["cnpj_tomador"] ?? (corpo as JsonObject)?["cpf_tomador"], (corpo as JsonObject)?["valor_servico"]));
        app.MapGet("/nfse/recebidas", () => { lock (notas) return notas.ToList(); });
        app.MapGet("/nfse/v2/{tipo}/{ref}", (HttpRequest req, string tipo, string @ref) =>
        {
            string token = Token(req.Headers.Authorization.ToString());
            lock (notas)
            {
                Nota nota = notas.LastOrDefault(n => n.@ref == @ref && n.status == 202 && n.token == token);
                return nota == null ? Results.Json(new { codigo = "nao_encontrado", mensagem = "Nota fiscal não encontrada" }, statusCode: 404) : Results.Json(nota.resposta);
            }
        });
        app.MapPost("/nfse/processa/{ref}", (string @ref, JsonObject desfecho) =>
        {
            lock (notas)
            {
                Nota nota = notas.LastOrDefault(n => n.@ref == @ref && n.status == 202);
                if (nota == null)
                    return Results.Json(new { codigo = "nao_encontrado", mensagem = "Nota fiscal não encontrada" }, statusCode: 404);
                foreach (var campo in desfecho)
                    nota.resposta[campo.Key] = campo.Value?.DeepClone();
                return Results.Json(nota.resposta);
            }
        });
    }

    private static IResult Recebe(HttpRequest req, string @ref, string tipo, JsonNode corpo, string cnpj, JsonNode tomador, JsonNode valor)
    {
        string token = Token(req.Headers.Authorization.ToString());
        // This stub accepts any non-empty token sent as the Basic user name, while Focus NFe
        // answers 401 to a token it does not know; a note's later GET still has to carry the same
        // token to find it.
        if (string.IsNullOrEmpty(token))
            return Results.Json(new { codigo = "nao_autorizado", mensagem = "token de acesso inválido ou ausente" }, statusCode: 401);
        lock (notas)
        {
            int status;
            JsonNode resposta;
            if (string.IsNullOrEmpty(@ref) || string.IsNullOrEmpty(cnpj) || tomador == null || valor == null || (decimal)valor <= 0)
            {
                status = 400;
                resposta = new JsonObject { ["codigo"] = "requisicao_invalida", ["mensagem"] = "ref, prestador, tomador e valor do serviço são obrigatórios" };
            }
            else if (notas.Any(n => n.@ref == @ref && n.status == 202))
            {
                status = 422;
                resposta = new JsonObject { ["codigo"] = "nfe_autorizada_ou_em_processamento", ["mensagem"] = $"Nota fiscal já enviada com a referência {@ref}" };
            }
            else
            {
                status = 202;
                resposta = new JsonObject { ["cnpj_prestador"] = cnpj, ["ref"] = @ref, ["status"] = "processando_autorizacao" };
                if (tipo == "nfse")
                {
                    resposta["numero_rps"] = (notas.Count(n => n.tipo == tipo && n.status == 202 && (string)n.resposta["cnpj_prestador"] == cnpj) + 1).ToString();
                    resposta["serie_rps"] = "1";
                    resposta["tipo_rps"] = "RPS";
                }
            }
            notas.Add(new Nota(@ref, tipo, token, corpo, status, resposta));
            return Results.Json(resposta, statusCode: status);
        }
    }

    /// <summary>The token of "Authorization: Basic base64(token:)".</summary>
    private static string Token(string autorizacao)
    {
        if (!autorizacao.StartsWith("Basic ")) return null;
        try { return Encoding.ASCII.GetString(Convert.FromBase64String(autorizacao.Substring(6))).TrimEnd(':'); }
        catch (FormatException) { return null; }
    }
}
