/*
 * Takes batches of service invoices (NFSe) over HTTP, sends each one to an external provider's
 * REST API on a background thread, stores what the provider accepted, and applies the provider's
 * later status callbacks. EnviaNFSeAsync hands the batch to ProcessarNFSeEmBackground. For each
 * note, that method reads the unit's parameter to choose between EnviaNFSe (municipal endpoint)
 * and EnviaNFSeNacional (national endpoint). Both take a reference from a sequence table, build
 * and post the JSON body, retry on HTTP 429 and append an INSERT for the NFSe table to a shared
 * StringBuilder, which SalvaDadosNFSe then runs. The two webhook actions re-read each note from
 * the provider by its reference, then update or delete the matching row.
 */
using API.Model;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web.Http;
using System.Web.UI.WebControls;
using static System.Net.WebRequestMethods;

namespace API.Controller
{
    /// <summary>
    /// All actions below are routed under the NotaFiscal prefix, e.g. POST
    /// NotaFiscal/EnviaNFSeAsync.
    /// </summary>
    [RoutePrefix("NotaFiscal")]
    public class NotaFiscalController : ApiController
    {
        [Authorize]
        [HttpPost]
        [Route("EnviaNFSeAsync")]
        public IHttpActionResult EnviaNFSeAsync([FromBody] Model.Lote data)
        {
            // The list is copied to a local so the queued lambda captures it directly; the lambda
            // still reads data.idUsuario from the captured request object when it runs.
            List<NFSe_API> dados = data.notas;
            // QueueBackgroundWorkItem lets the response return at once while the notes are sent
            // later; the empty string is passed as callbackUrl, which ProcessarNFSeEmBackground
            // does not read.
            System.Web.Hosting.HostingEnvironment.QueueBackgroundWorkItem(ct =>
            {
                ProcessarNFSeEmBackground(dados
                                        , data.idUsuario
                                        , "" );
            });

            // The reply only says the work was queued; real outcomes arrive by e-mail and through
            // the webhook actions, not in this response.
            return Ok(new
            {
                message = "O processamento foi iniciado em segundo plano.",
                lote = data.nLote,
                status = "PROCESSANDO"
            });
        }

        /// <summary>
        /// Instance field read by NotificarErro; ProcessarNFSeEmBackground overwrites it from the
        /// parameter table, so error mails sent during a batch go to the configured address and not
        /// to this initial value.
        /// </summary>
        private string EmailNotificacao = "nfse@exemplo.example";

        /// <summary>
        /// Walks the notes in order, sends each to the endpoint its unit is configured for, saves
        /// the accepted ones and sends a single summary mail at the end; one note failing does not
        /// stop the others, because both send methods catch their own exceptions.
        /// </summary>
        private void ProcessarNFSeEmBackground(List<NFSe_API> data
                                                    , int idUsuario
                                                    , string callbackUrl = "")
        {
            StringBuilder Sql = new StringBuilder();
            List<Model.RetornoEnvioNFSe> ListRetorno = new List<Model.RetornoEnvioNFSe>();

            // When no EmailNotificacaoNFSe row exists, the field keeps its initializer value for
            // the whole batch.
            using (cParametros a = new cParametros())
            {
                a.addWhere("nmparametro", "EmailNotificacaoNFSe");
                a.Carregar();

                if (a.temregistro)
                {
                    EmailNotificacao = a.getValorAsString("vlparametro");
                }
            }


            // Each note's unit is looked up again on every pass; parameter names are built as NFSe
            // plus the unit id, e.g. unit 7 reads the row NFSe7.
            foreach (NFSe_API item in data)
            {
                using (cParametros b = new cParametros())
                {
                    b.AllClean();
                    b.addWhere("nmparametro", $"NFSe{item.idempresanota}");
                    b.Carregar();
                    // A value of NFSeN selects the national endpoint and NFSe the municipal one;
                    // any other value, or no row at all, skips the note without a log entry or
                    // mail.
                    if (b.getValorAsString("vlparametro") == "NFSeN")
                    {
                        var res = EnviaNFSeNacional(item
                                                    , idUsuario
                                                    , Convert.ToInt32(item.idempresanota)
                                                    , ref Sql);

                        // A result is kept only when cnpj_prestador was filled, which happens when
                        // the provider's reply was deserialized into res; after a 400, 422 or
                        // exception, res is still the instance made at the start of the send
                        // method.
                        if (res.cnpj_prestador != null)
                        {
                            ListRetorno.Add(res);
                        }
                    }

                    if (b.getValorAsString("vlparametro") == "NFSe")
                    {
                        var res = EnviaNFSe(item
                                            , idUsuario
                                            , Convert.ToInt32(item.idempresanota)
                                            , ref Sql);

                        if (res.cnpj_prestador != null)
                        {
                            ListRetorno.Add(res);
                        }
                    }
                }

                // The INSERT built for this note runs right away and the builder is cleared, so a
                // later note's failure cannot stop an earlier note's row from being saved;
                // ListRetorno, by contrast, keeps every result so far.
                if (Sql.Length > 0)
                {
                    SalvaDadosNFSe(Sql, ListRetorno);
                    Sql.Clear();
                }
            }

            if (Sql.Length > 0)
            {
                SalvaDadosNFSe(Sql, ListRetorno);
            }

            // The summary mail goes out only if at least one note was accepted; a batch in which
            // every note failed leaves only the per-note error mails.
            if (ListRetorno.Count > 0)
            {
                NotificarConclusao(EmailNotificacao, ListRetorno, "Processo finalizado!");
            }
        }


        /// <summary>
        /// Sends one note to the municipal endpoint. It returns the provider's reply on success and
        /// otherwise the empty result, and on success it adds the row's INSERT to sql_Insert. Every
        /// failure is caught here, sent by mail and logged.
        /// </summary>
        private Model.RetornoEnvioNFSe EnviaNFSe(NFSe_API data
                                                , int idUsuario
                                                , int Unidade
                                                , ref StringBuilder sql_Insert)
        {
            RetornoEnvioNFSe res = new RetornoEnvioNFSe();
            string ref_consulta = "";
            string ref_origem = "";
            string json_envio = "";
            string tokenusuario = "";
            try
            {
                // Forces TLS 1.2 for the outgoing HTTPS connection; the setting is process-wide,
                // so it also applies to other requests the application makes.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                cWS WS_origem = null;
                var listaretorno = new List<Dictionary<string, object>>();

                // The provider's base URL is read from the web-service table by its code; only the
                // loaded dsurl is used after the object is disposed.
                using (WS_origem = new cWS())
                {
                    WS_origem.addWhere("dssigla", "FOCUSNFSE");
                    WS_origem.CarregarObj();
                }

                RestClient client = new RestClient($"{WS_origem.dsurl}/nfse");

                cUnidade obj_Unidade;
                using (obj_Unidade = new cUnidade())
                {
                    obj_Unidade.addWhere("idunidade", Unidade);
                    obj_Unidade.Carregar();

                    // The unit's API token becomes the user part of HTTP Basic credentials with an
                    // empty password, hence the trailing colon; e.g. token abc gives abc:, which
                    // encodes to YWJjOg==.
                    tokenusuario = $"{obj_Unidade.getValorAsString("TokenFocus")}:";
                }

                string encodedToken = Convert.ToBase64String(Encoding.ASCII.GetBytes(tokenusuario));

                // The origin key names the source record: PAG_ plus the entry id for payments,
                // e.g. PAG_55, and PAX_ plus the sale id for everything else, e.g. PAX_77.
                ref_origem = (data.origem == "PAGAMENTOS") ? $"PAG_{data.idlancamento}" : $"PAX_{data.idvendapax}";

                // Inserting and committing a row in the sequence table yields a new key, so each
                // attempt gets a fresh reference even when the same note is sent again.
                using (cSequenciaControle_NF SequenciaControle_NF = new cSequenciaControle_NF())
                {
                    SequenciaControle_NF.addCampo("dsprocedimento", ref_origem,true);
                    SequenciaControle_NF.Insert(idUsuario);
                    SequenciaControle_NF.trasacao.Commit();

                    // The reference sent to the provider is the unit's code, an underscore and
                    // that key, e.g. ABC and 123 give ABC_123; the webhooks use this same value to
                    // find the row.
                    ref_consulta = string.Format("{0}_{1}", data.siglaunidadenota, SequenciaControle_NF.chave);
                }

                API.Model.EnvioNFSe objNota = new Model.EnvioNFSe();
                // The issue date is the current local time minus one minute.
                objNota.data_emissao = DateTime.Now.AddMinutes(-1);

                API.Model.Prestador objprest = new API.Model.Prestador();
                objprest.cnpj = data.prestador_cnpj;
                objprest.inscricao_municipal = data.prestador_inscricao_municipal;
                objprest.codigo_municipio = data.prestador_codigo_municipio;


                objNota.prestador = objprest;


                API.Model.Tomador objtomador = new API.Model.Tomador();
                // An 11-character document is sent as a CPF and any other length as a CNPJ; a null
                // document throws here and ends up in the catch below.
                if (data.tom_cnpj.Length == 11)
                {
                    objtomador.cpf = data.tom_cnpj;
                }
                else
                {
                    objtomador.cnpj = data.tom_cnpj;
                }
                if (!string.IsNullOrEmpty(data.tom_razao_social))
                {
                    objtomador.razao_social = data.tom_razao_social;
                }
                objtomador.email = data.tomador_email;


                API.Model.Endereco objendereco = new API.Model.Endereco();
                objendereco.logradouro = data.tom_logradouro;
                objendereco.numero = data.tom_numero;
                // An empty or null complement is replaced by the fixed text NÃO INFORMADO, so the
                // field is never sent blank.
                objendereco.complemento = (string.IsNullOrEmpty(data.tom_complemento)) ? "NÃO INFORMADO" : data.tom_complemento;
                objendereco.bairro = data.tom_bairro;
                objendereco.codigo_municipio = data.tom_codigo_municipio;
                objendereco.cep = data.tom_cep;
                objendereco.uf = data.tom_uf;

                objtomador.endereco = objendereco;

                objNota.tomador = objtomador;


                API.Model.Servico objservico = new API.Model.Servico();
                // The tax base equals the service value, and the ISS is rate/100 × value rounded
                // to 2 places; e.g. rate 5 and value 200 give 5/100 × 200 = 10.00.
                objservico.aliquota = Convert.ToDecimal(data.servico_aliquota);
                objservico.valor_servicos = Convert.ToDecimal(data.valor_servicos);
                objservico.base_calculo = Convert.ToDecimal(data.valor_servicos);
                Decimal valor_iss = Convert.ToDecimal(data.servico_aliquota) / 100 * objservico.valor_servicos;
                objservico.valor_iss = Math.Round(valor_iss,2);
                objservico.discriminacao = data.discriminacao;
                objservico.iss_retido = false;
                objservico.item_lista_servico = data.item_lista_servico;
                objservico.codigo_tributario_municipio = data.codigo_tributario_municipio;
                // These service codes are fixed and sent the same for every note, whatever the
                // note's data says.
                objservico.codigo_nbs = "118054000";
                objservico.codigo_cnae = "7912100";

                objNota.servico = objservico;


                // The reference travels as the ref query parameter, so the provider's later
                // callbacks and queries can be matched back to it.
                var request = new RestRequest(Method.POST);
                request.AddQueryParameter("ref", ref_consulta ?? "");
                request.AddHeader("accept", "application/json");
                request.AddHeader("x-api-version", "4.0");
                request.AddHeader("Authorization", $"Basic {encodedToken}");

                // The same serialized text is both the request body and the copy that is logged
                // and mailed on errors.
                json_envio = JsonConvert.SerializeObject(objNota);
                
                request.AddParameter("application/json", json_envio, ParameterType.RequestBody);

                json_envio = JsonConvert.SerializeObject(objNota);

                // Only HTTP 429 counts as a retry; 400 and 422 set sucesso to leave the loop
                // without a result, and any other failure status throws at once.
                bool sucesso = false;
                int tentativas = 0;
                int maxRetries = 3;
                while(!sucesso && tentativas < maxRetries)
                {
                    // Each attempt is logged before the call, so a note retried after 429 leaves
                    // one log row per attempt.
                    SalvaLog(ref_consulta, json_envio, "EnviaNFSe");

                    IRestResponse response = client.Execute(request);
                    if (response.IsSuccessful)
                    {
                        res = JsonConvert.DeserializeObject<Model.RetornoEnvioNFSe>(response.Content);

                        sucesso = true;

                        // Text values go through TextoSql and numbers through NumeroSql; the issue
                        // date comes from the request and DtHoraEnvio from the local clock, both
                        // in ISO-style format yyyy-MM-ddTHH:mm:ss.
                        sql_Insert.Append($@"
                               INSERT INTO [dbo].[NFSe]
                                                           ([ref]
                                                           ,[idLancamento]
                                                           ,[idVendaPax]
                                                           ,[Status]
                                                           ,[DataEmissao]
                                                           ,[LoteNFSe]
                                                           ,[Serie]
                                                           ,[RPS]
                                                           ,[DocTomador]
                                                           ,[Valor]
                                                           ,[DtHoraEnvio]
                                                           ,[idUsuario]
                                                           ,[idVenda]
                                                            ,[Unidade])
                                                     VALUES
                                                           ('{TextoSql(ref_consulta)}'
                                                           ,'{TextoSql(data.idlancamento)}'
                                                           ,'{TextoSql(data.idvendapax)}'
                                                           ,'{TextoSql(res.status)}'
                                                           ,'{Convert.ToDateTime(data.data_emissao).ToString("yyyy-MM-ddTHH:mm:ss")}'
                                                           ,'{TextoSql(data.lotenfe)}'
                                                           ,'{TextoSql(res.serie_rps)}'
                                                           ,'{TextoSql(res.numero_rps)}'
                                                           ,'{TextoSql(data.tom_cnpj)}'
                                                           ,{NumeroSql(data.valordanota)}
                                                           ,'{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}'
                                                           ,'{idUsuario}'
                                                           ,{NumeroSql(data.idvenda)}
                                                           ,{Unidade}
                                                      ) ; ");
                        // A 650 ms pause after each accepted note spaces out calls across the
                        // batch.
                        Thread.Sleep(650);
                    } else if (response.StatusCode == (System.Net.HttpStatusCode)429)
                    {
                        // The wait grows with each 429: 2 s, then 4 s, then 6 s; after the third
                        // 429 the loop ends with sucesso still false.
                        tentativas++;
                        Thread.Sleep(2000 * tentativas);
                    } 
                    else if (response.StatusCode == (System.Net.HttpStatusCode)422)
                    {
                        // For 400 and 422 the provider's reply is logged and mailed, and the note
                        // is given up without a retry.
                        SalvaLog(ref_consulta, response.Content, "StatusCode 422");
                        NotificarErro(ref_consulta, ref_origem, json_envio, response.Content);
                        sucesso = true;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        SalvaLog(ref_consulta, response.Content, "StatusCode 400");
                        NotificarErro(ref_consulta, ref_origem, json_envio, response.Content);
                        sucesso = true;
                    }
                    else
                    {
                        // Any other status, such as 401 or 500, throws here and goes straight to
                        // the catch without retrying.
                        throw new Exception("Erro na nota " + ref_consulta + ": " + response.Content);
                    }
                }
                // Reached only after three 429 replies in a row, since every other path either
                // sets sucesso or throws.
                if(!sucesso)
                {
                    throw new Exception($"Falha após {maxRetries} tentativas devido ao limite de requisições.");
                }
            }
            catch (Exception ex)
            {
                // Errors thrown while building the note, including a missing unit or bad numbers,
                // also end here; ref_consulta is empty if the failure came before the reference
                // was assigned.
                NotificarErro(ref_consulta, ref_origem, "ERRO PROCESSO EMISSÃO NFSe", ex.Message);
                SalvaLog(ref_consulta, json_envio, ex.Message);
            }
            // Failures return the untouched initial result, which the caller filters out through
            // cnpj_prestador.
            return res;
        }

        /// <summary>
        /// Same flow as EnviaNFSe against the national endpoint, with a flat body that also carries
        /// the federal, state and municipal tax percentages. Unlike EnviaNFSe, the 400 and 422
        /// branches mail the error without writing a log row.
        /// </summary>
        private Model.RetornoEnvioNFSe EnviaNFSeNacional(NFSe_API data
                                                        , int idUsuario
                                                        , int Unidade
                                                        , ref StringBuilder sql_Insert)
        {
            RetornoEnvioNFSe res = new RetornoEnvioNFSe();
            string ref_consulta = "";
            string ref_origem = "";
            string json_envio = "";
            string nome_unid = "";
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                cWS WS_origem = null;
                var listaretorno = new List<Dictionary<string, object>>();

                using (WS_origem = new cWS())
                {
                    WS_origem.addWhere("dssigla", "FOCUSNFSE");
                    WS_origem.CarregarObj();
                }

                string tokenusuario = "";

                using (cUnidade Unidade1 = new cUnidade())
                {
                    Unidade1.addWhere("idUnidade", Unidade);
                    Unidade1.Carregar();

                    tokenusuario = $"{Unidade1.getValorAsString("TokenFocus")}:";
                    // The unit's name is kept to decide below whether the municipal registration
                    // is sent.
                    nome_unid = Unidade1.getValorAsString("nmunidade");
                }

                ref_origem = (data.origem == "PAGAMENTOS") ? $"PAG_{data.idlancamento}" : $"PAX_{data.idvendapax}";
  
                using (cSequenciaControle_NF SequenciaControle_NF = new cSequenciaControle_NF())
                {
                    SequenciaControle_NF.addCampo("dsprocedimento", ref_origem, true);
                    SequenciaControle_NF.Insert(idUsuario);
                    SequenciaControle_NF.trasacao.Commit();

                    ref_consulta = string.Format("{0}_{1}", data.siglaunidadenota, SequenciaControle_NF.chave);
                }

                // Same Basic credentials as in EnviaNFSe: the unit token followed by a colon,
                // Base64-encoded.
                string encodedToken = Convert.ToBase64String(Encoding.ASCII.GetBytes(tokenusuario));

                // The national path differs from the municipal one only in the path segment, nfsen
                // against nfse.
                RestClient client = new RestClient($"{WS_origem.dsurl}/nfsen");

                API.Model.EnvioNFSeNacional objNota = new Model.EnvioNFSeNacional();
                // The competence date comes from the request's issue date, while data_emissao
                // below is the current time minus one minute.
                objNota.data_competencia = Convert.ToDateTime(data.data_emissao).ToString("yyyy-MM-dd hh:mm:ss");
                objNota.data_emissao = DateTime.Now.AddMinutes(-1);
                objNota.codigo_municipio_emissora = Convert.ToInt32(data.prestador_codigo_municipio);
                objNota.cnpj_prestador = data.prestador_cnpj;
                // The municipal registration is added only for the unit named CWB; for any other
                // unit the field is left unset.
                if (nome_unid == "CWB")
                {
                    objNota.inscricao_municipal_prestador = data.prestador_inscricao_municipal;
                }
                // These tax regime and option codes are fixed for every note, and the place of
                // service is always the issuer's municipality.
                objNota.codigo_opcao_simples_nacional = 1;
                objNota.regime_especial_tributacao = 0;
                if (data.tom_cnpj.Length == 11)
                {
                    objNota.cpf_tomador = data.tom_cnpj;
                }
                else
                {
                    objNota.cnpj_tomador = data.tom_cnpj;
                }
                if (!string.IsNullOrEmpty(data.tom_razao_social))
                {
                    objNota.razao_social_tomador = data.tom_razao_social;
                }
                objNota.codigo_municipio_tomador = Convert.ToInt32(data.tom_codigo_municipio);
                objNota.cep_tomador = data.tom_cep;
                objNota.logradouro_tomador = data.tom_logradouro;
                objNota.numero_tomador = data.tom_numero;
                objNota.complemento_tomador = (string.IsNullOrEmpty(data.tom_complemento)) ? "NÃO INFORMADO" : data.tom_complemento;
                objNota.bairro_tomador = data.tom_bairro;
                objNota.email_tomador = data.tomador_email;
                objNota.codigo_municipio_prestacao = objNota.codigo_municipio_emissora;
                objNota.codigo_tributacao_nacional_iss = "090202";
                objNota.codigo_nbs = "118054000";
                objNota.descricao_servico = data.discriminacao;
                // Commas are turned into dots before conversion, so a value such as 12,50 is read
                // as 12.50.
                objNota.valor_servico = Convert.ToDecimal(data.valor_servicos.Replace(",", "."));
                objNota.tributacao_iss = 1;
                objNota.tipo_retencao_iss = 1;
                objNota.percentual_total_tributos_federais = Convert.ToDecimal(data.tributos_federais_nfsen.Replace(",", "."));
                objNota.percentual_total_tributos_estaduais = Convert.ToDecimal(data.tributos_estaduais_nfsen.Replace(",", "."));
                objNota.percentual_total_tributos_municipais = Convert.ToDecimal(data.tributos_municipais_nfsen.Replace(",", "."));

                var request = new RestRequest(Method.POST);
                request.AddQueryParameter("ref", ref_consulta ?? "");
                request.AddHeader("accept", "application/json");
                request.AddHeader("x-api-version", "4.0");
                request.AddHeader("Authorization", $"Basic {encodedToken}");
                // The body goes through funcoes.Serialize, while the copy below, logged and mailed
                // on errors, is made with JsonConvert.
                request.AddJsonBody(funcoes.Serialize(objNota));

                json_envio = JsonConvert.SerializeObject(objNota);

                bool sucesso = false;
                int tentativas = 0;
                int maxRetries = 3;
                // Same retry rules as EnviaNFSe: up to three 429 replies with waits of 2 s, 4 s
                // and 6 s; 400 and 422 end the loop without a result.
                while (!sucesso && tentativas < maxRetries)
                {

                    SalvaLog(ref_consulta, json_envio, "EnviaNFSeNacional");

                    IRestResponse response = client.Execute(request);

                    if (response.IsSuccessful)
                    {
                        res = JsonConvert.DeserializeObject<Model.RetornoEnvioNFSe>(response.Content);

                        sucesso = true;

                        sql_Insert.Append($@"
                               INSERT INTO [dbo].[NFSe]
                                                           ([ref]
                                                           ,[idLancamento]
                                                           ,[idVendaPax]
                                                           ,[Status]
                                                           ,[DataEmissao]
                                                           ,[LoteNFSe]
                                                           ,[Serie]
                                                           ,[RPS]
                                                           ,[DocTomador]
                                                           ,[Valor]
                                                           ,[DtHoraEnvio]
                                                           ,[idUsuario]
                                                           ,[idVenda]
                                                           ,[Unidade])
                                                     VALUES
                                                           ('{TextoSql(ref_consulta)}'
                                                           ,'{TextoSql(data.idlancamento)}'
                                                           ,'{TextoSql(data.idvendapax)}'
                                                           ,'{TextoSql(res.status)}'
                                                           ,'{Convert.ToDateTime(data.data_emissao).ToString("yyyy-MM-ddTHH:mm:ss")}'
                                                           ,'{TextoSql(data.lotenfe)}'
                                                           ,'{TextoSql(res.serie_rps)}'
                                                           ,'{TextoSql(res.numero_rps)}'
                                                           ,'{TextoSql(data.tom_cnpj)}'
                                                           ,{NumeroSql(data.valordanota)}
                                                           ,'{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}'
                                                           ,'{idUsuario}'
                                                           ,{NumeroSql(data.idvenda)}
                                                           ,{Unidade}
                                                      ) ; ");
                        Thread.Sleep(650);
                    }
                    else if (response.StatusCode == (System.Net.HttpStatusCode)429)
                    {
                        tentativas++;
                        Thread.Sleep(2000 * tentativas);
                    }
                    else if (response.StatusCode == (System.Net.HttpStatusCode)422)
                    {
                        NotificarErro(ref_consulta, ref_origem, json_envio, response.Content);
                        sucesso = true;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        NotificarErro(ref_consulta, ref_origem, json_envio, response.Content);
                        sucesso = true;
                    }
                    else
                    {
                        throw new Exception("Erro na nota " + ref_consulta + ": " + response.Content);
                    }
                }
                // Only three 429 replies in a row reach this, and the exception is handled by the
                // catch below.
                if (!sucesso)
                {
                    throw new Exception($"Falha após {maxRetries} tentativas devido ao limite de requisições.");
                }
            }
            catch (Exception ex)
            {
                // As in EnviaNFSe, every failure is mailed and logged, and the empty initial
                // result is returned.
                NotificarErro(ref_consulta, ref_origem, "ERRO PROCESSO EMISSÃO NFSe", ex.Message);
                SalvaLog(ref_consulta, json_envio, ex.Message);
            }
            return res;
        }

        private void ProcessarNFSeNacionalEmBackground(List<NFSe_API> data
                                                        , string idLote
                                                        , int idUsuario
                                                        , string callbackUrl)
        {
            StringBuilder Sql = new StringBuilder();
            List<Model.RetornoEnvioNFSe> ListRetorno = new List<Model.RetornoEnvioNFSe>();
        }

        /// <summary>
        /// Writes one row to the note log and commits it straight away, so log rows survive even
        /// when the work being logged fails; the Insert call always passes user id 1.
        /// </summary>
        private void SalvaLog(string @ref, string Content, string Operacao)
        {
            using (cNotasFiscais_Log a = new cNotasFiscais_Log())
            {
                a.addCampo("reference", @ref, true);
                a.addCampo("DataInclusão", DateTime.Now, true);
                a.addCampo("Json", Content, false);
                a.addCampo("Operacao", Operacao, false);
                a.Insert(1);
                a.trasacao.Commit();
            }
        }

        /// <summary>
        /// Runs all accumulated INSERT statements as a single command and commits them together; on
        /// error nothing is rethrown and an e-mail is sent instead.
        /// </summary>
        private void SalvaDadosNFSe(StringBuilder Sql, List<Model.RetornoEnvioNFSe> ListRetorno)
        {
            using (cNFSe a = new cNFSe())
            {
                try
                {
                    a.executaNaoQuery(Sql.ToString(), false);
                    a.trasacao.Commit();
                }
                catch (Exception ex)
                {
                    // The mail's result text is the first collected result turned into a string,
                    // not the SQL that failed.
                    NotificarErro("",
                        "Erro Salvar dados NFSe",
                        ListRetorno[0].ToString(),
                        ex.Message);

                }

            }
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted SQL literal, e.g. O'Neil becomes
        /// O''Neil; a null input stays null and is written as ''.
        /// </summary>
        private static string TextoSql(object valor)
        {
            return Convert.ToString(valor)?.Replace("'", "''");
        }

        /// <summary>
        /// Accepts a comma or a dot as the decimal mark and prints the number with a dot, e.g.
        /// 12,50 gives 12.50; text that does not parse, null included, gives the bare word NULL,
        /// which is why callers put no quotes around it.
        /// </summary>
        private static string NumeroSql(object valor)
        {
            decimal numero;
            string texto = Convert.ToString(valor)?.Replace(',', '.');
            return decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out numero)
                ? numero.ToString(CultureInfo.InvariantCulture)
                : "NULL";
        }

        /// <summary>
        /// Mails the batch summary to the given address with a blind copy to the configured sender;
        /// a send failure is written to the error log and never reaches the caller.
        /// </summary>
        private void NotificarConclusao(string EmailNotificacao
                                        , List<RetornoEnvioNFSe> resultado
                                        , string Mensagem)
        {

            MailMessage ms = new MailMessage();
            SmtpClient sc = new SmtpClient();
            try
            {
                // The body is the message followed by the JSON of every accepted result.
                var retorno = (resultado.Count > 0) ? JsonConvert.SerializeObject(resultado) : "";

                var MensagemRetorno = Mensagem + " " + retorno;

                var appSettings = System.Configuration.ConfigurationManager.AppSettings;
                var testEmail = EmailNotificacao;

                ms.To.Add(new MailAddress(testEmail));
                sc.UseDefaultCredentials = false;
                // The sender, SMTP host, port and credentials all come from appSettings; a missing
                // or non-numeric port makes Convert.ToInt16 throw, and the catch below handles
                // that.
                ms.From = new MailAddress(appSettings["emailFRT"], appSettings["emailFRT"]);
                ms.Bcc.Add(new MailAddress(appSettings["emailFRT"]));
                ms.Subject = "NFSe Briverix: Processo Finalizado!";
                ms.Body = MensagemRetorno;
                sc.Credentials = new System.Net.NetworkCredential(appSettings["userFRT_AWS"], appSettings["passwordFRT_AWS"]);
                sc.Host = appSettings["smtpFRT_AWS"];
                sc.Port = Convert.ToInt16(appSettings["portaFRT_AWS"]);
                ms.IsBodyHtml = true;
                sc.EnableSsl = true;
                sc.Send(ms);
            }
            catch (Exception ex)
            {
                // Only the exception message is recorded; the summary is not re-sent.
                API.Model.Utils.GravarErro("Enviar confirmação Fatura: Erro Envio Email: " + ex.Message);
            }
            finally
            {
                ms.Dispose();
                sc.Dispose();
            }
        }
        /// <summary>
        /// Mails one failure to the address in the EmailNotificacao field with a blind copy to the
        /// sender; send errors are logged and swallowed so that a mail problem cannot stop the
        /// batch.
        /// </summary>
        private void NotificarErro(string refFocus
                                        , string refBriverix
                                        , string resultado
                                        , string Mensagem)
        {

            MailMessage ms = new MailMessage();
            SmtpClient sc = new SmtpClient();
            try
            {

                // The body joins the two references, then the message and the result, separated by
                // pipes.
                var MensagemRetorno = "RefFocus:  " + refFocus
                                        + " RefBriverix:  " + refBriverix
                                        + " | "
                                        + Mensagem
                                        + " | "
                                        + resultado
                                        ;
                var appSettings = System.Configuration.ConfigurationManager.AppSettings;
                var testEmail = EmailNotificacao;

                ms.To.Add(new MailAddress(testEmail));
                sc.UseDefaultCredentials = false;
                ms.From = new MailAddress(appSettings["emailFRT"], appSettings["emailFRT"]);
                ms.Bcc.Add(new MailAddress(appSettings["emailFRT"]));
                ms.Subject = "Erro NFSe Briverix";
                ms.Body = MensagemRetorno;
                sc.Credentials = new System.Net.NetworkCredential(appSettings["userFRT_AWS"], appSettings["passwordFRT_AWS"]);
                sc.Host = appSettings["smtpFRT_AWS"];
                sc.Port = Convert.ToInt16(appSettings["portaFRT_AWS"]);
                ms.IsBodyHtml = true;
                sc.EnableSsl = true;
                sc.Send(ms);
            }
            catch (Exception ex)
            {
                API.Model.Utils.GravarErro("Enviar confirmação Fatura: Erro Envio Email: " + ex.Message);
            }
            finally
            {
                ms.Dispose();
                sc.Dispose();
            }
        }
        /// <summary>The note as the provider has it (GET {tipo}/{ref} with its unit's token): a callback's body is not taken on its word.</summary>
        private RetornoWebHook ConsultaNFSe(string tipo, string @ref)
        {
            // Sets TLS 1.2 for this call too, because the webhooks can run without any send having
            // happened in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            cWS WS_origem = null;
            using (WS_origem = new cWS())
            {
                WS_origem.addWhere("dssigla", "FOCUSNFSE");
                WS_origem.CarregarObj();
            }

            string tokenusuario = "";
            // The token comes from the unit stored on the saved row, so a reference with no row in
            // the NFSe table leads to a unit lookup with no match.
            using (cNFSe nota = new cNFSe())
            using (cUnidade obj_Unidade = new cUnidade())
            {
                nota.addWhere("ref", @ref);
                nota.Carregar();
                obj_Unidade.addWhere("idunidade", nota.getValorAsInt("Unidade"));
                obj_Unidade.Carregar();
                tokenusuario = $"{obj_Unidade.getValorAsString("TokenFocus")}:";
            }

            var request = new RestRequest(Method.GET);
            request.AddHeader("accept", "application/json");
            request.AddHeader("Authorization", $"Basic {Convert.ToBase64String(Encoding.ASCII.GetBytes(tokenusuario))}");
            // The reference is escaped before it goes into the path, e.g. GET
            // {dsurl}/nfsen/ABC_123 for the national type.
            IRestResponse response = new RestClient($"{WS_origem.dsurl}/{tipo}/{Uri.EscapeDataString(@ref ?? "")}").Execute(request);
            // Any non-success reply throws, which makes the calling webhook roll back and fail.
            if (!response.IsSuccessful)
                throw new Exception("Erro ao consultar a nota " + @ref + ": " + response.Content);
            // The provider's reply takes the place of the callback body from here on.
            return JsonConvert.DeserializeObject<RetornoWebHook>(response.Content);
        }

        /// <summary>
        /// Callback for national notes. The posted body is logged and only its ref is used; the
        /// status applied comes from ConsultaNFSe.
        /// </summary>
        [HttpPost]
        [Route("NotificacaoFocusNacional")]
        public RetornoWebHook WebHookNac(RetornoWebHook json)
        {
            SalvaLog(json.@ref, JsonConvert.SerializeObject(json), "WebHookNacional");
            // The record object keeps its own transaction: fechaTransacao on success and
            // cancelaTransacao on error.
            cNFSe cNFSe = new cNFSe();
            try
            {
                // json is replaced here, so the catch below logs the provider's reference once the
                // query has succeeded.
                json = ConsultaNFSe("nfsen", json.@ref);
                switch (json.status)
                {
                    // A rejected note's row is deleted, so the same source record can be sent
                    // again with a new reference.
                    case "erro_autorizacao":
                        cNFSe.addWhere("ref", json.@ref);
                        cNFSe.Delete(1);
                        break;

                    // An authorized note gets its number, links, XML path and processing time; any
                    // other status leaves the row untouched but still closes the transaction.
                    case "autorizado":
                        cNFSe.addWhere("ref", json.@ref);
                        cNFSe.addCampo("Status", json.status, false);
                        cNFSe.addCampo("Numero", json.numero, false);
                        cNFSe.addCampo("UrlPortal", json.url, false);
                        cNFSe.addCampo("UrlDanfse", json.url_danfse, false);
                        cNFSe.addCampo("CaminhoXML", json.caminho_xml_nota_fiscal, false);
                        cNFSe.addCampo("DtHoraProc", DateTime.Now, true);
                        cNFSe.addCampo("mensagem", "processada", false);
                        cNFSe.Update(1);
                        break;
                }
                cNFSe.fechaTransacao();

            }
            catch (Exception ex)
            {
                // The exception is logged, the transaction rolled back and a new exception with
                // the same message thrown, so the caller sees an error reply.
                SalvaLog(json.@ref, ex.Message, "ErroWebHook");
                cNFSe.cancelaTransacao();
                throw new Exception(ex.Message);
            }
            return json;
        }
        /// <summary>
        /// Callback for municipal notes: the same steps as WebHookNac, but it queries the nfse path
        /// and logs under the name WebHook.
        /// </summary>
        [HttpPost]
        [Route("NotificacaoFocus")]
        public RetornoWebHook WebHookNFSe(RetornoWebHook json)
        {
            SalvaLog(json.@ref, JsonConvert.SerializeObject(json), "WebHook");
            cNFSe cNFSe = new cNFSe();
            try
            {
                // Only the ref of the posted body is used; the status that decides between delete
                // and update is the one the provider returns.
                json = ConsultaNFSe("nfse", json.@ref);
                switch (json.status)
                {
                    case "erro_autorizacao":
                        cNFSe.addWhere("ref", json.@ref);
                        cNFSe.Delete(1);
                        break;

                    case "autorizado":
                        cNFSe.addWhere("ref", json.@ref);
                        cNFSe.addCampo("Status", json.status, false);
                        cNFSe.addCampo("Numero", json.numero, false);
                        cNFSe.addCampo("UrlPortal", json.url, false);
                        cNFSe.addCampo("UrlDanfse", json.url_danfse, false);
                        cNFSe.addCampo("CaminhoXML", json.caminho_xml_nota_fiscal, false);
                        cNFSe.addCampo("DtHoraProc", DateTime.Now, true);
                        cNFSe.addCampo("mensagem", "processada", false);
                        cNFSe.Update(1);
                        break;
                }
                cNFSe.fechaTransacao();

            }
            catch (Exception ex)
            {
                SalvaLog(json.@ref, ex.Message, "ErroWebHook");
                cNFSe.cancelaTransacao();
                throw new Exception(ex.Message);

            }
            return json;
        }
    }
}
