/*
 * Recalculates the fees, provisions, profit, issuer commission and supplier due date of every item
 * in the current sale (the instance field idVenda), and saves each item back on the shared
 * transaction trasacao. atualizarTaxaCartaoeEmissor reads company and global parameters first. It
 * then totals the sale in one pass over the items and applies the resulting rates in a second
 * pass. The other members regenerate accounting entries, delete report PDFs, sum bonuses, load the
 * sale currency, work out transfer due dates, and run event, room list, NF-e batch and
 * autocomplete queries through executaQuerySql and executaQuerySqlList.
 */
namespace Seguranca
{

    using System;
    using System.Data;
    using Microsoft.VisualBasic;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Recalculates the card fees, provision, profit and issuer commission of the sale's items
        /// and their supplier due dates (the calculation in atualizarTaxaCartaoeEmissor_BACKUP).
        /// </summary>
        private void atualizarTaxaCartaoeEmissor(int idUsuarioSession, int nSistema, int idEmissor, int idPacote, string dsOpcaoPacote, DateTime dtEmissao)
        {
            // Delegates the whole calculation unchanged; callers use this entry point, and the
            // arguments pass straight through.
            atualizarTaxaCartaoeEmissor_BACKUP(idUsuarioSession, nSistema, idEmissor, idPacote, dsOpcaoPacote, dtEmissao);
        }

        /// <summary>
        /// Reads every setting before the item loop, so one missing company row aborts the call
        /// before any item is written. Each item is then recalculated with a receptive formula
        /// (nSistema == 1) or an emissive one, saved, and its pax rows get the new supplier due
        /// date.
        /// </summary>
        private void atualizarTaxaCartaoeEmissor_BACKUP(int idUsuarioSession, int nSistema, int idEmissor, int idPacote, string dsOpcaoPacote, DateTime dtEmissao)
        {

            decimal totalVenda;
            totalVenda = 0;
            int processaPrejuizo = 0;
            cVendaItensEmissivo VendaItensEmissivo = new cVendaItensEmissivo(trasacao);
            cParametrosContabeis ParametrosContabeis = new cParametrosContabeis(trasacao);
            cPacotes_ValorVenda PacotesValorVenda = new cPacotes_ValorVenda(trasacao);
            cParametros Parametros = new cParametros(trasacao);

            cParametrosContabeis paramcont = new cParametrosContabeis(trasacao);

            // The package price row supplies the fixed commission value and its type, which are
            // handed to the emissive issuer commission call for every item.
            PacotesValorVenda.addWhere("idPacote", idPacote);
            PacotesValorVenda.addWhere("dsOpcaoPacote", dsOpcaoPacote);
            PacotesValorVenda.Carregar();
            var vlComissao = PacotesValorVenda.getValorAsDecimal("nValorComissao");
            var vlTipoComissao = PacotesValorVenda.getValorAsDecimal("nTipoValorComissao");
            int qtdPassageirosGrupo = 0;
            string flcomissaoporgrupo = "0";

            Parametros.addWhere("nmparametro", "flcomissaoporgrupo");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                flcomissaoporgrupo = Parametros.getValorAsString("vlparametro");
                if (flcomissaoporgrupo == "1")
                {
                    Parametros.AllClean();
                    // Passengers are counted per group only when the parameter flcomissaoporgrupo
                    // is exactly "1". Otherwise qtdPassageirosGrupo stays 0 for the commission
                    // call.
                    qtdPassageirosGrupo = Convert.ToInt32(Parametros.executaEscalar($"select isnull((select count(idpassageirogrupo) from PassageiroGrupo where PassageiroGrupo.idvenda = {idVenda}),0)", false));
                }
            }

            // When the inicioimposto parameter is absent, the emission date as text is used in its
            // place, and it is passed to calcularReservaProvisaoEmissivo.
            string inicioimposto = dtEmissao.ToString();
            // The filter is cleared before each lookup by name, so earlier parameter filters do
            // not stay on the same Parametros object.
            Parametros.AllClean();
            Parametros.addWhere("nmparametro", "inicioimposto");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                inicioimposto = Parametros.getValorAsString("vlparametro");
            }

            ParametrosContabeis.AllClean();
            ParametrosContabeis.addWhere("idempresa", idEmpresa);
            ParametrosContabeis.Carregar();
            // The company's accounting row must exist and nProcessaPrejuizo must be non-null.
            // Otherwise the method throws before touching any item.
            if (ParametrosContabeis.temregistro && !ParametrosContabeis.getValor("nProcessaPrejuizo").Equals(DBNull.Value))
            {
                processaPrejuizo = Convert.ToInt32(ParametrosContabeis.getValor("nProcessaPrejuizo"));
            }
            else
            {
                throw new Exception("Não foi encontrato empresa cadastrada: no Processo de AtualizarTaxaCartao.");
            }
            // The instance field nProcessaPrejuizo can force processaPrejuizo to 1 even when the company
            // setting is 0. Flag 1 turns off the negative profit check further down.
            if (nProcessaPrejuizo == 1)
            {
                processaPrejuizo = 1;
            }


            decimal nTaxaProvisaoRecep;
            dynamic nTaxaProvisaoRecepOption;
            nTaxaProvisaoRecep = 0;
            // Both provision rates default to 0 when the company row has no value, so the
            // provision functions still receive a number.
            if (ParametrosContabeis.temregistro)
            {
                nTaxaProvisaoRecepOption = ParametrosContabeis.getValorAsDecimal("nTaxaProvisaoRecep");
                if (!(nTaxaProvisaoRecepOption.Equals(DBNull.Value)))
                {
                    nTaxaProvisaoRecep = ParametrosContabeis.getValorAsDecimal("nTaxaProvisaoRecep");
                }
            }

            decimal nTaxaProvisaoEmiss;
            nTaxaProvisaoEmiss = 0;
            if (ParametrosContabeis.temregistro)
            {
                nTaxaProvisaoRecepOption = ParametrosContabeis.getValorAsDecimal("nTaxaProvisaoEmiss");
                if (!(nTaxaProvisaoRecepOption.Equals(DBNull.Value)))
                {
                    nTaxaProvisaoEmiss = ParametrosContabeis.getValorAsDecimal("nTaxaProvisaoEmiss");
                }
            }

            // The four global receptive provision rates are loaded by parameter name and fall back
            // to 0 when the parameter row is missing.
            decimal nTaxaProvisaoRecepTodas;
            nTaxaProvisaoRecepTodas = 0;
            Parametros.AllClean();
            Parametros.addWhere("nmparametro", "nTaxaProvisaoRecepTodas");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                nTaxaProvisaoRecepTodas = Parametros.getValorAsDecimal("vlparametro");
            }

            decimal nTaxaProvisaoRecepAfiliadosII;
            nTaxaProvisaoRecepAfiliadosII = 0;
            Parametros.AllClean();
            Parametros.addWhere("nmparametro", "nTaxaProvisaoRecepAfiliadosII");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                nTaxaProvisaoRecepAfiliadosII = Parametros.getValorAsDecimal("vlparametro");
            }


            decimal nTaxaProvisaoRecepTodasII;
            nTaxaProvisaoRecepTodasII = 0;
            Parametros.AllClean();
            Parametros.addWhere("nmparametro", "nTaxaProvisaoRecepTodasII");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                nTaxaProvisaoRecepTodasII = Parametros.getValorAsDecimal("vlparametro");
            }


            decimal nTaxaProvisaoRecepFaturadasII;
            nTaxaProvisaoRecepFaturadasII = 0;
            Parametros.AllClean();
            Parametros.addWhere("nmparametro", "nTaxaProvisaoRecepFaturadasII");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                nTaxaProvisaoRecepFaturadasII = Parametros.getValorAsDecimal("vlparametro");
            }

            // First pass: builds totalVenda from the raw item rows. It is the denominator for the
            // card fee percentages applied to each item in the second pass.
            VendaItensEmissivo.addWhere("IDVENDA", idVenda);
            DataTable dt = VendaItensEmissivo.getTodosRegistros(false);
            foreach (DataRow dr in dt.Rows)
            {
                // An empty NTARIFA counts as 0. That item then adds NTOTALITEM instead of tariff
                // times quantity. Example: tariff 100 with quantity 2 adds 200; an empty tariff
                // with a total of 150 adds 150.
                totalVenda += Convert.ToDecimal((dr["NTARIFA"].ToString() == "" ? 0 : dr["NTARIFA"])) * Convert.ToDecimal(dr["NQUANTIDADE"]);
                if (Convert.ToDecimal((dr["NTARIFA"].ToString() == "" ? 0 : dr["NTARIFA"])) == 0)
                {
                    totalVenda += Convert.ToDecimal(dr["NTOTALITEM"].ToString());
                }
            }

            decimal percTxCCEmpresa;
            decimal percTxAntCC;
            percTxCCEmpresa = 0;
            percTxAntCC = 0;
            // A zero sale total leaves both percentages at 0, which avoids dividing by zero and
            // gives every item zero card fees.
            if (totalVenda != 0)
            {
                // Rates are kept to 6 decimals. Example: company card fees of 30 on a sale total
                // of 1000 give 0.03; an item tariff of 200 then gets a fee of 6.00 below.
                percTxCCEmpresa = decimal.Round(nTotalTaxasCCEmpresa / totalVenda, 6);
                percTxAntCC = decimal.Round(nTotalAntecCCEmpresa / totalVenda, 6);
            }

            decimal nTaxaProvisao;
            nTaxaProvisao = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // Each iteration loads a fresh item object by sale and sequence. The DataTable row
                // only supplies the keys, service, unit, sale type and raw tariff.
                cVendaItensEmissivo cVendaItensEmissivo = new cVendaItensEmissivo(trasacao);
                cVendaPax cVendaPax = new cVendaPax(trasacao);
                cServicos cServicos = new cServicos(trasacao);
                int idServico = Convert.ToInt32(dr["IdServico"]);
                cServicos.AllClean();
                cServicos.addWhere("idservico", idServico);
                cServicos.Carregar();
                cVendaItensEmissivo.addWhere("IDVENDA", idVenda);
                cVendaItensEmissivo.addWhere("IDSEQITENS", Convert.ToInt32(dr["IDSEQITENS"]));
                cVendaItensEmissivo.CarregarObj();
                cVendaItensEmissivo.camposClean();
                cMoeda cMoeda = cVendaItensEmissivo.getMoedaItem();
                nTaxaProvisao = cVendaItensEmissivo.NCOMISSAONORMALREPASSEMO;
                // The repasse commission less the card CF fee (in MO) becomes nTaxaProvisao; a
                // zero commission stays zero. Example: 50 and 5 give 45. Only the emissive profit
                // formula uses it.
                nTaxaProvisao = nTaxaProvisao != 0 ? nTaxaProvisao - cVendaItensEmissivo.NTAXACCCFMO : nTaxaProvisao;

                paramcont.AllClean();
                // Accounting parameters are also read per unit. The receptive provision receives
                // nAntecVendasFaturadas for the item's unit, or 0 when that unit has no row.
                paramcont.addWhere("IdUnidade", dr["IDUNIDADE"].ToString());
                paramcont.Carregar();

                decimal final;
                final = 0;
                if (paramcont.temregistro)
                {
                    final = paramcont.getValorAsDecimal("nAntecVendasFaturadas");
                }


                // Items with no tariff take their fees from the unit total (total divided by
                // quantity). The quantity > 0 test keeps that division from running on zero.
                if (Convert.ToDecimal((dr["NTARIFA"].ToString() == "" ? 0 : dr["NTARIFA"])) == 0 && cVendaItensEmissivo.NQUANTIDADE > 0)
                {
                    cVendaItensEmissivo.NTAXACCEMPRESA = Math.Round(cVendaItensEmissivo.NTOTALITEM / (decimal)cVendaItensEmissivo.NQUANTIDADE * percTxCCEmpresa, 2);
                    cVendaItensEmissivo.NTAXAANTECCCEMPRESA = Math.Round(cVendaItensEmissivo.NTOTALITEM / (decimal)cVendaItensEmissivo.NQUANTIDADE * percTxAntCC, 2);
                }
                else
                {
                    cVendaItensEmissivo.NTAXACCEMPRESA = Math.Round(cVendaItensEmissivo.NTARIFA * percTxCCEmpresa, 2);
                    cVendaItensEmissivo.NTAXAANTECCCEMPRESA = Math.Round(cVendaItensEmissivo.NTARIFA * percTxAntCC, 2);
                }
                // MO fee fields start as copies of the local values. For a foreign currency the
                // emissive branch replaces them with converted amounts.
                cVendaItensEmissivo.NTAXACCEMPRESAMO = cVendaItensEmissivo.NTAXACCEMPRESA;
                cVendaItensEmissivo.NTAXAANTECCCEMPRESAMO = cVendaItensEmissivo.NTAXAANTECCCEMPRESA;

                //● RECEPTIVO
                if (nSistema == 1)
                {

                    #region "Calcula RECEPTIVO                                       "
                    // The receptive provision is computed by the item from its importer, total,
                    // booking date and unit value plus the five receptive rates loaded above.
                    cVendaItensEmissivo.NTAXAPROVISAO = cVendaItensEmissivo.calcularReservaProvisaoReceptivo(cVendaItensEmissivo.NIMPORTADORVENDA, cVendaItensEmissivo.NTOTALITEM, cVendaItensEmissivo.DDATARESERVA, nTaxaProvisaoRecep, final, dr["TIPOVENDA"].ToString(), nTaxaProvisaoRecepAfiliadosII, nTaxaProvisaoRecepTodas, nTaxaProvisaoRecepTodasII, nTaxaProvisaoRecepFaturadasII);
                    cVendaItensEmissivo.NTAXAPROVISAOMO = cVendaItensEmissivo.NTAXAPROVISAO;


                    // A zero client exchange rate is set to 1, so the MO divisions below stay
                    // defined and leave values unchanged.
                    if (cVendaItensEmissivo.NCAMBIOCLIENTE == 0)
                    {
                        cVendaItensEmissivo.NCAMBIOCLIENTE = 1;
                    }
                    // Receptive profit = (company commission − repasse − promoter − card fees) ×
                    // quantity, minus the flat guide, parking, provision, rescue and stop amounts.
                    // Example: (100−20−10−8)×2 = 124 before the flat amounts.
                    cVendaItensEmissivo.NLUCROVENDA = cVendaItensEmissivo.NCOMISSAOEMPRESA * cVendaItensEmissivo.NQUANTIDADE - cVendaItensEmissivo.NCOMISSAOREPASSE * cVendaItensEmissivo.NQUANTIDADE - (cVendaItensEmissivo.NCOMISSAOPROMOTOR) * cVendaItensEmissivo.NQUANTIDADE - (cVendaItensEmissivo.NTAXAANTECCCEMPRESA + cVendaItensEmissivo.NTAXACCEMPRESA) * cVendaItensEmissivo.NQUANTIDADE - cVendaItensEmissivo.VLGUIA - cVendaItensEmissivo.VLESTACIONAMENTO - cVendaItensEmissivo.NTAXAPROVISAO - cVendaItensEmissivo.VLRESGATE - cVendaItensEmissivo.VLPARADA;
                    cVendaItensEmissivo.NLUCROVENDAMO = cVendaItensEmissivo.NLUCROVENDA / cVendaItensEmissivo.NCAMBIOCLIENTE;
                    // The quantity clamp comes after the profit line, so a zero quantity still
                    // makes the per-unit terms vanish there. The tariff and commission divisions
                    // below then divide by 1.
                    if (cVendaItensEmissivo.NQUANTIDADE == 0)
                    {
                        cVendaItensEmissivo.NQUANTIDADE = 1;
                    }

                    if (cVendaItensEmissivo.NNOITES == 0)
                    {
                        cVendaItensEmissivo.NNOITES = 1;
                    }


                    // The pax count adds every passenger category, FREE and RED included. It is
                    // later used as the test for making profit per unit.
                    cVendaItensEmissivo.NPAX = cVendaItensEmissivo.NADT + cVendaItensEmissivo.NCHD + cVendaItensEmissivo.NCOLO + cVendaItensEmissivo.NMIDADE + cVendaItensEmissivo.FREE + cVendaItensEmissivo.RED;
                    // Tariff per unit is the total less the per-unit taxes times quantity, divided
                    // by quantity. Example: total 500, taxes 20, quantity 2 gives (500−40)/2 =
                    // 230.
                    cVendaItensEmissivo.NTARIFA = (cVendaItensEmissivo.NTOTALITEM - (cVendaItensEmissivo.NTAXADU + cVendaItensEmissivo.NTAXAEMBARQUE + cVendaItensEmissivo.NSEGUROS + cVendaItensEmissivo.NOUTRASTAXAS) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;
                    cVendaItensEmissivo.NTARIFAMO = (cVendaItensEmissivo.NTOTALITEMMO - (cVendaItensEmissivo.NTAXADUMO + cVendaItensEmissivo.NTAXAEMBARQUEMO + cVendaItensEmissivo.NSEGUROSMO + cVendaItensEmissivo.NOUTRASTAXASMO) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;
                    // Whatever was not paid directly is recorded as paid by other means, in both
                    // currencies.
                    cVendaItensEmissivo.NPAGOOUTROS = cVendaItensEmissivo.NTOTALITEM - cVendaItensEmissivo.NPAGODIRETO;
                    cVendaItensEmissivo.NPAGOOUTROSMO = cVendaItensEmissivo.NTOTALITEMMO - cVendaItensEmissivo.NPAGODIRETOMO;


                    // For categories A and H the net total includes the amount paid directly
                    // before the taxes are removed. Other categories use the net total alone.
                    if (cServicos.getValorAsString("dsCateg") == "A" || cServicos.getValorAsString("dsCateg") == "H")
                    {
                        cVendaItensEmissivo.NTARIFANET = (cVendaItensEmissivo.NTOTALNET + cVendaItensEmissivo.NPAGODIRETO - (cVendaItensEmissivo.NTAXADU + cVendaItensEmissivo.NTAXAEMBARQUE + cVendaItensEmissivo.NSEGUROS + cVendaItensEmissivo.NOUTRASTAXAS) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;
                        cVendaItensEmissivo.NTARIFANETMO = (cVendaItensEmissivo.NTOTALNETMO + cVendaItensEmissivo.NPAGODIRETOMO - (cVendaItensEmissivo.NTAXADUMO + cVendaItensEmissivo.NTAXAEMBARQUEMO + cVendaItensEmissivo.NSEGUROSMO + cVendaItensEmissivo.NOUTRASTAXASMO) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;

                    }
                    else
                    {
                        cVendaItensEmissivo.NTARIFANET = (cVendaItensEmissivo.NTOTALNET - (cVendaItensEmissivo.NTAXADU + cVendaItensEmissivo.NTAXAEMBARQUE + cVendaItensEmissivo.NSEGUROS + cVendaItensEmissivo.NOUTRASTAXAS) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;
                        cVendaItensEmissivo.NTARIFANETMO = (cVendaItensEmissivo.NTOTALNETMO - (cVendaItensEmissivo.NTAXADUMO + cVendaItensEmissivo.NTAXAEMBARQUEMO + cVendaItensEmissivo.NSEGUROSMO + cVendaItensEmissivo.NOUTRASTAXASMO) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;

                    }


                    if (cServicos.getValorAsString("dsCateg") == "A" || cServicos.getValorAsString("dsCateg") == "H")
                    {
                        cVendaItensEmissivo.NTARIFANET = (cVendaItensEmissivo.NTOTALNET + cVendaItensEmissivo.NPAGODIRETO - (cVendaItensEmissivo.NTAXADU + cVendaItensEmissivo.NTAXAEMBARQUE + cVendaItensEmissivo.NSEGUROS + cVendaItensEmissivo.NOUTRASTAXAS) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;
                        cVendaItensEmissivo.NTARIFANETMO = (cVendaItensEmissivo.NTOTALNETMO + cVendaItensEmissivo.NPAGODIRETOMO - (cVendaItensEmissivo.NTAXADUMO + cVendaItensEmissivo.NTAXAEMBARQUEMO + cVendaItensEmissivo.NSEGUROSMO + cVendaItensEmissivo.NOUTRASTAXASMO) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;

                    }
                    else
                    {
                        cVendaItensEmissivo.NTARIFANET = (cVendaItensEmissivo.NTOTALNET - (cVendaItensEmissivo.NTAXADU + cVendaItensEmissivo.NTAXAEMBARQUE + cVendaItensEmissivo.NSEGUROS + cVendaItensEmissivo.NOUTRASTAXAS) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;
                        cVendaItensEmissivo.NTARIFANETMO = (cVendaItensEmissivo.NTOTALNETMO - (cVendaItensEmissivo.NTAXADUMO + cVendaItensEmissivo.NTAXAEMBARQUEMO + cVendaItensEmissivo.NSEGUROSMO + cVendaItensEmissivo.NOUTRASTAXASMO) * cVendaItensEmissivo.NQUANTIDADE) / cVendaItensEmissivo.NQUANTIDADE;

                    }

                    // Category A company commission is normal plus over minus the card CF fee.
                    // Other categories derive it from total minus net per unit, e.g. (500−400)/2 =
                    // 50, converted to MO with the client rate.
                    if (cServicos.getValorAsString("dsCateg") == "A")
                    {
                        cVendaItensEmissivo.NCOMISSAOEMPRESAMO = cVendaItensEmissivo.NCOMISSAONORMALMO + cVendaItensEmissivo.NCOMISSAOOVERMO - cVendaItensEmissivo.NTAXACCCFMO;
                        cVendaItensEmissivo.NCOMISSAOEMPRESA = cVendaItensEmissivo.NCOMISSAONORMAL + cVendaItensEmissivo.NCOMISSAOOVER - cVendaItensEmissivo.NTAXACCCF;
                    }
                    else
                    {
                        cVendaItensEmissivo.NCOMISSAONORMAL = Math.Round((cVendaItensEmissivo.NTOTALITEM - cVendaItensEmissivo.NTOTALNET) / cVendaItensEmissivo.NQUANTIDADE, 2);
                        cVendaItensEmissivo.NCOMISSAONORMALMO = cVendaItensEmissivo.NCOMISSAONORMAL / cVendaItensEmissivo.NCAMBIOCLIENTE;
                        cVendaItensEmissivo.NCOMISSAOEMPRESAMO = cVendaItensEmissivo.NCOMISSAONORMALMO;
                        cVendaItensEmissivo.NCOMISSAOEMPRESA = cVendaItensEmissivo.NCOMISSAONORMAL;

                    }
                    // Profit becomes per unit only when there is at least one passenger. Otherwise
                    // it stays an item total.
                    if (cVendaItensEmissivo.NPAX > 0)
                    {
                        cVendaItensEmissivo.NLUCROVENDA /= (decimal)cVendaItensEmissivo.NQUANTIDADE;
                        cVendaItensEmissivo.NLUCROVENDAMO /= (decimal)cVendaItensEmissivo.NQUANTIDADE;
                    }
                    #endregion
                }
                //● EMISSIVO 
                else
                {
                    #region "Calcula EMISSIVO"
                    // The base for the emissive provision is the discounted tariff times quantity,
                    // e.g. (230−10)×2 = 440.
                    decimal totalVendaEmissivo = (cVendaItensEmissivo.NTARIFA - cVendaItensEmissivo.NVALORDESCONTO) * (decimal)cVendaItensEmissivo.NQUANTIDADE;
                    // The provision starts at 0 so the profit below is computed without it. It is
                    // added only when that profit exceeds 1.
                    cVendaItensEmissivo.NTAXAPROVISAO = 0;
                    cVendaItensEmissivo.NTAXAPROVISAOMO = 0;
                    // A zero supplier rate becomes 1 so the currency conversions that use it keep
                    // values as they are.
                    if (cVendaItensEmissivo.NCAMBIOFORNECEDOR == 0)
                    {
                        cVendaItensEmissivo.NCAMBIOFORNECEDOR = 1;
                    }

                    // Only foreign currency items (IDMOEDA above 1) with NFORMALANCAMENTO 0 have
                    // their local fees converted into the item currency with the supplier rate.
                    if (cVendaItensEmissivo.IDMOEDA > 1 && cVendaItensEmissivo.NFORMALANCAMENTO == 0)
                    {
                        cVendaItensEmissivo.NTAXACCEMPRESAMO = cMoeda.calcularCambioInverso(cVendaItensEmissivo.NTAXACCEMPRESA, cVendaItensEmissivo.NCAMBIOFORNECEDOR);
                        cVendaItensEmissivo.NTAXAANTECCCEMPRESAMO = cMoeda.calcularCambioInverso(cVendaItensEmissivo.NTAXAANTECCCEMPRESA, cVendaItensEmissivo.NCAMBIOFORNECEDOR);
                        cVendaItensEmissivo.NTAXAPROVISAOMO = cMoeda.calcularCambioInverso(cVendaItensEmissivo.NTAXAPROVISAO, cVendaItensEmissivo.NCAMBIOFORNECEDOR);
                    }

                    // Emissive MO profit = (company commission − nTaxaProvisao, over repasse,
                    // promoter, discount, card, advance and credit fees) × quantity + added profit
                    // + exchange difference − guide − parking + extra profit.
                    cVendaItensEmissivo.NLUCROVENDAMO = ((cVendaItensEmissivo.NCOMISSAOEMPRESAMO - (nTaxaProvisao + cVendaItensEmissivo.NCOMISSAOOVERREPASSEMO + cVendaItensEmissivo.NCOMISSAOPROMOTORMO + cVendaItensEmissivo.NVALORDESCONTOMO + cVendaItensEmissivo.NTAXACCEMPRESAMO + cVendaItensEmissivo.NTAXAANTECCCEMPRESAMO + cVendaItensEmissivo.NTAXACREDITOSMO)) * (decimal)cVendaItensEmissivo.NQUANTIDADE + cVendaItensEmissivo.NADICLUCROMO + cVendaItensEmissivo.NDIFERENCACAMBIOMO) - cVendaItensEmissivo.VLGUIAMO - cVendaItensEmissivo.VLESTACIONAMENTOMO + cVendaItensEmissivo.NADICEXTRASLUCROMO;


                    // The provision is computed only for an MO profit above 1 and is then taken
                    // off that profit, so smaller or negative profits carry no provision.
                    if (cVendaItensEmissivo.NLUCROVENDAMO > 1)
                    {
                        cVendaItensEmissivo.NTAXAPROVISAO = cVendaItensEmissivo.calcularReservaProvisaoEmissivo(totalVendaEmissivo, nTaxaProvisaoEmiss, dtEmissao, inicioimposto);
                        cVendaItensEmissivo.NTAXAPROVISAOMO = cVendaItensEmissivo.NTAXAPROVISAO;
                        cVendaItensEmissivo.NLUCROVENDAMO -= cVendaItensEmissivo.NTAXAPROVISAOMO;
                    }
                    // The local profit is taken from the MO total first, and both are then made
                    // per unit when quantity is nonzero. For a foreign currency it
                    // is reconverted with the supplier rate.
                    cVendaItensEmissivo.NLUCROVENDA = cVendaItensEmissivo.NLUCROVENDAMO;
                    if (cVendaItensEmissivo.NQUANTIDADE != 0)
                    {
                        cVendaItensEmissivo.NLUCROVENDA /= (decimal)cVendaItensEmissivo.NQUANTIDADE;
                        cVendaItensEmissivo.NLUCROVENDAMO /= (decimal)cVendaItensEmissivo.NQUANTIDADE;
                    }
                    if (cVendaItensEmissivo.IDMOEDA > 1 && cVendaItensEmissivo.NFORMALANCAMENTO == 0)
                    {
                        cVendaItensEmissivo.NLUCROVENDA = cMoeda.calcularCambio(cVendaItensEmissivo.NLUCROVENDAMO, cVendaItensEmissivo.NCAMBIOFORNECEDOR);
                    }
                    #endregion
                }

                // Negative profit blocks saving only for sales issued from the cutoff date onward,
                // and only while processaPrejuizo is 0.
                if (cVendaItensEmissivo.NLUCROVENDAMO < 0 && dDataEmissao >= Convert.ToDateTime("2016-12-01") && processaPrejuizo.Equals(0))
                {
                    // The exception stops the loop, so later items are not recalculated in this
                    // call. The message carries the item sequence and the MO profit.
                    throw new Exception($"#Item  [{cVendaItensEmissivo.IDSEQITENS}] com valor do lucro negativo: {cVendaItensEmissivo.NLUCROVENDAMO}");
                }

                // The emissive issuer commission is computed only when the item is not yet tied to
                // a commission invoice (IDFATCOMISSAO == 0). The per-unit local profit is the
                // calculation base.
                if ((nSistema != 1) && cVendaItensEmissivo.IDFATCOMISSAO == 0)
                {
                    cPerEmissorDife cPerEmissorDife = new cPerEmissorDife();
                    cPerEmissorDife.DadosComissaoEmissor retComissao = cPerEmissorDife.CalcularComissaoEmissivo
                    (
                        idEmissor.ToString(),               //ID DO EMISSOR
                        cVendaItensEmissivo.NLUCROVENDA,    //BASE DE CALCULO, LUCRO DA VENDA
                        cVendaItensEmissivo.IDSERVICO,      //ID DO SERVICO
                        cVendaItensEmissivo.IDFORNECEDOR,   //ID DO FORNECEDOR
                        idPacote,                           //ID DO PACOTE
                        flcomissaoporgrupo,
                        vlComissao,
                        vlTipoComissao,
                        qtdPassageirosGrupo,
                        cVendaItensEmissivo.NQUANTIDADE

                    );

                    // The calculator returns one commission that is stored in both currencies. For
                    // a foreign currency item the local value is then recomputed from the MO value
                    // with the supplier rate.
                    cVendaItensEmissivo.NPEREMISSOR = retComissao.percentual;
                    cVendaItensEmissivo.NCOMISSAOEMISSOR = retComissao.comissao;
                    cVendaItensEmissivo.NCOMISSAOEMISSORMO = retComissao.comissao;

                    if (cVendaItensEmissivo.IDMOEDA > 1 && cVendaItensEmissivo.NFORMALANCAMENTO == 0)
                    {
                        cVendaItensEmissivo.NCOMISSAOEMISSOR = cMoeda.calcularCambio(cVendaItensEmissivo.NCOMISSAOEMISSORMO, cVendaItensEmissivo.NCAMBIOFORNECEDOR);
                    }
                }


                //● RECEPTIVO ● TARIFARIO
                //● COMISISSAO EMISSOR TARIFARIO CALCULADO APENAS NO RECEPTIVO
                if ((nSistema == 1) && new cContas(cVendaItensEmissivo.trasacao).GetPagamentoEmissor(cVendaItensEmissivo.IDVENDA, cVendaItensEmissivo.IDSEQITENS) == 0)
                {

                    //● INICIO ** NECESSARIO PARA O TARIFARIO
                    decimal TotalTarifaBase;
                    // Base tariff = each net base rate times its passenger count, summed, times
                    // nights; FREE passengers add nothing. Example: 2 adults at 100 and 1 child at
                    // 50 for 3 nights gives (200+50)×3 = 750.
                    TotalTarifaBase = cVendaItensEmissivo.NTARIFANETADTBASE * (decimal)cVendaItensEmissivo.NADT;
                    TotalTarifaBase = TotalTarifaBase + (cVendaItensEmissivo.NTARIFANETCHDBASE * (decimal)cVendaItensEmissivo.NCHD);
                    TotalTarifaBase = TotalTarifaBase + (cVendaItensEmissivo.NTARIFANETCOLOBASE * (decimal)cVendaItensEmissivo.NCOLO);
                    TotalTarifaBase = TotalTarifaBase + (cVendaItensEmissivo.NTARIFANETMIBASE * (decimal)cVendaItensEmissivo.NMIDADE);
                    TotalTarifaBase = TotalTarifaBase + (cVendaItensEmissivo.NTARIFANETREDBASE * (decimal)cVendaItensEmissivo.RED);
                    TotalTarifaBase = TotalTarifaBase * (decimal)cVendaItensEmissivo.NNOITES;

                    cPerEmissorDife cPerEmissorDifeT = new cPerEmissorDife();
                    cPerEmissorDife.DadosComissaoEmissor retComissaoT = cPerEmissorDifeT.Calculacomissaotarifario(cVendaItensEmissivo.IDTARIFASERVICO.ToString(),
                                                                                                                    cVendaItensEmissivo.IDCATEGORIACOMISSAO.ToString(),
                                                                                                                    cVendaItensEmissivo.NTOTALITEM,
                                                                                                                    TotalTarifaBase,
                                                                                                                    cVendaItensEmissivo.NCAMBIOFORNECEDOR,
                                                                                                                    cVendaItensEmissivo.IDSERVICO.ToString(),
                                                                                                                    cVendaItensEmissivo.DDATARESERVA.ToString("yyyy-MM-dd"),
                                                                                                                    cVendaItensEmissivo.TIPOVENDA,
                                                                                                                    cVendaItensEmissivo.idEmissorItem);
                    //● FIM ** NECESSARIO PARA O TARIFARIO
                    decimal itemPerEmissor = retComissaoT.percentual;
                    // The tariff commission comes back as an item total and is stored per unit,
                    // rounded to 2 places. Example: 90 over quantity 4 gives 22.50. Quantity was
                    // already clamped to at least 1.
                    decimal itemComissaoEmissor = Math.Round(retComissaoT.comissao / cVendaItensEmissivo.NQUANTIDADE, 2);
                    decimal itemComissaoEmissorMO = Math.Round(retComissaoT.comissaomo / cVendaItensEmissivo.NQUANTIDADE, 2);
                    cVendaItensEmissivo.NPEREMISSOR = itemPerEmissor;
                    cVendaItensEmissivo.NCOMISSAOEMISSOR = itemComissaoEmissor;
                    cVendaItensEmissivo.NCOMISSAOEMISSORMO = itemComissaoEmissorMO;
                    cVendaItensEmissivo.NMARKUP = retComissaoT.npermkp;
                }

                // A missing check-in falls back to check-out. The test relies on the default
                // DateTime printing as 01/01/0001 in the current culture.
                if (cVendaItensEmissivo.DDATAIN.ToString() == "" || cVendaItensEmissivo.DDATAIN.ToString().Contains("01/01/0001"))
                {
                    if (cVendaItensEmissivo.DDATAOUT.ToString() != "")
                    {
                        cVendaItensEmissivo.DDATAIN = cVendaItensEmissivo.DDATAOUT;
                    }
                }
                // If both dates are still missing, the item emission date fills both, so the due
                // date calculation always gets real dates when an emission date exists.
                if (cVendaItensEmissivo.DDATAIN.ToString() == "" || cVendaItensEmissivo.DDATAIN.ToString().Contains("01/01/0001"))
                {
                    if (cVendaItensEmissivo.DDATAOUT.ToString() == "" || cVendaItensEmissivo.DDATAOUT.ToString().Contains("01/01/0001"))
                    {
                        if (cVendaItensEmissivo.DDATAEMISSAOITEM.ToString() != "")
                        {
                            cVendaItensEmissivo.DDATAIN = cVendaItensEmissivo.DDATAEMISSAOITEM;
                            cVendaItensEmissivo.DDATAOUT = cVendaItensEmissivo.DDATAEMISSAOITEM;
                        }
                    }
                }

                // A missing check-out copies check-in, which makes a one-day stay.
                if (cVendaItensEmissivo.DDATAOUT.ToString() == "" || cVendaItensEmissivo.DDATAOUT.ToString().Contains("01/01/0001"))
                {
                    cVendaItensEmissivo.DDATAOUT = cVendaItensEmissivo.DDATAIN;
                }

                // The supplier due date is computed from the emission date, supplier and stay
                // dates; the remaining arguments are passed as zeros and an empty string.
                DateTime dtvencimforncedor = calculaDataVencimento(cVendaItensEmissivo.trasacao, 1, cVendaItensEmissivo.DDATAEMISSAOITEM,
                                                        cVendaItensEmissivo.IDFORNECEDOR, 0, cVendaItensEmissivo.DDATAIN.ToString(), cVendaItensEmissivo.DDATAOUT.ToString(),
                                                        0,
                                                        0, 0, 0, 0, 0,
                                                        0, 0, 0, "");
                //● ADICIONANDO FORA PARA NÃO DAR ERRO DURANTE O SAVE
                cVendaItensEmissivo.DVENCIMENTOFORNECEDOR = dtvencimforncedor;
                // Only pax rows with nStatusFornecedor 0 receive the new due date; rows with any
                // other status keep their previous date.
                cVendaPax.AllClean();
                cVendaPax.addWhere("IDITEM", cVendaItensEmissivo.IDITEM);
                cVendaPax.addWhere("nStatusFornecedor", 0);
                cVendaPax.addCampo("dDataVencimento", cVendaItensEmissivo.DVENCIMENTOFORNECEDOR, true);
                cVendaPax.Update(idUsuarioSession);

                // When the item has a hotel locator, it is written to the item's pax rows through
                // a filter that passes null for dsBilheteLocInicial.
                if (cVendaItensEmissivo.DSLOCALIZADORHOTEL != "")
                {
                    cVendaPax.AllClean();
                    cVendaPax.addWhere("IDITEM", cVendaItensEmissivo.IDITEM);
                    cVendaPax.addWhere("dsBilheteLocInicial", null);
                    cVendaPax.addCampo("dsBilheteLocInicial", cVendaItensEmissivo.DSLOCALIZADORHOTEL, true);
                    cVendaPax.Update(idUsuarioSession);
                }

                // A fixed marker plus today's date in yyyy-MM-dd form is stored on the item before
                // saving.
                cVendaItensEmissivo.ondegravouitem = "cvendasemissivo-2192-vefificado" + DateTime.Now.ToString("yyyy-MM-dd");
                // The save comes last, after the due date is set, and AllClean resets the object
                // before the next row creates its own.
                cVendaItensEmissivo.UpdateObj(idUsuarioSession, true);
                cVendaItensEmissivo.AllClean();
            }
        }
        /// <summary>
        /// Deletes the sale's system-generated entries (dssistemagerou "S") before regenerating
        /// them, so a rerun does not leave the old generated entries next to the new ones.
        /// </summary>
        private void gerarLancamentos(int idUsuario)
        {
            cLancamentos cLancamentos = new cLancamentos(trasacao);
            cLancamentos.addWhere("idlancamentodavenda", idVenda);
            cLancamentos.addWhere("dssistemagerou", "S");
            cLancamentos.Delete(idUsuario);
            cLancamentos.incluiLancamentosVendaMes(this.idVenda.ToString(), trasacao, idUsuario.ToString(), 0);
        }

        /// <summary>
        /// Deletes the eight report PDFs of the sale from the anexos folder. Example: idVenda 123
        /// gives recibototal_123.pdf, and files that do not exist are skipped.
        /// </summary>
        private void removerRelatoriosDaVenda(string diretorio)
        {
            string[] tipoDeRelatorios = { "recibototal", "reciboavista", "recibofaturado", "recibocartao", "reciborepasse", "recibofinanciado", "notadebito", "slip" };
            for (int i = 0; i < tipoDeRelatorios.Length; i++)
            {
                string arquivo = $"{diretorio}\\anexos\\{tipoDeRelatorios[i]}_{idVenda}.pdf";
                if (System.IO.File.Exists(arquivo))
                {
                    System.IO.File.Delete(arquivo);
                }
            }
        }


        /// <summary>
        /// Sums NADICBONUS over the sale's item rows, with null bonuses counted as 0, and casts the
        /// scalar result to decimal.
        /// </summary>
        internal decimal getTotalBonus()
        {
            string sql = "SELECT        SUM(ISNULL(NADICBONUS, 0)) AS vlTotalBonus\r\n" +
                         "FROM            VendaItens\r\n" +
                         "WHERE        IDVENDA = " + idVenda;
            return (decimal)executaEscalar(sql, false);
        }



        /// <summary>
        /// Returns a new currency object on the sale's transaction, loaded by the sale's idMoeda.
        /// </summary>
        public cMoeda getMoedaVenda()
        {
            cMoeda cMoeda = new cMoeda(trasacao);
            cMoeda.addWhere("idMoeda", idMoeda);
            cMoeda.CarregarObj();

            return cMoeda;

        }


        /// <summary>
        /// Calcula a data de vencimento com base no pacote selecionado
        /// </summary>
        /// <param name="idUnidade"></param>
        /// <param name="dtEmissaoItem"></param>
        /// <param name="dtVencimentoUnico"></param>
        /// <param name="nValorFaturado"></param>
        /// <returns></returns>
        public static DateTime calculaVencimentoRepasse(int? idUnidade, DateTime dtEmissaoItem,
                                                        DateTime dtVencimentoUnico, decimal nValorFaturado)
        {
            //FORMATS VALUES
            DateTime dtvenc = dtEmissaoItem.AddDays(0);
            // The due date is the emission date plus the unit's nDiasRepasse, but only when the
            // days are positive and nothing was invoiced. Example: 15 days moves the date 15 days
            // ahead. In every other case dtVencimentoUnico is returned.
            int diasPermissao = 0;
            cParametrosContabeis paramctoContabeis = new cParametrosContabeis();
            // The cast to int throws when idUnidade is null, so callers must pass a unit.
            paramctoContabeis.carregarParametros((int)idUnidade);


            diasPermissao = paramctoContabeis.nDiasRepasse;
            //ADDING DAYS
            if (diasPermissao > 0 && nValorFaturado == 0)
            {
                dtvenc = dtvenc.AddDays(diasPermissao);
                return dtvenc;
            }
            else
            {
                return dtVencimentoUnico;
            }
        }

        /// <summary>
        /// Calcula a data de vencimento com base no pacote selecionado
        /// </summary>
        /// <param name="idUnidade"></param>
        /// <param name="dtEmissaoItem"></param>
        /// <param name="dtVencimentoUnico"></param>
        /// <param name="nValorFaturado"></param>
        /// <returns></returns>
        /// 
        public DateTime calculaVencimentoRepasse(Object idUnidade, DateTime dtEmissaoItem,
                                                DateTime dtVencimentoUnico, decimal nValorFaturado)
        {
            //FORMATS VALUES
            DateTime dtvenc = dtEmissaoItem.AddDays(0);
            // Same rule as the static overload; this one accepts any object convertible to int for
            // the unit.
            int diasPermissao = 0;
            cParametrosContabeis paramctoContabeis = new cParametrosContabeis();
            paramctoContabeis.carregarParametros(Convert.ToInt32(idUnidade));



            diasPermissao = paramctoContabeis.nDiasRepasse;
            //ADDING DAYS
            if (diasPermissao > 0 && nValorFaturado == 0)
            {
                dtvenc = dtvenc.AddDays(diasPermissao);
                return dtvenc;
            }
            else
            {
                return dtVencimentoUnico;
            }
        }

        /// <summary>
        /// Runs Room_List_Eventos with the three integer arguments formatted into the command text.
        /// </summary>
        public DataTable carregarRoomList(int idVenda, int idHotel, int enviados)
        {
            string sql = "exec Room_List_Eventos {0}, {1}, {2}";
            sql = string.Format(sql, idVenda, idHotel, enviados);

            return executaQuerySql(sql, true);
        }

        public DataTable carregarroom_List_Eventos_marcados(string ids)
        {
            // Single quotes in ids are doubled so the whole list stays inside one quoted SQL
            // string; a null ids formats as an empty string.
            string sql = "exec room_List_Eventos_marcados '{0}' ";
            sql = string.Format(sql, ids?.Replace("'", "''"));

            return executaQuerySql(sql, false);
        }

        public DataTable carregarTransferEvento(int idEvento)
        {
            // Runs Transfer_Eventos for the given event and returns its rows.
            string sql = "exec Transfer_Eventos {0}";
            sql = string.Format(sql, idEvento);

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Checks, in order, that check-out is not before check-in, that the two dates differ, and
        /// that both fall within the event's start and end dates inclusive. The first failed check
        /// throws a message starting with "#".
        /// </summary>
        public void validaDataEvento(DateTime dataChegada, DateTime dataSaida, int idEvento)
        {
            List<Dictionary<string, string>> retorno = new List<Dictionary<string, string>>();
            if (!funcoes.ValidacaoEntreDatas(dataChegada, dataSaida))
            {
                throw new Exception("#Data Out é anterior a Data In");
            }

            if (dataChegada == dataSaida)
                throw new Exception("#Data In não pode ser igula a Data Out");

            // Only the first row returned for the event is used, so the event must exist in
            // Pacotes.
            retorno = pegaDataEvento(idEvento);

            if (dataChegada < Convert.ToDateTime(retorno[0]["dtinicio"]) || dataChegada > Convert.ToDateTime(retorno[0]["dtfim"]))
                throw new Exception("#Data In deve estar entre: " + retorno[0]["dtinicio"] + " - " + retorno[0]["dtfim"] + " ");

            if (dataSaida < Convert.ToDateTime(retorno[0]["dtinicio"]) || dataSaida > Convert.ToDateTime(retorno[0]["dtfim"]))
                throw new Exception("#Data Out deve estar entre: " + retorno[0]["dtinicio"] + " - " + retorno[0]["dtfim"] + " ");
        }

        public List<Dictionary<string, string>> pegaDataEvento(int idEvento)
        {
            // Events are read from Pacotes, with the event id matched against idPacote.
            string sql = $"select dtinicio, dtfim from Pacotes where idPacote = {idEvento}";

            return executaQuerySqlList(sql, false);

        }

        public DataTable importaLocalizadorEmLote()
        {
            // The left join with the null test keeps only reservations that have no VendaMes row,
            // and top(1) with ascending order returns the lowest such importer number.
            string sql = @"
                    select	top(1) r.nimportdorvenda
                    from 	reservas r
                            left join VendaMes vm on vm.nImportadorVenda = r.nimportdorvenda
                    where 	vm.nImportadorVenda is null
                    ORDER BY r.nimportdorvenda asc
                    ";

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// QualPessoa "1" sets the batch on an item row by iditem and "2" on a pax row by
        /// idvendapax; an id of "0" selects neither update. Both values have their quotes doubled.
        /// </summary>
        public void UpdateLoteNfe(string LoteNfe, string QualPessoa, string id)
        {
            string sql = "";

            if (id != "0" && QualPessoa == "1")
            {
                sql = @"UPDATE vendaitens SET LoteNfe = '{0}'  
                           WHERE iditem = '{1}'";
            }
            else if (id != "0" && QualPessoa == "2")
            {
                sql = @"UPDATE vendapax SET LoteNfe = '{0}'  
                           WHERE idvendapax = '{1}'";
            }
            sql = string.Format(sql, LoteNfe?.Replace("'", "''"), id?.Replace("'", "''"));

            executaQuerySql(sql, false);
        }

        public List<Dictionary<string, string>> AutoCompleteVendaFatura(string idVenda)
        {
            string idVendaSeguro = idVenda?.Replace("'", "''");
            // Combines sales matched exactly by id that have no invoice number, and invoices whose
            // number contains the typed text. Both halves keep only nSituacao 0 rows not yet in
            // DocumentosLegais. UNION drops duplicate labels, and the result is sorted by label.
            string sql = @"
                SELECT  idVenda label
                FROM    vendaMes vm
                        LEFT JOIN DocumentosLegais dl on dl.vendaFatura = vm.IDVENDA
                where   idvenda     = '" + idVendaSeguro + @"'          AND 
                        (nrfatura    IS NULL OR nrfatura   = 0) AND
                        nSituacao   = 0                         AND
                        dl.vendaFatura IS NULL

                union

                SELECT  nrfatura label
                FROM    vendaMes  vm
                        LEFT JOIN DocumentosLegais dl on dl.vendaFatura = vm.nrfatura
                where   nrfatura    like '%" + idVendaSeguro + @"%'  AND
                        nSituacao   = 0                 AND
                        dl.vendaFatura IS NULL
                order by label
            ";

            return executaQuerySqlList(sql, true);


        }

    }

}
