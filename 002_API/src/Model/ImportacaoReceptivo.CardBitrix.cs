/*
 * Builds a card for a sale and its passenger contact, posts it as JSON to an endpoint whose URL is
 * read from a configuration record, and hands back the deal and contact ids from the reply.
 * criaCardPassageiroBitrix loads the client name, branch, operational unit and language from
 * records keyed by values in the sale dictionary. It then logs the outgoing JSON, sends the
 * request and logs the response, committing each log row in its own insert. The nested classes are
 * plain data shapes, and IsValidEmail checks an address string by parsing it with MailAddress.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace API.Model
{
    public partial class ImportacaoReceptivo : Seguranca.cSessionControl
    {
        /// <summary>
        /// These fields are static, so their values are shared by every instance and every call in
        /// the process, not kept per import.
        /// </summary>
        private static decimal pagamentoDiretoFornecedor = 0;
        private static decimal descontoPromocional = 0;
        private static decimal SaldoCartao = 0.00m;
        private static decimal TotalCartao = 0.00m;
        private static int Hotel = 0;
        private static int ComissaoCategoria = 0;
        private static int ComissaoCategoriaExterna = 0;

        public class ItemInjetado
        {
            public int IdItem { get; set; }
            public decimal TotalItem { get; set; }
            public int IdMoeda { get; set; }
            public decimal Cambio { get; set; }
            public decimal ValorDistribuido { get; set; }
        }

        public class PagamentoInjetado
        {
            public int IdPagamento { get; set; }
            public decimal ValorTotal { get; set; }
            public decimal ValorDisponivel { get; set; }
            public string Autorizacao { get; set; }
        }

        public class Integracoes
        {
            public string vc_limber_localizador { get; set; }
        }

        public class Integraco
        {
            public string sr_id { get; set; }
            public string it_reserva { get; set; }
            public string it_reserva_produto { get; set; }
            public string it_limber_integrado { get; set; }
            public string vc_limber_localizador { get; set; }
            public string vc_limber_status_venda { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }

        public class Paxs
        {
            public string tpPax { get; set; }
            public int quantidade { get; set; }
            public decimal valor { get; set; }
            public decimal valorNet { get; set; }
            public List<string> justificativa { get; set; }
            public string tipoTarifa { get; set; }
        }

        public partial class UsuarioAfiliados
        {
            public string vc_nome { get; set; }

        }

        /// <summary>
        /// Reads the sale fields from DadosVenda by key, so a missing key throws
        /// KeyNotFoundException before anything is logged or sent. The email ref parameter hands back
        /// the contact e-mail, taken from DadosVenda["email"].
        /// </summary>
        public static void criaCardPassageiroBitrix(Dictionary<string, dynamic> DadosVenda, ref string email, ref int idDealBitrix, ref int idContatoBitrix)
        {
            // Sets TLS 1.2 before the call. ServicePointManager is process-wide, so this also
            // applies to every later outgoing connection in the process.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            string strUrl = "";

            // The endpoint URL comes from the active web-service record named BitrixCard, so the
            // target can change without a code change.
            using (var ws = new Seguranca.cWS())
            {
                ws.addWhere("dsws", "BitrixCard");
                ws.addWhere("flativo", "1");
                ws.Carregar();
                strUrl = ws.getValorAsString("dsurl");
            }

            var client = new RestSharp.RestClient(strUrl);

            var request = new RestSharp.RestRequest(RestSharp.Method.POST);

            request.AddHeader("accept", "application/json");
            request.AddHeader("x-api-version", "4.0");

            CardContado cardContato = new CardContado();

            // DadosVenda holds dynamic values, so a value of the wrong type fails here at runtime.
            // Only an exact empty string for CidadeDestino becomes "Foz do Iguaçu"; a null fails
            // the == "" test and is passed on as null.
            DadosOS dados = new DadosOS
            {
                idVenda = DadosVenda["idVenda"],
                DataEmissao = DadosVenda["dDataEmissao"],
                DataIN = DadosVenda["dDataChegada"],
                DataOUT = DadosVenda["dDataSaida"],
                idFilial = DadosVenda["idEmpresa"],
                //Cidade que comita a venda é interpretado na integração como cidade da loja, quando deveria ser a cidade destino
                CidadeDestino = DadosVenda["CidadeDestino"] == "" ? "Foz do Iguaçu" : DadosVenda["CidadeDestino"]
            };

            using (Seguranca.cPessoas pessoa = new Seguranca.cPessoas())
            {
                pessoa.addWhere("idPessoa", DadosVenda["idCliente"]);
                pessoa.Carregar();

                dados.Cliente = pessoa.getValorAsString("nmfantasia");
            }

            using (Seguranca.cUnidade unidadeFilial = new Seguranca.cUnidade())
            {
                unidadeFilial.addWhere("idUnidade", DadosVenda["idEmpresa"]);
                unidadeFilial.Carregar();

                dados.Filial = unidadeFilial.getValorAsString("nmunidade");

                dados.idUnidadeOperacional = unidadeFilial.getValorAsInt("idUnidadeOperacional");
                // Only idUnidadeOperacional 1 maps to "Operacional Foz"; any other value maps to
                // "Operacional Gramado".
                dados.UnidadeOperacional = dados.idUnidadeOperacional == 1 ? "Operacional Foz" : "Operacional Gramado";
            }

            using (var ws = new Seguranca.cIdiomas())
            {
                ws.addWhere("idIdioma", DadosVenda["idIdioma"]);
                ws.Carregar();

                dados.Idioma = ws.getValorAsString("dsNome");
            }

            DadosContato contato = new DadosContato
            {
                idVenda = DadosVenda["idVenda"],
                NomePax = DadosVenda["dsNomePax"]
            };
            // Removes every character outside ASCII letters and digits. For example, "+55 (45)
            // 9999-0000" becomes "554599990000", and a null or empty phone gives "".
            Regex rgx = new Regex("[^a-zA-Z0-9]");
            var telefone = string.IsNullOrEmpty(DadosVenda["dsTelefone"]) ? "" : rgx.Replace(DadosVenda["dsTelefone"], "");
            contato.Telefone = telefone;
            contato.Email = DadosVenda["email"];
            // The ref email is set before the request is sent, so the caller receives it even when
            // the call fails.
            email = contato.Email;
            dados.Contato = contato;

            cardContato.OrdemServico = dados;

            request.AddJsonBody(Seguranca.funcoes.Serialize(cardContato));

            // The same payload is logged with ids 0 and operation CriacaoCard before the request
            // goes out, so the attempt is on record even if the send fails.
            var json = Seguranca.funcoes.Serialize(cardContato);
            using (Seguranca.cBitrixLog log = new Seguranca.cBitrixLog())
            {
                log.addCampo("idDeal", 0, true);
                log.addCampo("idContato", 0, true);
                log.addCampo("idVenda", DadosVenda["idVenda"]);
                log.addCampo("DataInclusão", DateTime.Now, true);
                log.addCampo("Operacao", "CriacaoCard", true);
                log.addCampo("Json", json, true);
                log.Insert(1);
                log.trasacao.Commit();
            }

            var response = client.Execute(request);

            var content = new ResponseCardBitrix();
            try
            {
                // An empty or null body, or the JSON literal null, yields a new empty object, and
                // malformed JSON is caught below. This keeps content non-null when its ids are
                // read later.
                content = JsonConvert.DeserializeObject<ResponseCardBitrix>(response.Content ?? "") ?? new ResponseCardBitrix();
            }
            catch (JsonException)
            {
                content = new ResponseCardBitrix();
            }

            // Ids are returned only on a successful status. On failure both refs are reset to 0,
            // even if the body parsed to nonzero ids.
            if (response.IsSuccessful)
            {
                idDealBitrix = content.deal_id;
                idContatoBitrix = content.contact_id;
            }
            else {
                idDealBitrix = 0;
                idContatoBitrix = 0;
            }

            // The response log stores the parsed ids whatever the status, together with the raw
            // body, so a failed call is logged with whatever ids the body carried.
            using (Seguranca.cBitrixLog log = new Seguranca.cBitrixLog())
            {
                log.addCampo("idDeal", content.deal_id, true);
                log.addCampo("idContato", content.contact_id, true);
                log.addCampo("idVenda", DadosVenda["idVenda"]);
                log.addCampo("DataInclusão", DateTime.Now, true);
                log.addCampo("Operacao", "ResponseCard", true);
                log.addCampo("Json", response.Content, true);
                log.Insert(1);
                log.trasacao.Commit();
            }
        }

        public static bool IsValidEmail(string email)
        {
            try
            {
                if (string.IsNullOrEmpty(email))
                {
                    return false;
                }
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

    }
}
