/*
 * Serves GET endpoints under the Empresa route for company data. ObterInformacoesDaEmpresa takes a
 * CNPJ from the body or the query string, filters cEmpresaAPI on that CNPJ and on ativo = 1, loads
 * the record, and answers codigoretorno "0" with name and IPs or "1" with a not-found message. The
 * two list endpoints hand off to cUnidade and cEmpresaAPI.
 */
using API.Model;
using Newtonsoft.Json.Linq;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace API.Controller
{
    [RoutePrefix("Empresa")]
    public class EmpresaController : ApiController
    {

        [HttpGet]
        [Route("ObterInformacoesDaEmpresa/")]
        public JObject ObterInformacoesDaEmpresa([FromBody] JObject cnpj, [FromUri(Name = "cnpj")] string cnpjConsulta = null)
        {
            try
            {
                // A body wins over the query string; with no body, ?cnpj=123 becomes
                // {"cnpj":"123"}.
                cnpj = cnpj ?? new JObject { ["cnpj"] = cnpjConsulta };
                // The whole JSON text is validated, not only the cnpj value.
                funcoes.ValidaDocumento(cnpj.ToString());
                cEmpresaAPI emp = new cEmpresaAPI();
                // emp and gerador are the same object, so the filters added through emp apply when
                // gerador loads.
                cGeradorSql gerador = emp;

                string retorno = "";
                emp.addWhere("cnpj", cnpj.Value<string>("cnpj"));
                emp.addWhere("ativo", 1);
                gerador.CarregarObj();
                // temregistro is read only after CarregarObj, which sets the loaded fields used
                // below.
                if (gerador.temregistro)
                {
                    retorno = "{\"codigoretorno\" : \"0\", \"Empresa\" : \"" + emp.Nome + "\", \"IpExterno\" : \"" + emp.IpExterno + "\", \"IpInterno\": \"" + emp.IpInterno + "\"}";
                }
                else
                {
                    retorno = "{\"codigoretorno\" : \"1\", \"msg\" : \"Empresa não encontrada\"}";
                }

                return JObject.Parse(retorno);

            }
            catch (Exception)
            {

                throw;
            }
        }

        [HttpGet]
        [Route("ListaDadosEmpresa/{id}")]
        public List<Dictionary<string, string>> ListaDadosEmpresa(int id)
        {
            return new cUnidade().ListaDadosEmpresa(id);
        }

        [HttpGet]
        [Route("BuscarListaEmpresa")]
        public List<Dictionary<string, object>> BuscarListaEmpresa()
        {
            cEmpresaAPI emp = new cEmpresaAPI("webapi");
            List<Dictionary<string, object>> listaEmpresa = new List<Dictionary<string, object>>();
            try
            {
                listaEmpresa = emp.BuscarListaEmpresa();
            }
            catch (Exception e)
            {

                HttpResponseMessage ret = new HttpResponseMessage(HttpStatusCode.BadRequest);
                ret.Content = new StringContent(e.Message, Encoding.UTF8, "text/plain");
                ret.StatusCode = HttpStatusCode.BadRequest;
                Utils.OnException(e.Message, HttpStatusCode.BadRequest, true);
            }
            // If the query throws and Utils.OnException returns, the caller gets the initial empty
            // list.
            return listaEmpresa;
        }
    }
}
