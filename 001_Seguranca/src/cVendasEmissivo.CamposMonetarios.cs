using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;
using System.Web;
using System.Resources;
using System.Windows;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Builds one item's totals from its row. Every column read here must be non-null, because
        /// Convert.ToDecimal and Convert.ToInt32 throw on DBNull.
        /// </summary>
        public CamposTotalItemEmissivo CalculaCampoTotalItem(DataRow drItem, decimal NRAVMO, decimal NCOMISSAOREPASSEMO)
        {
            CamposTotalItemEmissivo camposTotalItemEmissivo = new CamposTotalItemEmissivo();

            // Mode "0": components are summed in original currency, then converted through
            // calculacambio with the currency factor and the supplier rate, then rounded to 2
            // decimals.
            if (drItem["NFORMALANCAMENTO"].ToString() == "0")
            {
                camposTotalItemEmissivo.NTOTALITEMMO = Convert.ToDecimal(drItem["NTARIFAMO"]) + Convert.ToDecimal(drItem["NTAXADUMO"]) + 
                                                        Convert.ToDecimal(drItem["NTAXAEMBARQUEMO"]) + Convert.ToDecimal(drItem["NSEGUROSMO"]) + 
                                                        Convert.ToDecimal(drItem["NOUTRASTAXASMO"]) + NRAVMO - Convert.ToDecimal(drItem["NVALORDESCONTOMO"]);
                camposTotalItemEmissivo.NTOTALITEM = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NTOTALITEMMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);

                camposTotalItemEmissivo.NOUTROSMO = Convert.ToDecimal(drItem["NADICLUCROMO"]) + Convert.ToDecimal(drItem["NADICDESPESAMO"]) + Convert.ToDecimal(drItem["NDIFERENCACAMBIOMO"])
                                                    + Convert.ToDecimal(drItem["NADICBONUSMO"]) + Convert.ToDecimal(drItem["NADICBRINDESMO"]) + Convert.ToDecimal(drItem["NADICEXTRASLUCROMO"]);
                camposTotalItemEmissivo.NOUTROS = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NOUTROSMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);
                camposTotalItemEmissivo.NVALORIRRFMO = Convert.ToDecimal(drItem["NVALORIRRFMO"]);
                camposTotalItemEmissivo.NVALORIRRF = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NVALORIRRFMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);
                camposTotalItemEmissivo.NVALORIOFMO = Convert.ToDecimal(drItem["NVALORIOFMO"]);
                camposTotalItemEmissivo.NVALORIOF = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NVALORIOFMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);
            }
            else
            {
                // In this mode only the fare is converted. The other components are added as
                // stored, and the local totals below copy the original-currency ones.
                decimal valorTarifaConvertido = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), Convert.ToDecimal(drItem["NTARIFAMO"]), Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);

                camposTotalItemEmissivo.NTOTALITEMMO = valorTarifaConvertido + Convert.ToDecimal(drItem["NTAXADUMO"]) +
                                                       Convert.ToDecimal(drItem["NTAXAEMBARQUEMO"]) + Convert.ToDecimal(drItem["NSEGUROSMO"]) +
                                                       Convert.ToDecimal(drItem["NOUTRASTAXASMO"]) + NRAVMO - Convert.ToDecimal(drItem["NVALORDESCONTOMO"]);
                camposTotalItemEmissivo.NTOTALITEM = camposTotalItemEmissivo.NTOTALITEMMO;

                camposTotalItemEmissivo.NOUTROSMO = Convert.ToDecimal(drItem["NADICLUCROMO"]) + Convert.ToDecimal(drItem["NADICDESPESAMO"]) + Convert.ToDecimal(drItem["NDIFERENCACAMBIOMO"])
                                                                        + Convert.ToDecimal(drItem["NADICBONUSMO"]) + Convert.ToDecimal(drItem["NADICBRINDESMO"]) + Convert.ToDecimal(drItem["NADICEXTRASLUCROMO"]);
                camposTotalItemEmissivo.NOUTROS = camposTotalItemEmissivo.NOUTROSMO;
                camposTotalItemEmissivo.NVALORIRRFMO = Convert.ToDecimal(drItem["NVALORIRRFMO"]);
                camposTotalItemEmissivo.NVALORIOFMO = Convert.ToDecimal(drItem["NVALORIOFMO"]);
                camposTotalItemEmissivo.NVALORIRRF = Convert.ToDecimal(drItem["NVALORIRRFMO"]);
                camposTotalItemEmissivo.NVALORIOF = Convert.ToDecimal(drItem["NVALORIOFMO"]);
            }
            
            camposTotalItemEmissivo.NPAX = Convert.ToInt32(drItem["NPAX"]);
            camposTotalItemEmissivo.NNOITES = Convert.ToInt32(drItem["NNOITES"]);
            // Zero nights count as one, so items without nights are not wiped out by the
            // multiplication. NPAX has no such guard: with zero pax only the extras and taxes
            // remain.
            if (camposTotalItemEmissivo.NNOITES == 0)
            {
                camposTotalItemEmissivo.NNOITES = 1;
            }
            //multiplica os campos monetários pelo número de noites e de pax
            camposTotalItemEmissivo.NTOTALITEM *= camposTotalItemEmissivo.NNOITES;
            camposTotalItemEmissivo.NTOTALITEM *= camposTotalItemEmissivo.NPAX;
            camposTotalItemEmissivo.NTOTALITEMMO *= camposTotalItemEmissivo.NNOITES;
            camposTotalItemEmissivo.NTOTALITEMMO *= camposTotalItemEmissivo.NPAX;

            // Extras, IRRF and IOF are added after the nights and passenger multiplication, so
            // they count once per item. Example: base 120, 3 nights, 2 pax and extras 10 give 120
            // × 6 + 10 = 730.
            camposTotalItemEmissivo.NTOTALITEMMO += camposTotalItemEmissivo.NOUTROSMO;
            camposTotalItemEmissivo.NTOTALITEM += camposTotalItemEmissivo.NOUTROS;

            camposTotalItemEmissivo.NTOTALITEMMO += camposTotalItemEmissivo.NVALORIRRFMO;
            camposTotalItemEmissivo.NTOTALITEMMO += camposTotalItemEmissivo.NVALORIOFMO;
            camposTotalItemEmissivo.NTOTALITEM += camposTotalItemEmissivo.NVALORIRRF;
            camposTotalItemEmissivo.NTOTALITEM += camposTotalItemEmissivo.NVALORIOF;

            // The commission passed on is per night and per passenger, so it is scaled the same
            // way before it is subtracted. Example: total 730 with commission 5, 3 nights and 2
            // pax gives 730 − 30 = 700.
            camposTotalItemEmissivo.NETCLIENTEMO = camposTotalItemEmissivo.NTOTALITEMMO - (NCOMISSAOREPASSEMO * camposTotalItemEmissivo.NNOITES * camposTotalItemEmissivo.NPAX);
            camposTotalItemEmissivo.NETCLIENTE = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NETCLIENTEMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);

            // Payment split: if only the direct payment is set, the whole new total goes to
            // direct. If only the other payment is set, it all goes to others. If both are set,
            // others gets the new total minus the stored direct amount. If neither is set,
            // everything goes to others.
            if (Convert.ToDecimal(drItem["NPAGODIRETO"]) != 0.0M && Convert.ToDecimal(drItem["NPAGOOUTROS"]) == 0)
            {
                camposTotalItemEmissivo.NPAGODIRETOMO = camposTotalItemEmissivo.NTOTALITEMMO;
                camposTotalItemEmissivo.NPAGODIRETO = camposTotalItemEmissivo.NTOTALITEM;
            }
            else if (Convert.ToDecimal(drItem["NPAGODIRETO"]) == 0.0M && Convert.ToDecimal(drItem["NPAGOOUTROS"]) != 0)
            {
                camposTotalItemEmissivo.NPAGOOUTROSMO = camposTotalItemEmissivo.NTOTALITEMMO;
                camposTotalItemEmissivo.NPAGOOUTROS = camposTotalItemEmissivo.NTOTALITEM;
            }
            else if (Convert.ToDecimal(drItem["NPAGODIRETO"]) != 0.0M && Convert.ToDecimal(drItem["NPAGOOUTROS"]) != 0.0M)
            {
                camposTotalItemEmissivo.NPAGOOUTROSMO = camposTotalItemEmissivo.NTOTALITEMMO - Convert.ToDecimal(drItem["NPAGODIRETOMO"]);
                camposTotalItemEmissivo.NPAGOOUTROS = camposTotalItemEmissivo.NTOTALITEM - Convert.ToDecimal(drItem["NPAGODIRETO"]);
                camposTotalItemEmissivo.NPAGODIRETOMO = Convert.ToDecimal(drItem["NPAGODIRETOMO"]);
                camposTotalItemEmissivo.NPAGODIRETO = Convert.ToDecimal(drItem["NPAGODIRETO"]);
            }
            else
            {
                camposTotalItemEmissivo.NPAGOOUTROSMO = camposTotalItemEmissivo.NTOTALITEMMO;
                camposTotalItemEmissivo.NPAGOOUTROS = camposTotalItemEmissivo.NTOTALITEM;
            }

            return camposTotalItemEmissivo;
        }

        /// <summary>
        /// Recalculates and rewrites the money fields of a sale's items inside the given
        /// transaction. This happens only while the client has no payments.
        /// </summary>
        public void refazerCalculosCamposMonetariosAntesdeProcessar(SqlTransaction transacao, int idUsuarioSession, int idVenda)
        {
            cVendaItensEmissivo itens = new cVendaItensEmissivo(transacao);
            cContas contas = new cContas(transacao);
            cPagamentosPax pagamentosPax = new cPagamentosPax(transacao);
            cParametros param = new cParametros(transacao);
            itens.addWhere("IDVENDA", idVenda);
            // The join brings each item's currency conversion factor, which the total calculation
            // needs.
            string sqlItens = string.Format(@"Select moe.DSFATORCONVERSAO, i.* from vendaitens i join moedas moe on moe.idmoeda = i.idmoeda where idvenda = {0}", idVenda);
            DataTable dtItens = itens.executaQuerySql(sqlItens, false); //carrego tabela de itens

            // Client payments are read once for the whole sale. Any payment already made leaves
            // every item's stored values untouched.
            decimal Pagamentos = contas.getPagamentosCliente(idVenda, 0, 1);
            bool cleanupdate = false;

            //parametros
            decimal perextralucro = 0;
            param.addWhere("nmparametro", "perextralucro");
            param.Carregar();
            // perextralucro stays 0 when the parameter row does not exist.
            if (param.temregistro)
            {
                perextralucro = param.getValorAsInt("vlparametro");
            }

            foreach (DataRow dritem in dtItens.Rows)
            {
                // Refund items are skipped and keep their stored values.
                if (dritem["TIPOVENDA"].ToString() != "REEMBOLSO")
                {
                    // The net-client values come first because NRAVMO and NCOMISSAOREPASSEMO feed
                    // the total calculation.
                    CamposNetCliente camposNetCliente = CalculaCampoNetCliente(dritem, perextralucro);
                    pagamentosPax.getPagamentosAoFornecedor(idVenda, Convert.ToInt32(dritem["IDSEQITENS"]));
                    CamposTotalItemEmissivo camposTotalItemEmissivo = CalculaCampoTotalItem(dritem, camposNetCliente.NRAVMO,
                                                                                            camposNetCliente.NCOMISSAOREPASSEMO);
                    itens.AllClean();
                    if (Pagamentos == 0)
                    {
                        itens.addCampo("NRAV", camposNetCliente.NRAV, true);
                        itens.addCampo("NRAVMO", camposNetCliente.NRAVMO, true);
                        itens.addCampo("NCOMISSAOREPASSEMO", camposNetCliente.NCOMISSAOREPASSEMO, true);
                        itens.addCampo("NCOMISSAOREPASSE", camposNetCliente.NCOMISSAOREPASSE, true);
                        itens.addCampo("NTOTALITEM", camposTotalItemEmissivo.NTOTALITEM, true);
                        itens.addCampo("NTOTALITEMMO", camposTotalItemEmissivo.NTOTALITEMMO, true);
                        itens.addCampo("NPAGOOUTROS", camposTotalItemEmissivo.NPAGOOUTROS, true);
                        itens.addCampo("NPAGOOUTROSMO", camposTotalItemEmissivo.NPAGOOUTROSMO, true);
                        itens.addCampo("NPAGODIRETO", camposTotalItemEmissivo.NPAGODIRETO, true);
                        itens.addCampo("NPAGODIRETOMO", camposTotalItemEmissivo.NPAGODIRETOMO, true);
                        cleanupdate = true;
                    }
                    
                    // Since Pagamentos does not change inside the loop, either every non-refund
                    // item is updated or none is.
                    if (cleanupdate)
                    {
                        itens.addWhere("IDITEM", dritem["IDITEM"]);
                        itens.Update(idUsuarioSession);
                    }
                }
            }
        }
    }
}
