/*
 * Records refunds and invoices in the contas table, posts their double-entry ledger lines in
 * lancamentos, and builds the SQL behind several listings. The write methods share one pattern.
 * They build helper objects on the transaction supplied by the caller or held by the sale object,
 * and load a unit's accounting parameters first. Then they read any existing row, clear the helper
 * with AllClean, queue columns with addCampo and filters with addWhere, and finish with Insert,
 * Update or Delete. Refund postings come in matching debit and credit pairs for the same amount.
 * The read methods concatenate SQL text and pass free values through private helpers that double
 * single quotes or keep only digits, commas and spaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;



namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {

        /// <summary>
        /// Gera contas para venda
        /// </summary>
        /// <param name="_cVendaPax">Classe da venda aberta no momento da operação</param>
        /// <param name="operacao">CLIENTE | REPASSE | BONUS | PROMOTOR</param>
        /// <param name="idEmpresa">Id da empresa tabelas parcontabeis</param>
        /// <param name="nmpax">Nome do pax</param>
        /// <param name="dataEmissao">data emissao da venda</param>
        /// <returns>Retorna o ID da conta gerada (int)</returns>
        public int gerarContasReembolsoEmissivo(cVendaPax _cVendaPax, string operacao, string idPessoa,
             string nrParcela, string idEmpresa, string nmpax, int idvenda, string valorReembolso,
             string dataEmissao, int idcontareembolsorecep, string nomepessoareembolso, int idReembolsoEmissivo,
             string dsSolicitante, int idContaEditada, int idusuarioSession, int idPartida = 0)
        {

            // Writes one contas row for the refund when none is found for it, then posts a debit
            // and a credit ledger line for the same value. The branch chosen by operacao fixes the
            // category, the ledger account pair, tpconta, the operation tag and the title type. An
            // operacao matching none of the four leaves those numeric fields at 0 and idPartida as
            // passed in. All helpers are built on the sale's transaction object.
            cContas contas = new cContas(_cVendaPax.trasacao);
            cLancamentos cLcto = new cLancamentos(_cVendaPax.trasacao);

            cContaContabeis ccontabil = new cContaContabeis(_cVendaPax.trasacao);
            cParametrosContabeis _cParametrosContabeis = new cParametrosContabeis(_cVendaPax.trasacao);
            cParametros cParam = new cParametros(_cVendaPax.trasacao);

            // Parameters are loaded for the unit in idEmpresa, and every ledger account id read
            // below (nCliente, nReembolso, nComRepasse, nFornece and the rest) comes from this
            // row.
            _cParametrosContabeis.addWhere("idunidade", idEmpresa);
            _cParametrosContabeis.Carregar();

            // The parameter is looked up twice. An empty or missing value becomes "0", and any
            // other value, not only "1", turns on provisioning when the conta is written further
            // down.
            string facturarBonus = !string.IsNullOrEmpty(cParam.getParametroPorChaveString(cParam, "provisionarcontasdespesasdavenda", ""))
                ? cParam.getParametroPorChaveString(cParam, "provisionarcontasdespesasdavenda", "")
                : "0";

            int idcategoria = 0;
            int idcontacontabil = 0;
            int idcontacontrapartida = 0;
            int tpconta = 0;

            string sobservacao = "";
            string signa = "";
            string idtipotitulo = "";

            // CLIENTE uses category 1 and tpconta 2, with the partida on the client account and
            // the refund account as counterpart. The passenger name goes into the authorisation
            // text, and the title type is the value of the idTpCreditoReembolso parameter, or "0"
            // when that value is empty.
            if (operacao == "CLIENTE")
            {
                idcategoria = 1;
                idPartida = _cParametrosContabeis.getValorAsInt("nCliente");

                idcontacontrapartida = _cParametrosContabeis.getValorAsInt("nReembolso");

                idcontacontabil = idPartida;

                tpconta = 2;

                sobservacao = "REEMBOLSOEMISSIVO";

                signa = nmpax;

                cParam.AllClean();
                cParam.addWhere("nmparametro", "idTpCreditoReembolso");
                cParam.CarregarObj();

                // A missing idTpCreditoReembolso row aborts the whole call with an exception,
                // before anything is written.
                if (!cParam.temregistro)
                {
                    throw new Exception("Configure o tipo de titulo para crédito ");
                }

                idtipotitulo = !string.IsNullOrEmpty(cParam.vlparametro) ? cParam.vlparametro : "0";
            }

            // REPASSE shares the client account as partida with CLIENTE but uses the repasse
            // commission account as counterpart and tpconta 1. signa stays empty, so
            // dsnfautorizacao is written blank.
            if (operacao == "REPASSE")
            {
                idcategoria = 1;

                idPartida = _cParametrosContabeis.getValorAsInt("nCliente");

                idcontacontabil = idPartida;

                idcontacontrapartida = _cParametrosContabeis.getValorAsInt("nComRepasse");

                tpconta = 1;

                sobservacao = "REEMBOLSOEMISSIVOREPASSE";

                cParam.AllClean();
                cParam.addWhere("nmparametro", "idTpTituloReembolso");
                cParam.CarregarObj();

                // This idTpTituloReembolso lookup only has to find a row: its value is not read,
                // and the title type written is the fixed code 2. The same check guards BONUS and
                // PROMOTOR, which write 3 and 9.
                if (!cParam.temregistro)
                {
                    throw new Exception("Configure o tipo de titulo para reembolso ");
                }

                idtipotitulo = "2";
            }

            // BONUS books on the supplier account against the bonus commission account, with
            // category 6, and stores the requester (dsSolicitante) as the authorisation text.
            if (operacao == "BONUS")
            {
                idcategoria = 6;

                idPartida = _cParametrosContabeis.getValorAsInt("nFornece");

                idcontacontabil = idPartida;

                idcontacontrapartida = _cParametrosContabeis.getValorAsInt("nComissaoBonus");

                tpconta = 1;

                sobservacao = "REEMBOLSOEMISSIVOBONUS";

                signa = dsSolicitante;

                cParam.AllClean();
                cParam.addWhere("nmparametro", "idTpTituloReembolso");
                cParam.CarregarObj();

                if (!cParam.temregistro)
                {
                    throw new Exception("Configure o tipo de titulo para reembolso ");
                }

                idtipotitulo = "3";
            }

            // PROMOTOR books on the supplier account against the promoter commission account, with
            // category 11. Like REPASSE, it leaves the authorisation text empty.
            if (operacao == "PROMOTOR")
            {
                idcategoria = 11;

                idPartida = _cParametrosContabeis.getValorAsInt("nFornece");

                idcontacontabil = idPartida;

                idcontacontrapartida = _cParametrosContabeis.getValorAsInt("nComPromotor");

                tpconta = 1;

                sobservacao = "REEMBOLSOEMISSIVOPROMOTOR";

                cParam.AllClean();
                cParam.addWhere("nmparametro", "idTpTituloReembolso");
                cParam.CarregarObj();

                if (!cParam.temregistro)
                {
                    throw new Exception("Configure o tipo de titulo para reembolso ");
                }

                idtipotitulo = "9";
            }

            // The conta is written only when GetPagamentoContasReeembolso returns 0 for this sale,
            // edited conta and operation tag. For any other result this block is skipped, yet both
            // ledger lines below are still posted.
            if (contas.GetPagamentoContasReeembolso(idvenda, 0, idContaEditada, sobservacao) == 0)
            {
                contas.AllClean();
                contas.addCampo("idtitulo", idvenda, true);
                contas.addCampo("idvenda", idvenda, true);
                contas.addCampo("dsnfautorizacao", signa, true);
                // dataEmissao must be text Convert.ToDateTime can parse, and it is reformatted as
                // yyyy-MM-dd. The same date fills both issue and due date, so the refund falls due
                // on the day it is issued.
                contas.addCampo("dtemissao", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
                contas.addCampo("dtvencimento", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
                contas.addCampo("idmoeda", 1, true);
                // Only the comma is replaced, so "150,75" is stored as "150.75". The same text
                // fills all four value columns, since the currency is fixed at 1 and no exchange
                // is applied.
                contas.addCampo("vlfaturamo", valorReembolso.Replace(",", "."), true);
                contas.addCampo("vltitulomo", valorReembolso.Replace(",", "."), true);
                contas.addCampo("vlfatura", valorReembolso.Replace(",", "."), true);
                contas.addCampo("vltitulo", valorReembolso.Replace(",", "."), true);
                contas.addCampo("tpconta", tpconta, true);
                // dsobservacao carries the passenger name, while dsoperacao below carries the
                // operation tag that the guard above was queried with.
                contas.addCampo("dsobservacao", "REEMBOLSO-" + nmpax, true);
                contas.addCampo("idbanco", 1, true);
                contas.addCampo("idcreddev", idPessoa, true);
                contas.addCampo("idunidade", idEmpresa, true);
                contas.addCampo("idempresa", idEmpresa, true);
                contas.addCampo("naberfech", 0, true);
                contas.addCampo("idtptitulo", idtipotitulo, true);
                contas.addCampo("idcategoria", idcategoria, true);
                contas.addCampo("dsoperacao", sobservacao, true);
                contas.addCampo("idPartida", idPartida, true);
                contas.addCampo("idparcela", 1, true);
                contas.addCampo("nrparcelas", 1, true);
                // idReembolsoEmissivo links the conta to the refund record, and the ledger lines
                // below store the same id in idreembolsopago.
                contas.addCampo("idReembolsoEmissivo", idReembolsoEmissivo, true);

                // With provisioning on, the conta is flagged as a provision and its counterpart is
                // the repasse commission account, whichever operacao was chosen.
                if (facturarBonus != "0")
                {
                    contas.addCampo("flprovisao", 1, true);
                    contas.addCampo("idcontrapartida", _cParametrosContabeis.getValorAsString("nComRepasse"), true);
                }

                // A positive idContaEditada updates that conta in place; 0 or a negative value
                // inserts a new one.
                if (idContaEditada > 0)
                {
                    contas.addWhere("idconta", idContaEditada);
                    contas.Update(idusuarioSession);
                }
                else
                {
                    contas.Insert(idusuarioSession);
                }

            }

            // Both ledger lines share this complement. For example, sale 345 with person "ABC"
            // gives "VENDA Nº 345 ABC".
            string complemento = "VENDA Nº " + idvenda + " " + nomepessoareembolso;

            string cContaContabil = "";

            // The chart-of-accounts code (dscodcontabil) of the debit account is loaded. This lets
            // the ledger line hold that code in idcontacontabil and the numeric id in idreduzido.
            ccontabil.AllClean();
            ccontabil.addWhere("idcontacontabil", idcontacontabil);
            ccontabil.Carregar();

            cContaContabil = Convert.ToString(ccontabil.getValor("dscodcontabil"));

            if (ccontabil.getValorAsString("flexterno") == "1")
            {
                Convert.ToInt32(idPessoa);
            }

            //Lancamentos
            cLcto.AllClean();

            // The first line is a debit ('D') on idcontacontabil with idcontacontrapartida as
            // counterpart, tagged with the same operation and refund id as the conta.
            cLcto.addCampo("idvenda", idvenda, true);
            cLcto.addCampo("idunidade", idEmpresa, true);
            cLcto.addCampo("idempresa", idEmpresa, true);
            cLcto.addCampo("dtmovimento", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dtCompetencia", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dssistemagerou", 'S', true);
            cLcto.addCampo("dscomplemento", complemento, true);
            cLcto.addCampo("dscomplementoII", nmpax, true);
            cLcto.addCampo("vlvalor", valorReembolso.Replace(",", "."), true);
            cLcto.addCampo("idcontacontabil", cContaContabil, true);
            cLcto.addCampo("idreduzido", idcontacontabil, true);
            cLcto.addCampo("idreduzidocpartida", idcontacontrapartida, true);
            cLcto.addCampo("idexterno", idPessoa, true);
            cLcto.addCampo("vlvalormo", valorReembolso.Replace(",", "."), true);
            cLcto.addCampo("vlcambio", 1, true);
            cLcto.addCampo("dsoperacao", 'D', true);
            cLcto.addCampo("idmoeda", 1, true);
            cLcto.addCampo("dsoperacaocontas", sobservacao, true);
            cLcto.addCampo("idreembolsopago", idReembolsoEmissivo, true);

            cLcto.Insert(idusuarioSession);

            // ccontabil is reused after AllClean to load the counterpart's code, because the
            // credit line is stored under that code.
            ccontabil.AllClean();
            ccontabil.addWhere("idcontacontabil", idcontacontrapartida);
            ccontabil.Carregar();

            cContaContabil = Convert.ToString(ccontabil.getValor("dscodcontabil"));

            if (ccontabil.getValorAsString("flexterno") == "1")
            {
                Convert.ToInt32(idPessoa);
            }

            // AllClean drops every column of the debit line, so the credit line is rebuilt in
            // full.
            cLcto.AllClean();

            cLcto.addCampo("idvenda", idvenda, true);
            cLcto.addCampo("idunidade", idEmpresa, true);
            cLcto.addCampo("idempresa", idEmpresa, true);
            cLcto.addCampo("dtmovimento", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dtCompetencia", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dssistemagerou", 'S', true);
            cLcto.addCampo("dscomplemento", complemento, true);
            cLcto.addCampo("dscomplementoII", nmpax, true);
            cLcto.addCampo("vlvalor", valorReembolso.Replace(",", "."), true);
            // The second line is a credit ('C') with account and counterpart swapped and the same
            // value. For CLIENTE, for example, 150.75 is debited on the client account and
            // credited on the refund account.
            cLcto.addCampo("dsoperacao", 'C', true);
            cLcto.addCampo("idcontacontabil", cContaContabil, true);
            cLcto.addCampo("idreduzidocpartida", idcontacontabil, true);
            cLcto.addCampo("idreduzido", idcontacontrapartida, true);
            cLcto.addCampo("idexterno", idPessoa, true);
            cLcto.addCampo("vlvalormo", valorReembolso.Replace(",", "."), true);
            cLcto.addCampo("vlcambio", 1, true);
            cLcto.addCampo("idmoeda", 1, true);
            cLcto.addCampo("dsoperacaocontas", sobservacao, true);
            cLcto.addCampo("idreembolsopago", idReembolsoEmissivo, true);

            cLcto.Insert(idusuarioSession);

            // An edit returns the id it was given; otherwise the result is contas.chave. When the
            // guard above skipped the write, no Insert ran on this object before chave is read.
            if (idContaEditada > 0)
            {
                return idContaEditada;
            }

            return contas.chave;

        }
        /// <summary>
        /// Posts a credit and a matching debit ledger line for a refund fee, both tagged
        /// CREDITOREEMBOLSOEMISSIVO, without writing any conta. qualtaxa picks the account pair.
        /// "taxacc" credits the card-fee account (nTaxasCC) against the account passed in idPardida
        /// and links the debit to the person being refunded. Any other value uses the
        /// interest-provision pair from the unit's parameters and links no person.
        /// </summary>
        public void gerarReembolsoLanctoTX(cVendaPax _cVendaPax, int idPardida, string idPessoaAPagarReembolso, string idEmpresa, string nmpax, int idvenda,
                                        string valorReembolso, string dataEmissao, string nomepessoareembolso, int idReembolsoEmissivo, string qualtaxa,
                                        int idusuarioSession)
        {

            cTipoCategoria tipoCategoria = new cTipoCategoria(_cVendaPax.trasacao);
            cLancamentos cLcto = new cLancamentos(_cVendaPax.trasacao);

            cContaContabeis ccontabil = new cContaContabeis(_cVendaPax.trasacao);
            cParametrosContabeis _cParametrosContabeis = new cParametrosContabeis(_cVendaPax.trasacao);

            // Parameters are loaded for idEmpresa before the branch, since both account pairs come
            // from this row.
            _cParametrosContabeis.addWhere("idunidade", idEmpresa);
            _cParametrosContabeis.Carregar();

            string complemento = "VENDA Nº " + idvenda + " " + nomepessoareembolso;

            int idcontacontabil = 0;
            int idcontacontrapartida = 0;
            string cContaContabil = "";

            // idPessoat stays "0" unless the card-fee branch sets it, and it is written only on
            // the debit line; the credit line stores "0".
            string idPessoat = "0";

            if (qualtaxa == "taxacc")
            {
                idcontacontrapartida = _cParametrosContabeis.getValorAsInt("nTaxasCC");
                idcontacontabil = idPardida;
                idPessoat = idPessoaAPagarReembolso;
            }
            else
            {
                // Any qualtaxa other than exactly "taxacc" lands here, including null or a
                // different case such as "TAXACC".
                idcontacontrapartida = Convert.ToInt32(_cParametrosContabeis.getValor("nContaJurosProvisao"));
                idcontacontabil = Convert.ToInt32(_cParametrosContabeis.getValor("ncontaJurosProvisaoCredito"));
            }


            // The credit line is built first, under the counterpart's chart code.
            ccontabil.AllClean();
            ccontabil.addWhere("idcontacontabil", idcontacontrapartida);
            ccontabil.Carregar();

            cContaContabil = Convert.ToString(ccontabil.getValor("dscodcontabil"));

            cLcto.addCampo("idvenda", idvenda, true);
            cLcto.addCampo("idunidade", idEmpresa, true);
            cLcto.addCampo("idempresa", idEmpresa, true);
            cLcto.addCampo("dtmovimento", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dtCompetencia", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dssistemagerou", 'S', true);
            cLcto.addCampo("dscomplemento", complemento, true);
            cLcto.addCampo("dscomplementoII", nmpax, true);
            cLcto.addCampo("vlvalor", valorReembolso.Replace(",", "."), true);
            cLcto.addCampo("dsoperacao", 'C', true);
            cLcto.addCampo("idcontacontabil", cContaContabil, true);
            cLcto.addCampo("idreduzido", idcontacontrapartida, true); 
            cLcto.addCampo("idreduzidocpartida", idcontacontabil, true);
            cLcto.addCampo("idexterno", "0", true);
            cLcto.addCampo("vlvalormo", valorReembolso.Replace(",", "."), true);
            cLcto.addCampo("vlcambio", 1, true);
            cLcto.addCampo("idmoeda", 1, true);
            cLcto.addCampo("dsoperacaocontas", "CREDITOREEMBOLSOEMISSIVO", true);
            cLcto.addCampo("idreembolsopago", idReembolsoEmissivo, true);

            cLcto.Insert(idusuarioSession);


            // The debit line then swaps account and counterpart and uses the same value, so the
            // pair balances.
            ccontabil.AllClean();
            ccontabil.addWhere("idcontacontabil", idcontacontabil);
            ccontabil.Carregar();

            cContaContabil = Convert.ToString(ccontabil.getValor("dscodcontabil"));

            cLcto.addCampo("idvenda", idvenda, true);
            cLcto.addCampo("idunidade", idEmpresa, true);
            cLcto.addCampo("idempresa", idEmpresa, true);
            cLcto.addCampo("dtmovimento", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dtCompetencia", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd"), true);
            cLcto.addCampo("dssistemagerou", 'S', true);
            cLcto.addCampo("dscomplemento", complemento, true);
            cLcto.addCampo("dscomplementoII", nmpax, true);
            cLcto.addCampo("vlvalor", valorReembolso.Replace(",", "."), true);
            cLcto.addCampo("dsoperacao", 'D', true);
            cLcto.addCampo("idcontacontabil", cContaContabil, true);
            cLcto.addCampo("idreduzido", idcontacontabil, true)   ;
            cLcto.addCampo("idreduzidocpartida", idcontacontrapartida, true);
            cLcto.addCampo("idexterno", idPessoat, true);
            cLcto.addCampo("vlvalormo", valorReembolso.Replace(",", "."), true);
            cLcto.addCampo("vlcambio", 1, true);
            cLcto.addCampo("idmoeda", 1, true);
            cLcto.addCampo("dsoperacaocontas", "CREDITOREEMBOLSOEMISSIVO", true);
            cLcto.addCampo("idreembolsopago", idReembolsoEmissivo, true);

            cLcto.Insert(idusuarioSession);

        }


        /// <summary>
        /// Gera contas para itens que não tem conta gerada.
        /// </summary> 
        /// <returns>Retorna o ID da conta gerada (int)</returns>
        public int gerarContasFaturamentoMarcarConferidos(string vlSelecionadoAPagar, string vlSelecionadoApagarBRL, string nrFatura, string idfornecedor,
            string idmoeda, DateTime dtEmissao, DateTime dtvencimento, string idcontaSelecionada, int tpconta, SqlTransaction transacao, string idunidade,
            string tipo, int idusuarioSession)
        {
            // Creates, updates or deletes the conta identified by the invoice number nrFatura.
            // Partida, category and title type are copied from the conta in idcontaSelecionada.
            // The sign of the BRL value chooses tpconta, the stored values have the minus removed,
            // and a zero BRL value on an existing invoice deletes it. Returns the new key after an
            // insert, or the idconta found earlier after an update or delete.
            int idtipotitulo = 0;
            int idPartida = 0;
            int idCategoria = 0;
            int idconta = 0;

            cContas cConta = new cContas(transacao);

            cParametrosContabeis _cParametrosContabeis = new cParametrosContabeis(transacao);

            // Parameters are loaded for unit 1. idunidade only appears in the error text, and no
            // value of this row is read afterwards, so it serves as a presence check.
            _cParametrosContabeis.addWhere("idunidade", 1);
            _cParametrosContabeis.Carregar();

            if (!_cParametrosContabeis.temregistro)
            {
                throw new Exception("Não foi possível encontrar os parametros para a unidade " + idunidade);
            }

            cConta.AllClean();
            cConta.addWhere("idconta", idcontaSelecionada);
            cConta.Carregar();



            // A missing selected conta aborts before anything is written.
            if (!cConta.temregistro)
            {
                throw new Exception("Não foi encontrada a conta informada, conta = " + idcontaSelecionada);
            }

            idPartida = cConta.getValorAsInt("idpartida");
            idCategoria = cConta.getValorAsInt("idcategoria");
            idtipotitulo = cConta.getValorAsInt("idtptitulo");

            // An existing conta whose idtitulo equals nrFatura switches the write below from
            // insert to update or delete.
            cConta.AllClean();
            cConta.addWhere("idtitulo", nrFatura);
            cConta.Carregar();
            if (cConta.temregistro)
            {
                idconta = cConta.getValorAsInt("idconta");
            }

            // An empty or "0" currency means currency 1. For currency 1 the BRL value is
            // overwritten with the foreign value so both columns match; for example, idmoeda ""
            // with vlSelecionadoAPagar "-80.00" makes both values "-80.00".
            if (idmoeda == "" || idmoeda == "0")
            {
                idmoeda = "1";
            }

            if (idmoeda == "1")
            {
                vlSelecionadoApagarBRL = vlSelecionadoAPagar;
            }

            cConta.AllClean();
            cConta.addCampo("idtitulo", nrFatura, true);
            cConta.addCampo("idparcela", 1, true);
            cConta.addCampo("nrparcelas", 1, true);
            cConta.addCampo("dtemissao", dtEmissao, true);
            cConta.addCampo("dtvencimento", dtvencimento, true);
            cConta.addCampo("idmoeda", idmoeda, true);
            cConta.addCampo("idbanco", 1, true);
            cConta.addCampo("idcreddev", idfornecedor, true);
            cConta.addCampo("idunidade", 1, true);
            cConta.addCampo("idempresa", 1, true);
            cConta.addCampo("naberfech", 0, true);

            // decimal.Parse throws on text it cannot read. A positive BRL value gives tpconta 1,
            // and zero or negative gives 2; for example, "-80.00" gives 2 and is stored below as
            // "80.00".
            if (decimal.Parse(vlSelecionadoApagarBRL) > 0)
            {
                cConta.addCampo("tpconta", 1, true);
            }
            else
            {
                cConta.addCampo("tpconta", 2, true);
            }

            cConta.addCampo("idtptitulo", idtipotitulo, true);
            // flprovisao 2 is written on every path. dsoperacao is built from tipo in upper case,
            // so tipo "aereo" gives "FATPAGARFATURAAEREOCONF".
            cConta.addCampo("flprovisao", 2, true);
            // Only the minus sign is removed here; dots and commas pass through unchanged, unlike
            // in gerarContasFaturamentoAoGerarFatura.
            cConta.addCampo("vltitulo", vlSelecionadoApagarBRL.ToString().Replace("-", ""), true);
            cConta.addCampo("vltitulomo", vlSelecionadoAPagar.ToString().Replace("-", ""), true);
            cConta.addCampo("vlfatura", vlSelecionadoApagarBRL.ToString().Replace("-", ""), true);
            cConta.addCampo("vlfaturamo", vlSelecionadoAPagar.ToString().Replace("-", ""), true);
            cConta.addCampo("idCategoria", idCategoria, true);
            cConta.addCampo("dsoperacao", "FATPAGARFATURA" + tipo.ToUpper() + "CONF", true);
            cConta.addCampo("idPartida", idPartida, true);

            // With no existing invoice conta, the row is inserted and the new key taken. Otherwise
            // a non-zero BRL value updates the rows filtered by idtitulo, and a zero value deletes
            // them, still returning the id found earlier.
            if (idconta == 0)
            {
                cConta.Insert(idusuarioSession);
                idconta = cConta.chave;
            }
            else if (decimal.Parse(vlSelecionadoApagarBRL) != 0)
            {
                cConta.addWhere("idtitulo", nrFatura);
                cConta.Update(idusuarioSession);

            }

            else if (decimal.Parse(vlSelecionadoApagarBRL) == 0)
            {
                cConta.addWhere("idtitulo", nrFatura);
                cConta.Delete(idusuarioSession);
            }

            return idconta;
        }

        /// <summary>
        /// Gera contas para itens que não tem conta gerada.
        /// </summary> 
        /// <returns>Retorna o ID da conta gerada (int)</returns>
        public int gerarContasFaturamentoAoGerarFatura(string vlSelecionadoAPagar, string vlSelecionadoApagarBRL, string nrFatura, string idfornecedor, string ids_contas,
            string idmoeda, DateTime dtEmissao, DateTime dtvencimento, SqlTransaction transacao, string idunidade, string tipo, int idusuarioSession)
        {
            // Follows the same create, update or delete flow as
            // gerarContasFaturamentoMarcarConferidos, but nothing is copied from a selected conta.
            // The title type is the one named FATURA, partida is the client account (ncliente)
            // from unit 1's parameters, and category is fixed at 1. Values also pass through
            // valorComPontoDecimal before the minus is removed.
            int idtipotitulo = 0;
            int idPartida = 0;
            int idCategoria = 0;
            int idconta = 0;

            cContas cConta = new cContas(transacao);

           

            // A missing FATURA title type aborts before any parameter or conta is read.
            cTipoTitulo _cTipoTitulo = new cTipoTitulo(transacao);
            _cTipoTitulo.addWhere("dstipotitulo", "FATURA");
            _cTipoTitulo.Carregar();

            if (!_cTipoTitulo.temregistro)
            {
                throw new Exception("Não foi possível encontrar o titpo de titulo. ");
            }


            cParametrosContabeis _cParametrosContabeis = new cParametrosContabeis(transacao);

            _cParametrosContabeis.addWhere("idunidade", 1);
            _cParametrosContabeis.Carregar();

            if (!_cParametrosContabeis.temregistro)
            {
                throw new Exception("Não foi possível encontrar os parametros para a unidade " + idunidade);
            }

            // Here the parameter row is read, and ncliente becomes the partida.
            idPartida = _cParametrosContabeis.getValorAsInt("ncliente");
            idCategoria = 1;
            idtipotitulo = _cTipoTitulo.getValorAsInt("idtipotitulo");

            cConta.AllClean();
            cConta.addWhere("idtitulo", nrFatura);
            cConta.Carregar();
            if (cConta.temregistro)
            {
                idconta = cConta.getValorAsInt("idconta");
            }

            if (idmoeda == "" || idmoeda == "0")
            {
                idmoeda = "1";
            }

            // For currency 1 the BRL value copies the foreign one, so the sign test below follows
            // the foreign amount.
            if (idmoeda == "1")
            {
                vlSelecionadoApagarBRL = vlSelecionadoAPagar;
            }

            cConta.AllClean();
            cConta.addCampo("idtitulo", nrFatura, true);
            cConta.addCampo("idparcela", 1, true);
            cConta.addCampo("nrparcelas", 1, true);
            cConta.addCampo("dtemissao", dtEmissao, true);
            cConta.addCampo("dtvencimento", dtvencimento, true);
            cConta.addCampo("idmoeda", idmoeda, true);
            cConta.addCampo("idbanco", 1, true);
            cConta.addCampo("idcreddev", idfornecedor, true);
            cConta.addCampo("idunidade", 1, true);
            cConta.addCampo("idempresa", 1, true);
            cConta.addCampo("naberfech", 0, true);

            // decimal.Parse reads the raw string, before valorComPontoDecimal runs, so this sign
            // test and the zero tests below see the original text.
            if (decimal.Parse(vlSelecionadoApagarBRL) > 0)
            {
                cConta.addCampo("tpconta", 1, true);
            }
            else
            {
                cConta.addCampo("tpconta", 2, true);
            }

            cConta.addCampo("idtptitulo", idtipotitulo, true);
            cConta.addCampo("flprovisao", 2, true);
            // Here, when a comma is present, thousands dots are dropped and the comma turned into a
            // dot before the minus sign is stripped. For example, "-1.234,50" becomes "1234.50".
            cConta.addCampo("vltitulo", valorComPontoDecimal(vlSelecionadoApagarBRL).Replace("-", ""), true);
            cConta.addCampo("vltitulomo", valorComPontoDecimal(vlSelecionadoAPagar).Replace("-", ""), true);
            cConta.addCampo("vlfatura", valorComPontoDecimal(vlSelecionadoApagarBRL).Replace("-", ""), true);
            cConta.addCampo("vlfaturamo", valorComPontoDecimal(vlSelecionadoAPagar).Replace("-", ""), true);
            cConta.addCampo("idCategoria", idCategoria, true);
            cConta.addCampo("dsoperacao", "FATPAGARFATURA" + tipo.ToUpper() + "CONF", true);
            cConta.addCampo("idPartida", idPartida, true);

            // A new conta takes its key from chave. An existing invoice is updated when the BRL
            // value is non-zero and deleted when it is zero.
            if (idconta == 0)
            {
                cConta.Insert(idusuarioSession);
                idconta = cConta.chave;
            }
            else if (decimal.Parse(vlSelecionadoApagarBRL) != 0)
            {
                cConta.addWhere("idtitulo", nrFatura);
                cConta.Update(idusuarioSession);

            }
            else if (decimal.Parse(vlSelecionadoApagarBRL) == 0)
            {
                cConta.addWhere("idtitulo", nrFatura);
                cConta.Delete(idusuarioSession);
            }

            return idconta;
        }

        /// <summary>
        /// Lists the idconta of every conta whose sale has the given temporary invoice and client
        /// in VendaMes. Both values are embedded as quoted text after escaparTexto doubles their
        /// single quotes, so "A'B" becomes 'A''B'.
        /// </summary>
        public DataTable getContasPorVendaFaturaTemporaria(string faturaTemporaria, string idcliente)
        {

            string sql = @"select idconta 
                                        from contas c 
                                        where c.idvenda in (
			                                        select idvenda 
			                                        from VendaMes 
			                                        where faturaTemporaria = '" + escaparTexto(faturaTemporaria) + @"'
                                                    and idcliente = '" + escaparTexto(idcliente) + @"') ";

            return executaQuerySql(sql, false);
        }


        /// <summary>
        /// Returns open titles due between periodoInicial and periodoFinal inclusive, with their
        /// paid amount and balance, as one dictionary per row. The query has three layers: the
        /// innermost picks the titles and joins descriptive names, the middle one sums payments per
        /// conta, and the outer one derives vlsaldo.
        /// </summary>
        public List<Dictionary<string, string>> listaAbertosGridFluxoDeCaixa(string periodoInicial,
                                                                                 string periodoFinal,
                                                                                 string qualPeriodo,
                                                                                 string tpTitulo,
                                                                                 string idUnidade,
                                                                                 string flSituacao)
        {
            // Titles qualify when naberfech is 0 and c.nsituacaovenda is 0 or NULL, or 3 with a
            // sale cancellation date. The sale's nsituacao must also not be 3 unless the sale has
            // a cancellation date; a conta with no sale passes the vm tests through their IS NULL
            // branches. tpTitulo and idUnidade keep only digits, commas and spaces inside IN
            // lists. The sale situation maps 0 to PRO, 1 to RAS, 2 to AA and anything else, NULL
            // included, to MAN.
            string sql = @"

                    SELECT 
                        seltitulopg.*,
                        (seltitulopg.vltitulomo - vlpagomo) AS vlsaldo
                    FROM (
                        SELECT 
                            seltitulo.*, 
                            SUM(CASE 
                                WHEN seltitulo.idmoeda = 1 THEN ISNULL(pg.nvalor, 0) 
                                ELSE ISNULL(pg.nvalormo, 0) 
                            END) AS vlpagomo
                        FROM (
                            SELECT 
                                c.idconta, 
			                    p.dsRazao Cliente,
			                    c.idcreddev, 
			                    case c.tpconta when 1 then					'R'		
                                ELSE					'P'				end as TC,
			                    c.idtptitulo,
			                    case vm.nsituacao when 0 then				'PRO'			

                                when 1 then				'RAS' when 2 then			'AA' else		

                                'MAN' end as nSituacao,
			                    t.dstipotitulo TipoTitulo,
			                    u.nmunidade Filial,
			                    m.dsSimbolo Moeda,
			                    c.nrparcelas,
			                    c.idsequenciaparcela, 
                                c.dtemissao, 
			                    c.dtvencimento, 
			                    c.idmoeda, 
			                    c.vltitulo,
			                    c.vltitulomo, 
			                    c.idcartoesdavenda
                            FROM contas c
                            LEFT OUTER JOIN vendames vm ON vm.idvenda = c.idvenda
		                    LEFT OUTER JOIN tipotitulo t on idtipotitulo = c.idtptitulo
		                    LEFT OUTER JOIN unidades u on u.idunidade = c.idunidade
		                    LEFT OUTER JOIN Moedas m on m.idmoeda = c.idmoeda
		                    LEFT OUTER JOIN Pessoas p on p.IdPessoa = c.idcreddev  
                            WHERE 
                                0 = 0
                                AND c.naberfech = 0
                                AND (
                                    c.nsituacaovenda = 0 OR c.nsituacaovenda IS NULL
                                    OR (c.nsituacaovenda = 3 AND vm.dDataCancelamento IS NOT NULL)
                                )
                                AND (
                                    vm.nsituacao <> 3 OR vm.nsituacao IS NULL 
                                    OR vm.dDataCancelamento IS NOT NULL
                                )
                                AND (c.dtvencimento >= '" + escaparTexto(periodoInicial) + @"' AND c.dtvencimento <= '" + escaparTexto(periodoFinal) + @"')	
                                AND (c.idtptitulo IN (" + somenteListaNumerica(tpTitulo) + @"))
								and (c.idunidade IN (" + somenteListaNumerica(idUnidade) + @"))
                        ) AS seltitulo
                        LEFT OUTER JOIN pagamentos pg ON pg.idconta = seltitulo.idconta
                        GROUP BY 
                            seltitulo.idconta, seltitulo.Cliente, seltitulo.idcreddev, seltitulo.TC, 
		                    seltitulo.idtptitulo, seltitulo.TipoTitulo, seltitulo.nSituacao, seltitulo.Filial,seltitulo.Moeda,
                            seltitulo.nrparcelas, seltitulo.idsequenciaparcela, seltitulo.dtemissao, 
                            seltitulo.dtvencimento, seltitulo.idmoeda, seltitulo.vltitulo, 
                            seltitulo.vltitulomo, seltitulo.idcartoesdavenda
                    ) AS seltitulopg;";

            // Payments are summed per conta from nvalor in currency 1 and from nvalormo otherwise,
            // and ISNULL makes a conta without payments count as 0. For example, vltitulomo 1000
            // with payments 300 and 200 gives vlpagomo 500 and vlsaldo 500.
            return executaQuerySqlList(sql, true);


        }

        /// <summary>
        /// Removes the contas and ledger lines of one cancelled sale item and puts the sale back to
        /// draft (RASCUNHO). It refuses when the item already has payments.
        /// </summary>
        public void RemoveContasItemCancelado(SqlTransaction trasacao, int idVenda, int idSeqItens, int idUsuario, int idPromotor, string tipoVenda, int iditem)
        {

            cVendaItensEmissivo cVendaItensEmissivo = new cVendaItensEmissivo(trasacao);
            cVendasEmissivo _cVendasEmissivo = new cVendasEmissivo(trasacao);

            cLancamentos _cLancamentos = new cLancamentos(trasacao);

            // The sale is loaded first because its idEmpresa feeds the payment check.
            _cVendasEmissivo.addWhere("idVenda", idVenda);
            _cVendasEmissivo.CarregarObj();

            cContas cContas = new cContas(cVendaItensEmissivo.trasacao);

            // The check runs before any delete, so a refusal leaves contas, ledger lines and the
            // sale untouched.
            if (cContas.verificaPagamentosItem(idVenda, idSeqItens, _cVendasEmissivo.idEmpresa, idUsuario, idPromotor, tipoVenda).temAlgumPagamento())
            {
                throw new Exception("Existem pagamentos vinculados ao item.");
            }

            // Contas are deleted by sale and item sequence, while ledger lines are deleted by
            // iditem. These keys come from separate parameters, so the caller must pass ones that
            // belong to the same item.
            cContas.addWhere("idvenda", idVenda);
            cContas.addWhere("idSeqItens", idSeqItens);
            cContas.Delete(idUsuario);

            _cLancamentos.addWhere("idItem", iditem);
            _cLancamentos.Delete(idUsuario);

            // The sale returns to RASCUNHO with the acting user and the current local time,
            // formatted with five fractional-second digits.
            _cVendasEmissivo.addCampo("nsituacao", cVendasEmissivo.RASCUNHO, true);
            _cVendasEmissivo.addWhere("idvenda", idVenda);
            _cVendasEmissivo.addCampo("idUsuario", idUsuario, true);
            _cVendasEmissivo.addCampo("dtHora", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"), true);
            _cVendasEmissivo.Update(idUsuario);

        }


        /// <summary>
        /// Lists unreconciled supplier item contas (dsoperacao FATPAGARITEM, naberfech 0) with sale
        /// item data for conciliation, sorted by idconta. vlDiferenca is 0 when the file value is
        /// missing or 0, and otherwise vlliquidoArq minus vltitulo; for example, 980 against 1000
        /// gives -20.
        /// </summary>
        public DataTable carregarContasFornecedorConciliacao(string layoutEmpresa, int idOperadora, string nrFatura, string textopesquisar)
        {
            string sql = @" select 
                                                    contas.idconta,
                                                     dtemissao, 
                                                     RTrim(dsnfautorizacao) dsnfautorizacao ,
                                                     vltitulo, 
                                                        vi.NTOTALNET vlBruto,
                                                     contas.idsequenciaparcela,
                                                     contas.dtvencimento,
                                                     contas.idparcela,
                                                    case when contas.vlliquidoArq is null then 0
                                                    when contas.vlliquidoArq = 0 then 0
                                                    else
                                                     contas.vlliquidoArq - contas.vltitulo
                                                    end as vlDiferenca,
                                                    contas.idVenda,
                                                    contas.vlLiquidoArq,
                                                    contas.idvenda,
                                                    contas.idcreddev as idOperadora,
                                                    p.dsRazao as dsNomeOperadora,
                                                    contas.nrFatura, 
                                                    vi.dsreserva Localizador
                                             FROM            contas 
                                             INNER JOIN Pessoas p on p.idpessoa = contas.idcreddev
                                             INNER JOIN VendaItens vi on vi.idvenda = contas.idvenda and vi.idseqitens = contas.idseqitens 
                                             INNER JOIN VendaMes vm on vm.idvenda = contas.idvenda    ";

            // The base text ends with an INNER JOIN and has no WHERE, so this clause and every one
            // appended below extend the ON condition of the VendaMes join. For an inner join, that
            // filters rows just as a WHERE would. An operator id above 0 keeps that operator's
            // contas and those with idcreddev 0.
            if (idOperadora > 0)
            {
                sql = sql + string.Format("  and (idcreddev = 0 or idcreddev = {0}) ", idOperadora);
            }
            // This applies the same situation filter as the cash-flow listing. Contas must be in
            // situation 0 or NULL, or 3 with a sale cancellation date, on sales not in situation 3
            // unless they have a cancellation date.
            sql = sql + " and contas.naberfech = 0 and (contas.dsoperacao = 'FATPAGARITEM')   and ((contas.nsituacaovenda = 0 or contas.nsituacaovenda is null or (contas.nsituacaovenda = 3 \r\n" +
                "and vm.dDataCancelamento is not null))) and  ((vm.nsituacao <> 3 or vm.nsituacao is null or vm.dDataCancelamento is not null )) ";

            // An empty nrFatura restricts the list to contas not yet on any invoice. Otherwise
            // only the digits, commas and spaces of nrFatura are kept and compared with nrfatura.
            if (nrFatura != "")
            {
                sql = sql + " and contas.nrfatura = " + somenteListaNumerica(nrFatura) + " ";
            }
            else
            {
                sql = sql + " and contas.nrfatura is null  ";
            }

            // The free text searches the reservation locator with LIKE after single quotes are
            // doubled, and % or _ in the text still act as wildcards.
            if (textopesquisar != "")
            {
                sql = sql + " and (vi.DSRESERVA like '%" + escaparTexto(textopesquisar) + "%') ";
            }

            sql = sql + " ORDER BY  idconta ";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Doubles every single quote so the text stays inside one SQL string literal, and turns
        /// null into an empty string; for example, "it's" becomes "it''s".
        /// </summary>
        private static string escaparTexto(string valor)
        {
            return (valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// When the value has a decimal comma, drops thousands dots and turns the comma into a dot.
        /// Otherwise the value is returned as it is.
        /// </summary>
        private static string valorComPontoDecimal(string valor)
        {
            // Contains is called directly, so a null value throws here, unlike in the other two
            // helpers. For example, "2.500,00" gives "2500.00", while "2500.00" passes through
            // unchanged.
            return valor.Contains(",") ? valor.Replace(".", "").Replace(",", ".") : valor;
        }

        private static string somenteListaNumerica(string valor)
        {
            // Keeps only digits, commas and spaces and turns null into an empty string, so the
            // result can be placed unquoted in SQL; for example, "1, 4, x7" gives "1, 4, 7".
            return new string((valor ?? "").Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == ' ').ToArray());
        }

        /// <summary>
        /// Holds payment flags and amounts per category for one sale item, read through
        /// temAlgumPagamento in RemoveContasItemCancelado.
        /// </summary>
        public class PagamentoItem
        {
            public bool pagamentoCliente { get; set; }
            public bool pagamentoFornecedor { get; set; }
            public bool pagamentoImposto { get; set; }
            public bool pagamentoPromotor { get; set; }
            public bool pagamentoPrePagamento { get; set; }
            public bool geraContaDinheiro { get; set; }
            public bool fornecedorConferido { get; set; }
            public bool pagamentoRepasse { get; set; }
            public bool pagamentoVendedor { get; set; }
            public bool pagamentoComissaoEmissor { get; set; }
            public decimal vlPagamentoCliente { get; set; }
            public decimal vlPagamentoFornecedor { get; set; }
            public decimal vlPagamentoImposto { get; set; }
            public decimal vlPagamentoPromotor { get; set; }
            public decimal vlPagamentoPrePagamento { get; set; }
            public decimal vlPagamentoRepasse { get; set; }
            public decimal vlPagamentoVendedor { get; set; }
            public decimal vlPagamentoComissaoEmissor { get; set; }
            public bool pagamentoClienteGeral { get; set; }
            public bool pagamentoIOF { get; set; }
            public decimal vlPagamentoIOF { get; set; }
            public decimal vlPagamentoReembolso { get; set; }
            public bool pagamentoReembolso { get; set; }
            internal bool temAlgumPagamento()
            {
                // Only these seven flags count, so an item whose sole payments are repasse,
                // seller, issuer commission, refund or general client payments reports none. The
                // amount properties play no part.
                return pagamentoCliente || pagamentoFornecedor || pagamentoImposto || pagamentoPromotor || pagamentoPrePagamento || pagamentoIOF || fornecedorConferido;
            }
        }

        /// <summary>
        /// Holds two integer keys and two decimal totals as public fields, with no behaviour.
        /// </summary>
        public class cTotalizaRateiosDistribuidos
        {
            public int idchaverateio;
            public int idchaveoutrosrateios;
            public decimal valordistribuidosrateios;
            public decimal valoroutrosdistribuidosrateios;
        }
    }
}
