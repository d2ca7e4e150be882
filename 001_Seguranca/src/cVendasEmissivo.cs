using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Seguranca;
using System.Data.SqlClient;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {

        #region "Atributos"

/// <summary>
/// codVenda is the key the SQL generator is given; the queries below select a sale by idVenda, not
/// by codVenda.
/// </summary>
[Atributo(IsPk = true)]public int codVenda { get; set; }
public int idVenda { get; set; }
[Atributo(IsFk = true)]public int idAgente { get; set; }
[Atributo(IsFk = true)]public int idbanco { get; set; }
[Atributo(IsFk = true)]public int idCartaoTerceiro { get; set; }
[Atributo(IsFk = true)]public int idCentroCusto { get; set; }
[Atributo(IsFk = true)]public int idchegadaitem { get; set; }
[Atributo(IsFk = true)]public int idCliente { get; set; }
[Atributo(IsFk = true)]public int idComercial { get; set; }
[Atributo(IsFk = true)]public int idEmissor { get; set; }
[Atributo(IsFk = true)]public int idEmpresa { get; set; }
[Atributo(IsFk = true)]public int idfinanceira { get; set; }
[Atributo(IsFk = true)]public int idHotel { get; set; }
[Atributo(IsFk = true)]public int idIdioma { get; set; }
[Atributo(IsFk = true)]public int idLancamentoItem { get; set; }
[Atributo(IsFk = true)]public int idLocalChegada { get; set; }
[Atributo(IsFk = true)]public int idLocalSaida { get; set; }
[Atributo(IsFk = true)]public int idMoeda { get; set; }
[Atributo(IsFk = true)]public int IdPacote { get; set; }
[Atributo(IsFk = true)]public int idPromotor { get; set; }
[Atributo(IsFk = true)]public int idsaidaitem { get; set; }
[Atributo(IsFk = true)]public int idTipoQuarto { get; set; }
[Atributo(IsFk = true)]public int idTipoReserva { get; set; }
[Atributo(IsFk = true)]public int idTipoTurismo { get; set; }
[Atributo(IsFk = true)]public int idTransporteChegada { get; set; }
[Atributo(IsFk = true)]public int idTransporteSaida { get; set; }
public string aeroportoChegadaVenda { get; set; }
public string aeroportoSaidaVenda { get; set; }
public DateTime? dDataChegada { get; set; }
public DateTime? dDataConferenciaFP { get; set; }
public DateTime? dPrimeiroProcessamento { get; set; }
public DateTime? dDataContabil { get; set; }
public DateTime dDataEmissao { get; set; }
public DateTime? dDataPagamentoEmissor { get; set; }
public DateTime? dDataSaida { get; set; }
public string dsAlterou { get; set; }
public string dsAutorizouPrejuizo { get; set; }
public string dsCobrarTaxaCliente { get; set; }
public string dsGerouRecibo { get; set; }
public string dsHoraChegada { get; set; }
public string dsHoraSaida { get; set; }
public string dsIncluiu { get; set; }
public string dsliberadaalteracao { get; set; }
public string dsLiberouCredito { get; set; }
public string dsNomePax { get; set; }
public string dsObsCredito { get; set; }
public string dsObservacoes1 { get; set; }
public string dsObservacoes2 { get; set; }
public string dsObservacoes3 { get; set; }
public string dsSolicitante { get; set; }
public string dsEmailSolicitante { get; set; }
public string dsTransporteChegada { get; set; }
public string dsTransporteSaida { get; set; }
public string dsUsuarioConferioFP { get; set; }
public DateTime dVencimentoRepasse { get; set; }
public DateTime dVencimentoUnico { get; set; }
public int flImportado { get; set; }
public int nAdt { get; set; }
public decimal nCambio { get; set; }
public decimal nCambioCartao { get; set; }
public decimal nCambioDinheiro { get; set; }
public int nChd { get; set; }
public int nColo { get; set; }
public int RED { get; set; }
public int nContaRecDinheiro { get; set; }
public decimal nCreditoAutorizado { get; set; }
public decimal nDescontoAutorizado { get; set; }
public string nFileCliente { get; set; }
public int NIMPORTADORVENDA { get; set; }
public int nMidade { get; set; }
public int nNotaFiscal { get; set; }
public int nNumeroNF { get; set; }
public decimal nPagoCartaoCccf { get; set; }
public decimal nPagoCartaoLoja { get; set; }
public decimal nPagoCartaoLojaMo { get; set; }
public decimal nPagoChequesPre { get; set; }
public decimal nPagoCreditoLoja { get; set; }
public decimal nPagoDinheiro { get; set; }
public decimal nPagoDinheiroMoeda { get; set; }
public decimal nPagoFinanceira { get; set; }
public int nParcelasCartaoTerceiro { get; set; }
public int nparcelasCredLoja { get; set; }
public decimal nPerAntecVenda { get; set; }
public int nProcessaPrejuizo { get; set; }
public int nrfatura { get; set; }
public int nrfaturabonus { get; set; }
public int nSistema { get; set; }
public int nsituaca_bkp { get; set; }
public int nSituacao { get; set; }
public int? nSituacaoProcessada { get; set; }
public decimal nTotalAntecCCEmpresa { get; set; }
public decimal nTotaldaVenda { get; set; }
public decimal nTotalTaxasCCEmpresa { get; set; }
public decimal nValorImposto { get; set; }
public decimal nValorIRRF { get; set; }
public decimal nValorNetQuarto { get; set; }
public decimal nValorQuarto { get; set; }
public int nQtdeQuartos { get; set; }

public string vPortalImportador { get; set; }
public decimal TOTALEXTRA { get; set; }
public int nDiaVencimento { get; set; }
public int idUsuario { get; set; }
public DateTime dtHora { get; set; }
public int FREE { get; set; }
public decimal nPerImposto { get; set; }
public decimal nPerDesconto { get; set; }
public decimal nPerMarkup { get; set; }
public decimal nPerRepasse { get; set; }

//Pacote - Venda
public decimal vlValorPacote { get; set; }
public int idOcupacaoPacote { get; set; }
public int idOcupacaoQuartos { get; set; }
public int idTipoQuartoPacote { get; set; }
public int idMoedaPacote { get; set; }
public string dsOpcaoPacote { get; set; }

public int flprospectar { get; set; }
public int idLeadsPdvGeral { get; set; }
public string dsemail { get; set; }
public int contrato { get; set; }
public int pagamentoId { get; set; }
public string statusContrato { get; set; }
public decimal nValorRepasse { get; set; }
public int FLRECEPTIVO { get; set; }
public int flLiberarComissao { get; set; }
public string referenciaContato { get; set; }



public string DDI { get; set; }
public int FLREPASSERETICO { get; set; }

public int idDealBitrix { get; set; }
public int idContatoBitrix { get; set; }

public decimal TotalPortal { get; set; }

public decimal DiferencaVenda { get; set; }

public decimal DifFaturamento { get; set; }
public int flTipoVendaPacote { get; set; }


        #endregion

        #region "Métodos"

        /// <summary>
        /// All three constructors bind this object to the "vendames" table.
        /// </summary>
        public cVendasEmissivo()
            : base(@"vendames", null, "")
        {
        }

        public cVendasEmissivo(string conexaoBancodedados)
            : base(@"vendames", null, conexaoBancodedados)
        {
        }

        /// <summary>
        /// With a transaction, reads and writes join its connection and transaction; a null
        /// transaction leaves the base defaults in place.
        /// </summary>
        public cVendasEmissivo(SqlTransaction ttransacao)
            : base(@"vendames")
        {
            // This check is what lets callers pass null here without getting an exception.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable executaProcedure0()
        {
            string str = @"vendas_nao_contabilizadas";
            return executaQuerySql(str, true);
        }

        public DataTable vendas_entradas_naobaixadas()
        {
            string str = @"vendas_entradas_naobaixadas";
            return executaQuerySql(str, true);
        }

        public DataTable executaProcedure1()
        {
            string str = @"vendas_FormaPagto_NaoConferido";
            return executaQuerySql(str, true);
        }

        /// <summary>
        /// Only the date part of each bound is sent as yyyy-MM-dd, so rows from any time on dtFim
        /// fall inside the range.
        /// </summary>
        public DataTable executaProcedure2(object filtro, DateTime dtInicio, DateTime dtFim, object filial)
        {
            // A null filtro becomes 0 before formatting; filial gets no such default and is passed
            // through valorNumericoSql as given.
            if (filtro == null)
            {
                filtro = 0;
            }

            string str = @"vendas_cartoes_naoconferidos {0}, '{1}', '{2}', {3}";
            str = String.Format(str, valorNumericoSql(filtro), dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"), valorNumericoSql(filial));
            return executaQuerySql(str, true);
        }

        /// <summary>
        /// Renders a value as a decimal with the invariant culture, so the SQL always gets "." as
        /// the separator whatever the thread culture. Anything that cannot be converted to decimal
        /// throws before any SQL is built. null and DBNull come back unchanged.
        /// </summary>
        private static object valorNumericoSql(object valor)
        {
            if (valor == null || valor is DBNull)
            {
                return valor;
            }
            return Convert.ToDecimal(valor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Works out a due date from the issue date. With idCliente or idFornecedor set, the
        /// person's own terms and the unit's calendar replace the matching parameters.
        /// diaVencimento picks the rule: 0–6 is a weekday, 8 is the monthly or weekly calendar, and
        /// 9–14 are fixed rules.
        /// </summary>
        public static DateTime calculaDataVencimento(SqlTransaction transacao, int? idUnidade, DateTime dtEmissaoItem,
                                                     int idFornecedor, int idCliente, string datainItem = "",
                                                     string dataoutItem = "",
                                                     int diasPrazo = 0, int diaVencimento = 0, int vct1 = 0, int vct2 = 0,
                                                     int vct3 = 0, int VectoSemana1 = 0, int VectoSemana2 = 0, int VectoSemana3 = 0, int VectoSemana4 = 0,
                                                     string dataApresentacao = "")
        {
            // Every rule starts from the issue date. Arrival and departure start as the issue date
            // too and are replaced only by non-empty strings.
            DateTime dtvencimento = dtEmissaoItem.AddDays(0);
            DateTime dtchegada = dtvencimento;
            DateTime dtsaida = dtvencimento;
            if (datainItem != "")
            {
                // Parsed with the current thread culture, so the string must match it.
                dtchegada = Convert.ToDateTime(datainItem);
            }
            if (dataoutItem != "")
            {
                dtsaida = Convert.ToDateTime(dataoutItem);
            }
            // If only one of arrival or departure is given, the other takes the same date, so
            // rules 12 and 13 always have a date.
            if (dataoutItem == "" && datainItem != "")
            {
                dtsaida = Convert.ToDateTime(datainItem);
            }
            if (datainItem == "" && dataoutItem != "")
            {
                dtchegada = Convert.ToDateTime(dataoutItem);
            }

            cVencimentosIatas vencIatas = new cVencimentosIatas();

            cParametrosContabeis param = new cParametrosContabeis();
            // idUnidade must have a value here; .Value throws InvalidOperationException when it is
            // null.
            param.carregarParametros(idUnidade.Value);

            // If both ids are nonzero, the supplier block below runs last and its terms win. If
            // both are zero, the parameters passed in are used as they are.
            if (!idCliente.Equals(0))
            {
                // The customer is read inside the caller's transaction; the supplier lookup below
                // uses a plain cPessoas and does not.
                cPessoas pes = new cPessoas(transacao);
                pes.addWhere("idpessoa", idCliente);
                pes.Carregar();
                diasPrazo = pes.getValorAsInt("ndiasPrazo");
                // A blank nDiaVencimento defaults to 8, the calendar rule.
                diaVencimento = pes.getValorAsString("nDiaVencimento") != "" ? pes.getValorAsInt("nDiaVencimento") : 8;
                vct1 = param.nVcto1Cliente;
                vct2 = param.nVcto2Cliente;
                vct3 = param.nVcto3Cliente;

                // First looks for the unit's calendar for the issue year and month. If that is
                // missing, it looks for a year-wide row stored under unit 0 and month 0. If
                // neither exists, the VectoSemana values passed in stay.
                vencIatas.AllClean();
                vencIatas.addWhere("idunidade", idUnidade);
                vencIatas.addWhere("Ano", dtvencimento.Year);
                vencIatas.addWhere("Mes", dtvencimento.Month);
                vencIatas.Carregar();

                if (!vencIatas.temregistro)
                {
                    vencIatas.AllClean();
                    vencIatas.addWhere("idunidade", 0);
                    vencIatas.addWhere("Ano", dtvencimento.Year);
                    vencIatas.addWhere("Mes", 0);
                    vencIatas.Carregar();
                }

                if (vencIatas.temregistro)
                {
                    VectoSemana1 = vencIatas.getValorAsInt("VectoSemana1");
                    VectoSemana2 = vencIatas.getValorAsInt("VectoSemana2");
                    VectoSemana3 = vencIatas.getValorAsInt("VectoSemana3");
                    VectoSemana4 = vencIatas.getValorAsInt("VectoSemana4");
                }
            }

            if (idFornecedor != 0)
            {
                cPessoas pes = new cPessoas();
                pes.addWhere("idpessoa", idFornecedor);
                pes.Carregar();
                diasPrazo = pes.getValorAsInt("ndiasPrazo");
                diaVencimento = pes.getValorAsString("nDiaVencimento") != "" ? pes.getValorAsInt("nDiaVencimento") : 8;
                vct1 = param.nVcto1Fornec;
                vct2 = param.nVcto2Fornec;
                vct3 = param.nVcto3Fornec;

                vencIatas.AllClean();
                vencIatas.addWhere("idunidade", idUnidade);
                vencIatas.addWhere("Ano", dtvencimento.Year);
                vencIatas.addWhere("Mes", dtvencimento.Month);
                vencIatas.Carregar();

                if (!vencIatas.temregistro)
                {
                    vencIatas.AllClean();
                    vencIatas.addWhere("idunidade", 0);
                    vencIatas.addWhere("Ano", dtvencimento.Year);
                    vencIatas.addWhere("Mes", 0);
                    vencIatas.Carregar();
                }

                if (vencIatas.temregistro)
                {
                    VectoSemana1 = vencIatas.getValorAsInt("VectoSemana1");
                    VectoSemana2 = vencIatas.getValorAsInt("VectoSemana2");
                    VectoSemana3 = vencIatas.getValorAsInt("VectoSemana3");
                    VectoSemana4 = vencIatas.getValorAsInt("VectoSemana4");
                }
            }

            // This is the calendar rule with no weekly dates. vct1–vct3 are day numbers: issue on
            // day 1–10 gives vct1 of the same month, and a later issue gives vct2 or vct3 of the
            // next month. Example: issued 15 March with vct2 = 10 gives 10 April.
            if (diaVencimento == 8 && VectoSemana1 == 0)
            {
                if (dtvencimento.Day <= 10)
                {
                    // AddDays(vct - Day) moves to that day number. A vct of 0, or one past the
                    // month's length, rolls into the next or previous month.
                    dtvencimento = dtvencimento.AddDays(vct1 - dtvencimento.Day);
                }
                else
                {
                    // AddMonths keeps the day unless the month is shorter. 31 January becomes 28
                    // or 29 February, which then counts as 21 or later and picks vct3.
                    dtvencimento = dtvencimento.AddMonths(1);
                    if (dtvencimento.Day < 21)
                    {
                        dtvencimento = dtvencimento.AddDays(vct2 - dtvencimento.Day);
                    }
                    else
                    {
                        dtvencimento = dtvencimento.AddDays(vct3 - dtvencimento.Day);
                    }
                }
                return dtvencimento;
            }

            // The weekly calendar splits the month into days 1–8, 9–15, 16–23 and 24 onward, each
            // with its own due day.
            if (diaVencimento == 8)
            {
                int diavcto = 0;
                if (dtvencimento.Day <= 8)
                {
                    diavcto = VectoSemana1;
                }
                else if (dtvencimento.Day >= 9 && dtvencimento.Day <= 15)
                {
                    diavcto = VectoSemana2;
                }
                else if (dtvencimento.Day >= 16 && dtvencimento.Day <= 23)
                {
                    diavcto = VectoSemana3;
                }
                else if (dtvencimento.Day >= 24)
                {
                    diavcto = VectoSemana4;
                }
                // A due day smaller than the first week's day is taken to fall in the next month.
                // Example: issued 26 May, VectoSemana1 = 10 and VectoSemana4 = 5 gives 5 June.
                // Issued 3 May gives 10 May.
                if (diavcto < VectoSemana1)
                {
                    dtvencimento = dtvencimento.AddDays(diavcto - dtvencimento.Day);
                    dtvencimento = dtvencimento.AddMonths(1);
                }
                else
                {
                    dtvencimento = dtvencimento.AddDays(diavcto - dtvencimento.Day);
                }
                return dtvencimento;
            }

            // Rule 9: an issue by the 15th counts from the 15th. A later issue counts from the 1st
            // of the next month, with diasPrazo - 1 so a term of 10 lands on the 10th. Example:
            // issued 20 April with diasPrazo 10 gives 10 May.
            if (diaVencimento == 9)
            {
                if (dtvencimento.Day <= 15)
                {
                    dtvencimento = dtvencimento.AddDays(15 - dtvencimento.Day);
                    return dtvencimento.AddDays(diasPrazo);
                }
                else
                {
                    dtvencimento = dtvencimento.AddDays(1 - dtvencimento.Day);
                    return dtvencimento.AddMonths(1).AddDays(diasPrazo - 1);
                }
            }

            // Rule 10 always counts from the 1st of the next month. The same minus one means
            // diasPrazo names the day of that month.
            if (diaVencimento == 10)
            {
                dtvencimento = dtvencimento.AddDays(1 - dtvencimento.Day);
                return dtvencimento.AddMonths(1).AddDays(diasPrazo - 1);
            }

            if (diaVencimento == 11)
            {
                return dtvencimento.AddDays(diasPrazo);
            }

            // Rule 12 counts from arrival and rule 13 from departure, each falling back as set
            // above.
            if (diaVencimento == 12)
            {
                return dtchegada.AddDays(diasPrazo);
            }

            if (diaVencimento == 13)
            {
                return dtsaida.AddDays(diasPrazo);
            }

            // Rule 14 needs dataApresentacao to hold a date that parses in the current culture, or
            // Convert.ToDateTime throws.
            if (diaVencimento == 14)
            {
                dtvencimento = Convert.ToDateTime(dataApresentacao);
                return dtvencimento.AddDays(diasPrazo);
            }

            // For values 0–6, read as System.DayOfWeek with 0 as Sunday, the first loop skips the
            // issue date when it already is that weekday. The due date is therefore always 1 to 7
            // days after issue, plus diasPrazo. Example: a Wednesday issue with 3 goes to the next
            // Wednesday.
            while (dtvencimento.DayOfWeek == (DayOfWeek)diaVencimento)
            {
                dtvencimento = dtvencimento.AddDays(1);
            }
            while (dtvencimento.DayOfWeek != (DayOfWeek)diaVencimento)
            {
                dtvencimento = dtvencimento.AddDays(1);
            }
            return dtvencimento.AddDays(diasPrazo);
        }

        /// <summary>
        /// Returns the latest conference date among the sale's card rows. It is null or DBNull when
        /// there are none, and any exception also yields null.
        /// </summary>
        internal object BuscadDataConferenciaGravada()
        {
            object _ret = null;
            try
            {
                string _sql = " select  max(ddataconferencia) from CartoesDaVenda where idvenda = " + this.idVenda.ToString();
                _ret = executaEscalar(_sql, false);
                return _ret;
            }
            catch (Exception)
            {

                return _ret;
            }
        }

/// <summary>
/// Profit for one sale in local currency, ignoring REEMBOLSO and PRODUTO_COMPRA items. Example:
/// sale 1000, repasse 100, supplier 600, paid direct 0, expenses 50 and issuer 50 give resultado
/// 250, resultadoliquido 200 and perrentabilidade 20. The inner query is grouped by TotalPortal, so
/// a sale with no counted items returns no row at all.
/// </summary>
public System.Data.DataTable calcularRentabilidadeVenda(object IDVENDA, bool fechatransacao = true)
        {
            // In totaldespesa, IRRF, bonus, gifts, extra expense and provision are summed once per
            // item, while card fees, advance fees, promoter commission and credit fees are
            // multiplied by quantity. TemVendaManual counts items with no nimportadorvenda and is
            // 0 when there are none. totalpagodiretoloja counts only payment forms flagged
            // flpgtofornecedor = 1, and diretoFornecedor is the rest of the paid-direct total.
            string sql = @"SELECT
                        (totalvenda-TotalPortal) as DiferencaVenda,
                        TotalPortal, 
						TemVendaManual,
                        itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,               
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(15,4))
                        END AS perrentabilidade
                    FROM
                        (SELECT 
                            isnull(vm.TotalPortal,0) TotalPortal, 
						    isnull((select count(iditem) from VendaItens vii where vii.idvenda= {0} and isnull(vii.TIPOVENDA,'') != 'REEMBOLSO' and ISNULL(vii.TIPOVENDA,'') != 'PRODUTO_COMPRA' and vii.nimportadorvenda is null group by vii.idvenda),0) as TemVendaManual,                          
                            count(ven.idvenda) itens,
                            ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
                            ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                            ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                            ISNULL(SUM(ISNULL(ven.NVALORIRRF, 0)) + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0) + ISNULL(NADICDESPESA, 0) +  ISNULL(NTAXAPROVISAO, 0)) +
                                      (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0) + ISNULL(NTAXACREDITOS,0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                            cast(ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) as numeric(15,2)) AS totalemissor,
                            ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) AS totalpagodireto,
                            (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                              WHERE vii.idvenda = {0} AND isnull(vii.TIPOVENDA,'') != 'REEMBOLSO' AND ISNULL(vii.TIPOVENDA,'') != 'PRODUTO_COMPRA' AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja
        
                        FROM
                                 VendaItens ven join VendaMes vm on vm.idVenda = ven.idvenda                     
                        WHERE
                            (ven.IDVENDA = {0} AND isnull(ven.TIPOVENDA,'') != 'REEMBOLSO' and ISNULL(ven.TIPOVENDA,'') != 'PRODUTO_COMPRA')  group by vm.TotalPortal  ) AS calculaRentabilidade";

            sql = string.Format(sql, valorNumericoSql(IDVENDA));
            return executaQuerySql(sql, fechatransacao);
        }

        /// <summary>
        /// Runs the same calculation on the sale's foreign-currency (MO) columns, but with no
        /// item-type filter and no GROUP BY. It therefore always returns one row, all zeros when
        /// the sale has no items, and the zero guard then gives perrentabilidade 0.
        /// </summary>
        public DataTable calcularRentabilidadeVendaPorMoeda(object IDVENDA, bool fechatransacao = true)
        {
            string sql = @"SELECT
                        itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,               
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
                        END AS perrentabilidade
                    FROM
                        (SELECT 
                            count(idvenda) itens,
                            ISNULL(SUM(ISNULL(NTOTALITEMMO, 0)), 0) AS totalvenda,		
                            ISNULL(SUM(ISNULL(NCOMISSAOREPASSEMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                            ISNULL(SUM(ISNULL(NTOTALNETMO, 0)), 0) AS totalfornecedor,
                            ISNULL(SUM(ISNULL(NVALORIRRFMO, 0)) + SUM((ISNULL(NADICBONUSMO, 0) + ISNULL(NADICBRINDESMO, 0) + ISNULL(NADICDESPESAMO, 0)  +  ISNULL(NTAXAPROVISAOMO, 0)) +
                                      (ISNULL(NTAXACCEMPRESAMO, 0) + ISNULL(NTAXAANTECCCEMPRESAMO, 0) + ISNULL(NCOMISSAOPROMOTORMO, 0) + ISNULL(NTAXACREDITOSMO,0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                            ISNULL(SUM(ISNULL(NCOMISSAOEMISSORMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor,
                            ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS totalpagodireto,
                            (SELECT ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                              WHERE vii.idvenda = {0} AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja
        
                        FROM
                            VendaItens
                        WHERE
                            (IDVENDA = {0})) AS calculaRentabilidade";

            sql = string.Format(sql, valorNumericoSql(IDVENDA));
            return executaQuerySql(sql, fechatransacao);
        }

        /// <summary>
        /// Returns per-currency totals as a list of rows. IDVENDA is an int, so it is formatted
        /// into the SQL directly.
        /// </summary>
        public List<Dictionary<string, string>> CalcularRentabilidadePorMoeda(int IDVENDA, int vendaslite , bool fechatransacao = true)
        {
            string sql = "";
            if (vendaslite == 1)

            {
                // The lite layout unions three parts. The first gives local totals, fixed to
                // currency 1 by the join. The second gives foreign currencies that both items and
                // card payments use. The third gives card payments in currencies no item uses.
                // falta is local sale minus distributed. ncambio comes from any one item of the
                // sale, since top(1) has no ORDER BY.
                sql = string.Format(@"select (select top(1) ncambiocliente from vendaitens where idvenda = {0}) as ncambio,idmoeda,moeda,totalvenda,totaldistribuido,totalvenda-totaldistribuido as falta, 
                    totalvendamo, totaldistribuidomo,dsfatorconversaoinverso from (
                    select dsfatorconversaoinverso,mo.idmoeda,mo.dsnome as moeda, isnull(sum(vi.ntotalitem),0) totalvenda, 
                    (select sum(vi.npagodireto)+isnull(sum(nvalorcartao),0) 
                    from CartoesDaVenda where CartoesDaVenda.idvenda= vi.idvenda) as totaldistribuido,                 
                    0 totalvendamo, 0 totaldistribuidomo
                    from vendaitens vi 
                    join moedas mo on mo.idmoeda = 1
                    where vi.idvenda = {1} and (vi.TIPOVENDA IS null or vi.TIPOVENDA != 'PRODUTO_COMPRA')
                    group by idvenda,mo.dsNome,mo.IdMoeda,dsfatorconversaoinverso,vi.TIPOVENDA
                    -- lendo distruicao comparando com as moedas lancadas
                    union all
                    select dsfatorconversaoinverso,m.idmoeda, m.dsNome moeda, 
                    0 totalvenda, 0 totaldistruido ,
                    isnull((select sum(vii.ntotalitemmo) from vendaitens vii where vii.idvenda = {2} and vii.idmoeda = m.IdMoeda and (vii.TIPOVENDA IS null or vii.TIPOVENDA != 'PRODUTO_COMPRA')),0) as totalvendamo,
                    isnull((select sum(cvv.nvalorcartaomo) from CartoesDaVenda cvv where cvv.idvenda = {2} and cvv.idmoeda = m.IdMoeda),0) as totaldistribuidomo 
                    from CartoesDaVenda cv 
                    join vendaitens vi on vi.idvenda = cv.idvenda and vi.idmoeda=cv.idmoeda
                    join moedas m on m.idmoeda = vi.idMoeda
                    where cv.idmoeda <> 1 and cv.idvenda = {2}  and (vi.TIPOVENDA IS null or vi.TIPOVENDA != 'PRODUTO_COMPRA') group by m.dsNome, m.IdMoeda,dsfatorconversaoinverso
                    union all
                    -- lendo distruicao de outras moedas
                    select dsfatorconversaoinverso,m.idmoeda, m.dsNome moeda, 
                     0 totalvenda, 0 totaldistruido ,
                    0 as totalvendamo,
                    isnull(sum(nvalorcartaomo),0) as totaldistribuidomo  
                    from CartoesDaVenda cv 
                    join moedas m on m.idmoeda = cv.idMoeda
                    where cv.idmoeda <> 1 and cv.idmoeda not in (select idmoeda from vendaitens where  (tipovenda is null or tipovenda != 'PRODUTO_COMPRA') AND idvenda =  {3}
                    group by idmoeda) and cv.idvenda = {4} 
                    group by m.dsNome, m.IdMoeda,dsfatorconversaoinverso

                    ) as t ", IDVENDA, IDVENDA, IDVENDA, IDVENDA, IDVENDA);
            }
           
            else
            {
                // The full layout has one row per item currency, with vlCambio fixed at 1. itens
                // counts every item of the sale, not only that currency's. totaldespesaMO counts
                // the same expenses as the two queries above, provision and credit fees included.
                // faltadistribuirMO is sale minus cards minus paid direct: 500 - 300 - 100 = 100.
                sql = string.Format(@"SELECT	idmoeda,simbolo,moeda,vlCambio,itens,
                        totaldistribuidoMO,
                        totalvendaMO -totaldistribuidoMO - totalpagodiretoMO as faltadistribuirMO, 
                        totalvendaMO,
                        totalpagodiretoMO,
                        totalrepasseMO,
                        totalfornecedorMO,
                        totaldespesaMO,
                        totalemissorMO,
                        totalvendaMO - totalrepasseMO AS totalclienteMO,
                        totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO AS resultadoMO,
                        totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO - totalemissorMO AS resultadoliquidoMO,
                        totalpagodiretolojaMO,
                        totalpagodiretoMO - totalpagodiretolojaMO AS diretoFornecedorMO,
                        CASE
                            WHEN totalvendaMO = 0 THEN 0 
                            ELSE CAST(((totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO - totalemissorMO) * 100) / totalvendaMO AS NUMERIC(10,4))
                        END AS perrentabilidadeMO
                FROM	(
                            SELECT 	VendaItens.IDMOEDA idmoeda,
                                    m.dsSimbolo simbolo,
                                    m.dsNome moeda,
                                    1 as vlCambio,
                                    isnull((select sum(nvalorcartaoMO) from cartoesdavenda where cartoesdavenda.idmoeda = vendaitens.idmoeda and cartoesdavenda.idvenda= vendaitens.idvenda),0) as totaldistribuidoMO,					         
                                    (SELECT count(idvenda) FROM	VendaItens WHERE	idvenda = {0})  itens, 
                                    ISNULL(SUM(ISNULL(NTOTALITEMMO, 0)), 0) AS totalvendaMO,											
                                    ISNULL(SUM(ISNULL(NCOMISSAOREPASSEMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasseMO,
                                    ISNULL(SUM(ISNULL(NTOTALNETMO, 0)), 0) AS totalfornecedorMO,									
                                    ISNULL(SUM(ISNULL(NVALORIRRFMO, 0)) + SUM((ISNULL(NADICBONUSMO, 0) + ISNULL(NADICBRINDESMO, 0) + ISNULL(NADICDESPESAMO, 0) + ISNULL(NTAXAPROVISAOMO, 0)) +  
                                    (ISNULL(NTAXACCEMPRESAMO, 0) + ISNULL(NTAXAANTECCCEMPRESAMO, 0) + ISNULL(NCOMISSAOPROMOTORMO, 0) + ISNULL(NTAXACREDITOSMO,0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesaMO,
                                    ISNULL(SUM(ISNULL(NCOMISSAOEMISSORMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissorMO,
                                    ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS totalpagodiretoMO,
                                    (	SELECT	ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0)  
                                        FROM		vendaitens vii 
                                                        JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                                        WHERE 	vii.idvenda = {1} AND 
                                                fp.flpgtofornecedor = 1
                                    ) AS totalpagodiretolojaMO
                            FROM		VendaItens
                                    LEFT JOIN Moedas m ON m.IdMoeda = VendaItens.idmoeda
                            WHERE		IDVENDA = {2}
                            GROUP BY Vendaitens.idvenda,VendaItens.idmoeda, m.dsSimbolo, m.dsNome 
                        ) calculaRentabilidade
                ORDER BY IDMOEDA ", IDVENDA, IDVENDA, IDVENDA);
            }


            

            return executaQuerySqlList(sql, fechatransacao);
        }



        #endregion
    }
}
