using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// Import of the card payments made through Turpag: the approved payments are read from
    /// Turpag (GET {dsurl}/pagamentos of the ws row TURPAG) and each transaction not yet in the
    /// sales' payments becomes a payment (cartoesdavenda) of its sale (pag_referencia).
    /// </summary>
    public static class ImportacaoPagamentos
    {
        /// <summary>A Turpag payment: the sale it pays (pag_referencia), the payer and its card transactions.</summary>
        public class InfoPagamento
        {
            public int pag_referencia { get; set; }
            public string pag_nome { get; set; }
            public string pag_email { get; set; }
            public string pag_documento { get; set; }
            public List<Transacao> transacoes { get; set; }
        }

        /// <summary>A card transaction: NSU, authorisation, value in reais, instalments, date and masked card.</summary>
        public class Transacao
        {
            public string tra_nsu { get; set; }
            public string tra_autorizacao_arp { get; set; }
            public decimal tra_valor { get; set; }
            public int tra_parcelas { get; set; }
            public DateTime tra_data { get; set; }
            public string tra_cartao { get; set; }
        }

        /// <summary>
        /// Reads Turpag's approved payments into pagamentos and returns the transactions still to
        /// import (no sale payment with that authorisation and NSU), each as autorizacao and nsu.
        /// usuario (who runs the import) goes to the log with the count.
        /// </summary>
        public static List<Dictionary<string, string>> ConsultaPagamentosTurpag(string usuario, ref List<InfoPagamento> pagamentos)
        {
            cWS ws = Utils.DadosAPI("TURPAG");
            RestClient client = new RestClient(ws.dsurl + "/pagamentos?status=aprovado");
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + ws.Token);
            IRestResponse resposta = client.Execute(request);
            if (!resposta.IsSuccessful)
                throw new Exception("Turpag: " + (int)resposta.StatusCode + " " + resposta.Content);

            pagamentos = JsonConvert.DeserializeObject<List<InfoPagamento>>(resposta.Content) ?? new List<InfoPagamento>();
            var novas = new List<Dictionary<string, string>>();
            using (cCartoesDaVenda cartoes = new cCartoesDaVenda())
            {
                foreach (Transacao t in pagamentos.Where(p => p.transacoes != null && p.transacoes.Any()).Select(p => p.transacoes[0]))
                {
                    cartoes.AllClean();
                    cartoes.addWhere("dsAutorizacao", t.tra_autorizacao_arp);
                    cartoes.addWhere("localizador", t.tra_nsu);
                    cartoes.Carregar();
                    if (!cartoes.temregistro)
                        novas.Add(new Dictionary<string, string> { { "autorizacao", t.tra_autorizacao_arp }, { "nsu", t.tra_nsu } });
                }
            }
            funcoes.GravarErro("Importacao Turpag (" + usuario + "): " + pagamentos.Count + " pagamentos, " + novas.Count + " a importar");
            return novas;
        }

        /// <summary>
        /// Saves the payment's transaction of that authorisation as a card payment of its sale, to
        /// the TURPAG operator with its fee by instalments.
        /// </summary>
        public static void SalvarPagamentoTurpag(InfoPagamento pagamento, string autorizacao)
        {
            Transacao t = pagamento?.transacoes?.FirstOrDefault(x => x.tra_autorizacao_arp == autorizacao);
            if (t == null)
                throw new Exception("Transação " + autorizacao + " não encontrada");

            Dictionary<string, object> operadora = IntegracaoPagSeguro.BuscarTipoPagamento("TURPAG");
            cCartoesDaVenda cartao = new cCartoesDaVenda();
            try
            {
                int parcelas = Math.Max(t.tra_parcelas, 1);
                decimal taxaCC = 0;
                using (cTaxasJurosOperCC taxa = new cTaxasJurosOperCC())
                {
                    taxa.addWhere("idparcela", parcelas);
                    taxa.addWhere("idoperadora", operadora["briverix"]);
                    taxa.CarregarObj();
                    if (taxa.temregistro)
                        taxaCC = Math.Round(t.tra_valor * taxa.ntaxaoperacao / 100, 2);
                    cartao.nTaxaAntecip = taxa.ntaxaantecipacao;
                    cartao.nTaxaCC = taxa.ntaxaoperacao;
                }
                cartao.IdVenda = pagamento.pag_referencia;
                cartao.IdOperadora = Convert.ToInt32(operadora["briverix"]);
                cartao.idAgrupamentoPagamento = Convert.ToInt32(operadora["agrupamento"]);
                cartao.tpConta = 1;
                cartao.idMoeda = 1;
                cartao.dsTipo = "C";
                cartao.nNumParcelas = parcelas;
                cartao.dDataEmissao = t.tra_data;
                cartao.dPrimeiroVcto = t.tra_data;
                cartao.dsAutorizacao = t.tra_autorizacao_arp;
                cartao.localizador = t.tra_nsu;
                cartao.nNumeroCartao = t.tra_cartao;
                cartao.dsnome = pagamento.pag_nome;
                cartao.dsemail = pagamento.pag_email;
                cartao.dscpfcnpj = pagamento.pag_documento;
                cartao.nValorCartao = t.tra_valor;
                cartao.nValorCartaoMO = t.tra_valor;
                cartao.nValorLiquido = t.tra_valor - taxaCC;
                cartao.nValorLiquidoMO = t.tra_valor - taxaCC;
                cartao.InsertObj();
                cartao.fechaTransacao();
            }
            catch (Exception)
            {
                cartao.cancelaTransacao();
                throw;
            }
        }
    }
}
