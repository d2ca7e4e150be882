using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Lists sales issued from midnight seven days ago through the end of today whose CRM deal
        /// id or contact id is still 0. Sales in situation 3 (CANCELADA) are left out. Each row
        /// holds idDealBitrix, idContatoBitrix and idVenda.
        /// </summary>
        public List<Dictionary<string, object>> ConsultaVendasSemBitrix()
        {
            StringBuilder strSql = new StringBuilder();
            // The window is half-open on date boundaries. If today's date is D, rows from D-7
            // 00:00 up to but excluding D+1 00:00 match, so eight calendar days including today.
            strSql.Append($@"
                              
                            SELECT idDealBitrix, idContatoBitrix, idVenda
                            FROM vendames
                                 WHERE (ddataemissao >= DATEADD(DAY, -7, CAST(GETDATE() AS DATE))
                              AND ddataemissao < DATEADD(DAY, 1, CAST(GETDATE() AS DATE)))
                                AND (idDealBitrix = 0 or idContatoBitrix = 0)
                                AND (nSituacao <> 3)
                ");


            return base.executaQuerySqlListDynamic(strSql.ToString(), true, false);

        }

        public class CamposNetFornecedor
        {
            public decimal NCOMISSAOEMPRESAMO;
            public decimal NTOTALNETMO;
            public decimal NTARIFANETMO;
            public decimal NCOMISSAOEMPRESA;
            public decimal NTOTALNET;
            public decimal NTARIFANET;
        }

        public class CamposTotalItemEmissivo
        {
            public decimal NTOTALITEM;
            public decimal NTOTALITEMMO;
            public decimal NADICEXTRASLUCROMO;
            public decimal NADICEXTRASLUCRO;
            public decimal NOUTROSMO;
            public decimal NOUTROS;
            public decimal NVALORIRRFMO;
            public decimal NVALORIRRF;
            public decimal NTARIFA;
            public decimal NTARIFAMO;
            public int NNOITES;
            public int NPAX;
            public decimal NPAGODIRETO;
            public decimal NPAGODIRETOMO;
            public decimal NPAGOOUTROS;
            public decimal NPAGOOUTROSMO;
            public decimal NETCLIENTE;
            public decimal NETCLIENTEMO;
            public decimal NVALORIOFMO;
            public decimal NVALORIOF;
        }

        public class CamposNetCliente
        {
            public decimal NCOMISSAOREPASSEMO;
            public decimal NCOMISSAOREPASSE;
            public decimal NRAVMO;
            public decimal NRAV;
            public decimal NADICEXTRASLUCROMO;
            public decimal NADICEXTRASLUCRO;
        }

        // [RELMANU0;SITUACAO] //
        public static int PROCESSADA = 0;
        public static int RASCUNHO = 1;
        public static int AGUARDANDO_APROVACAO = 2;
        /// <summary>
        /// The query in ConsultaVendasSemBitrix uses the literal 3, so changing this constant does
        /// not change that filter.
        /// </summary>
        public static int CANCELADA = 3;
        // [RELMANU0;SISTEMA] //
        public static int EMISSIVO = 0;
        public static int RECEPTIVO = 1;

        /// <summary>
        /// Static, so one value is shared by every request in the application domain.
        /// </summary>
        public static decimal nPagoCartaoCccfLoja = 0;

        private struct FiltroOrdenacao
        {
            public int ordenacao;
        }

        private struct FiltroPesquisa
        {
            public string tipoFiltro;
            public string textoPesquisa;
            public int localizadorPortais;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a T-SQL quoted literal, e.g. O'Brien
        /// becomes O''Brien. Only quotes change, so % and _ keep their LIKE meaning. Null stays
        /// null and concatenates as empty text.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Maps sort codes 0 to 8 to an ORDER BY clause with a leading space for appending. Any
        /// other code returns "", meaning no ordering.
        /// </summary>
        private static string OrdenacaoPesquisaListagemVendasEmissivo(ref FiltroOrdenacao f)
        {

            switch (f.ordenacao)
            {
                case 0: return " order by  dsSobrenome ";
                case 1: return " order by  dsBilheteLocInicial   ";
                case 2: return " order by  dslocalizadorhotel ";
                case 3: return " order by  FORNECEDOR  ";
                case 4: return " order by  cliente ";
                case 5: return " order by  nImportadorVenda ";
                case 6: return " order by  idvenda asc";
                case 7: return " order by  dDataEmissao asc ";
                // Rows with null nsituacaoprocessada sort as if the value were 1, then by emission
                // date.
                case 8: return " order by  ISNULL(nsituacaoprocessada, 1), dDataEmissao asc ";
            }

            return "";
        }

        /// <summary>
        /// The WHERE fragments of the sales search for a filter type and text, each in the ref
        /// that FiltarListagemDeVendas gives its query: passenger fragments (name, e-ticket,
        /// ticket), item fragments (supplier locator, portal locator), supplier and client; for
        /// "numvenda", vendasPadrao receives the sale number itself.
        /// </summary>
        private static void MontarFiltrosPesquisa(string tipoFiltro, string textoPesquisa, int localizadorPortais,
            ref string filtroPax1, ref string filtroPax2, ref string filtroItens1, ref string filtroPax3,
            ref string filtroFornecedor, ref string filtroCliente, ref string filtroItens2, ref string vendasPadrao)
        {
            FiltroPesquisa f = new FiltroPesquisa { tipoFiltro = tipoFiltro, textoPesquisa = textoPesquisa ?? "", localizadorPortais = localizadorPortais };
            FiltroPesquisaListagemVendasEmissivo(ref filtroPax1, ref filtroPax2, ref filtroItens1, ref filtroPax3,
                ref filtroFornecedor, ref filtroCliente, ref filtroItens2, ref vendasPadrao, ref f);
        }

        /// <summary>
        /// Sets only the fragment for the chosen filter type and leaves the others as the caller
        /// passed them. Each fragment starts with " AND ". f is rewritten in place, so the caller
        /// sees the normalised type and text. textoPesquisa must not be null.
        /// </summary>
        private static void FiltroPesquisaListagemVendasEmissivo(
            ref string nomePax,
            ref string ticket,
            ref string localizador,
            ref string bilhete,
            ref string fornecedor,
            ref string cliente,
            ref string localizadorPortal,
            ref string idVenda,
            ref FiltroPesquisa f)
        {
            // An empty sale number falls back to nomesobrenome, which adds no clause because the
            // text is empty.
            if (f.tipoFiltro == "numvenda" && string.IsNullOrEmpty(f.textoPesquisa.ToString()))
            {
                f.tipoFiltro = "nomesobrenome";
            }
            else if (f.tipoFiltro == "nomepax" && f.textoPesquisa.Contains('/'))
            {
                // "Silva / Joao" becomes "Silva/Joao" and matches dsSobrenome 'Silva' with dsNome
                // 'Joao'. Any parts after the second slash are dropped.
                string[] dadosNomePax = f.textoPesquisa.Split('/');
                string sobrenome = dadosNomePax[1];
                string nome = dadosNomePax[0];
                f.textoPesquisa = nome.Trim() + "/" + sobrenome.Trim();
                f.tipoFiltro = "nomesobrenome";
            }

            switch (f.tipoFiltro)
            {
                case "nomesobrenome": nomePax = f.textoPesquisa != "" ? " AND ( ((ISNULL(vp.dsSobrenome,'')+'/'+ISNULL(vp.dsNome,''))='" + EscaparSql(f.textoPesquisa) + "')) " : ""; break;
                case "nomepax": nomePax = f.textoPesquisa != "" ? " AND (vp.dsNome	like '%" + EscaparSql(f.textoPesquisa) + "%' OR vp.dsSobrenome like '%" + EscaparSql(f.textoPesquisa) + "%' ) " : ""; break;
                case "eticket": ticket = f.textoPesquisa != "" ? " AND vp.dsBilheteLocInicial = '" + EscaparSql(f.textoPesquisa) + "'" : ""; break;
                case "localizadordofornecedor":
                    if (f.localizadorPortais == 1)
                    {
                        localizador = " AND vi.dslocalizadorhotel = '" + EscaparSql(f.textoPesquisa.Trim()) + "' ";
                    }
                    else
                    {
                        localizador = " AND vi.dslocalizadorhotel LIKE '%" + EscaparSql(f.textoPesquisa.Trim()) + "%' ";
                    }
                    break;
                // Unlike the name and e-ticket cases, these add a clause even for empty text.
                case "bilhete": bilhete = " AND vp.dsBilheteLocInicial = '" + EscaparSql(f.textoPesquisa.Trim()) + "' "; break;
                case "nomedofornecedor": fornecedor = " AND pe.dsRazao  LIKE '%" + EscaparSql(f.textoPesquisa) + "%' "; break;
                case "nomedocliente": cliente = " AND pe.dsRazao   LIKE '%" + EscaparSql(f.textoPesquisa) + "%' "; break; //nome do cliente
                case "localizadorportal": localizadorPortal = " AND vi.nImportadorVenda  = '" + EscaparSql(f.textoPesquisa) + "' "; break;
                case "numvenda":

                    // Text that is not a number or overflows int yields "0". " 123 " gives "123"
                    // and "12a" gives "0".
                    if (!int.TryParse(f.textoPesquisa.Trim(), out int vendaBuscar))
                    {
                        idVenda = "0";
                    }
                    else
                    {
                        idVenda = vendaBuscar.ToString();
                    }
                    break;
            }
        }

    }
}
