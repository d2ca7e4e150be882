using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using static API.Controller.IntegradorController;

namespace API.Model
{
    /// <summary>
    /// The partner's ticket API (ws row "Limber": dsurl the base address, dsuser/dssenha the
    /// credentials): SKUs with their categories and price lists, stock, bookings and their
    /// locators, cancellation, rescheduling, confirmation and the list of countries.
    /// </summary>
    public static class IntegracaoLimber
    {
        /// <summary>
        /// Loads the active ws row named "Limber" and signs in with its credentials. It also stores
        /// the row's base address in urlLimber, so this must run before any other call here; until
        /// then the other methods build their client on a null address.
        /// </summary>
        public static AutenticacaoLimber Autenticacao()
        {
            cWS ws = new cWS();
            ws.addWhere("dsws", "Limber");
            ws.addWhere("flativo", 1);
            ws.CarregarObj();
            // The connection is closed before the check, so the throw below leaves it closed.
            ws.fechaConexao();
            if (!ws.temregistro)
                throw new Exception("Integrador Limber não foi encontrado.");

            // There is no token yet, so Enviar adds no Authorization header and the credentials
            // travel in the JSON body.
            AutenticacaoLimber autenticacao = Enviar<AutenticacaoLimber>(ws.dsurl, "autenticacao", Method.POST, null, new { usuario = ws.dsuser, senha = ws.dssenha });
            // Set only after the sign-in succeeded, because Enviar throws on a failed response.
            // The field is static, so each authentication overwrites it for every caller in the
            // process.
            urlLimber = ws.dsurl;
            return autenticacao;
        }

        public static List<SKU> ListaSKUDisponiveis(string idParceiro, string sku, string token) =>
            Enviar<List<SKU>>(urlLimber, $"parceiros/{idParceiro}/skus?sku={sku}", Method.GET, token);

        /// <summary>
        /// Only the ids of the given categories are sent. A key missing from data gives null for
        /// that field rather than an error.
        /// </summary>
        public static List<ResponseEstoque> disponibilidadeEstoque(JObject data, string token, int idReceita, List<Categoria> categorias) =>
            Enviar<List<ResponseEstoque>>(urlLimber, "estoque", Method.POST, token, new
            {
                idParceiro = (string)data["idParceiro"],
                sku = (string)data["sku"],
                dataVisita = (string)data["dataVisita"],
                idReceita,
                categorias = categorias.Select(c => c.idCategoria)
            });

        public static Localizador reservaIngresso(ReservaIngresso reserva, string token) =>
            Enviar<Localizador>(urlLimber, "reservas", Method.POST, token, reserva);

        public static ResponseCancelamento cancelamentoReservaAprovada(CancelarReserva data, string token) =>
            Enviar<ResponseCancelamento>(urlLimber, $"reservas/{data.idReserva}/cancelamento", Method.POST, token, data);

        /// <summary>
        /// Same body as cancelamentoReservaAprovada; only the path differs. This one addresses the
        /// locator, the other the reservation id.
        /// </summary>
        public static ResponseCancelamento cancelamentoLocalizador(CancelarReserva data, string token) =>
            Enviar<ResponseCancelamento>(urlLimber, $"localizadores/{data.localizador}/cancelamento", Method.POST, token, data);

        public static List<ReservasParceiro> consultaReservas(string idParceiro, string dataVisita, string dataHoraUso, string token) =>
            Enviar<List<ReservasParceiro>>(urlLimber, $"parceiros/{idParceiro}/reservas?dataVisita={dataVisita}&dataHoraUso={dataHoraUso}", Method.GET, token);

        /// <summary>
        /// Returns the raw response body without parsing it. A failed status has already thrown
        /// inside Enviar.
        /// </summary>
        public static string remarcarReserva(ObjectRemarcacao data, string token) =>
            Enviar(urlLimber, "reservas/remarcacao", Method.POST, token, data).Content;

        public static string confirmarReserva(ObjectConfirmacao data, string token) =>
            Enviar(urlLimber, "reservas/confirmacao", Method.POST, token, data).Content;

        public static List<Paises> listaAPIPaises(string token) =>
            Enviar<List<Paises>>(urlLimber, "paises", Method.GET, token);

        /// <summary>The base address that the last authentication read from the ws row.</summary>
        private static string urlLimber;

        /// <summary>
        /// Reached only with a successful response, because the inner Enviar throws otherwise.
        /// </summary>
        private static T Enviar<T>(string url, string recurso, Method metodo, string token, object corpo = null) =>
            JsonConvert.DeserializeObject<T>(Enviar(url, recurso, metodo, token, corpo).Content);

        private static IRestResponse Enviar(string url, string recurso, Method metodo, string token, object corpo)
        {
            // A new client per call, built on the url passed in.
            var client = new RestClient(url);
            var request = new RestRequest(recurso, metodo);
            request.AddHeader("Accept", "application/json");
            // A null or empty token sends the request without Authorization, which is what the
            // sign-in call needs.
            if (!string.IsNullOrEmpty(token))
                request.AddHeader("Authorization", "Bearer " + token);
            if (corpo != null)
                request.AddParameter("application/json", JsonConvert.SerializeObject(corpo), ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            // IsSuccessful is false for transport failures as well as error statuses. The message
            // carries the body, or the transport error when there is no body.
            if (!response.IsSuccessful)
                throw new Exception("Erro Limber " + recurso + ": " + (response.Content ?? response.ErrorMessage));
            return response;
        }

        public class AutenticacaoLimber
        {
            public string token { get; set; }
        }

        public class SKU
        {
            public int idSku { get; set; }
            public string nome { get; set; }
            public int idParceiro { get; set; }
            public List<Categoria> categorias { get; set; }
        }

        public class Categoria
        {
            public int idCategoria { get; set; }
            public string nome { get; set; }
            public List<Receita> receitas { get; set; }
        }

        /// <summary>A price list of a category.</summary>
        public class Receita
        {
            public int idReceita { get; set; }
            public decimal valor { get; set; }
        }

        public class ResponseEstoque
        {
            public int idCategoria { get; set; }
            public string dataVisita { get; set; }
            public int disponivel { get; set; }
            public decimal valor { get; set; }
        }

        public class ReservaIngresso
        {
            public int idParceiro { get; set; }
            public int sku { get; set; }
            public string dataVisita { get; set; }
            public string dataHoraUso { get; set; }
            public string nome { get; set; }
            public string email { get; set; }
            public List<ItemReserva> itens { get; set; }
        }

        public class ItemReserva
        {
            public int idCategoria { get; set; }
            public int quantidade { get; set; }
        }

        public class Localizador
        {
            public string localizador { get; set; }
            public int codigo { get; set; }
            public decimal valorTotal { get; set; }
        }

        public class CancelarReserva
        {
            public int idParceiro { get; set; }
            public int idReserva { get; set; }
            public string localizador { get; set; }
        }

        public class ResponseCancelamento
        {
            public string localizador { get; set; }
            public string status { get; set; }
        }

        public class ReservasParceiro
        {
            public int codigo { get; set; }
            public string localizador { get; set; }
            public int sku { get; set; }
            public string dataVisita { get; set; }
            public string dataHoraUso { get; set; }
            public string status { get; set; }
            public List<ItemReserva> itens { get; set; }
        }

        public class Paises
        {
            public int idPais { get; set; }
            public string nomePais { get; set; }
        }
    }
}
