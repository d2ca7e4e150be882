/*
 * Produces HTML grids for entering hotel tariff prices and runs the queries on TarifarioItemHotel.
 * The grid builders read room types from the cTipoQuartos passed in and occupancy kinds from
 * cOcupacaoQuartos. They emit a header row of occupancy labels, then one row per room type with a
 * cell per occupancy. Prices come as zeros, from a DataTable matched by row position, or from a
 * DataTable matched by room type id. The query methods share the SELECT from consulta, append a
 * WHERE clause, and pass their object-typed id arguments through somenteIds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace Seguranca
{
    public class cTarifarioItemHotel : cGeradorSql
    {
        public cTarifarioItemHotel() : base("TarifarioItemHotel") { }

        /// <summary>
        /// Stores a non-null transaction and its connection in the inherited fields; the grid
        /// builders hand _quartos.trasacao, not this field, to cOcupacaoQuartos.
        /// </summary>
        public cTarifarioItemHotel(SqlTransaction ttransacao) : base("TarifarioItemHotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            };
        }

        /// <summary>
        /// With saved prices, builds the prefilled edit grid; dtAlt needs one row per room type, in
        /// the same order.
        /// </summary>
        public string getQuartosXocupacao(cTipoQuartos _quartos, string tipoMoeda, DataTable dtAlt)
        {
            return createQuartosXocupacaoParaEdicao(_quartos, tipoMoeda, dtAlt);
        }

        /// <summary>
        /// Without saved prices, builds the grid with every input set to 0.
        /// </summary>
        public string getQuartosXocupacao(cTipoQuartos _quartos, string tipoMoeda)
        {
            return createQuartosXocupacaoParaInclusao(_quartos, tipoMoeda);
        }


        /// <summary>
        /// Row i of dtAlt supplies the prices of room type i, so dtAlt must have at least as many
        /// rows as listaCadastroTipoQuarto returns, in the same order; fewer rows throw when
        /// indexed.
        /// </summary>
        string createQuartosXocupacaoParaEdicao(cTipoQuartos _quartos, string tipoMoeda, DataTable dtAlt)
        {
            // Receives the transaction held by _quartos, so both reads can share it.
            cOcupacaoQuartos _ocupacaoQuartos = new cOcupacaoQuartos(_quartos.trasacao);

            DataTable dtQuartos = _quartos.listaCadastroTipoQuarto();
            DataTable dtOcupacoes = _ocupacaoQuartos.getTodosRegistros(false);

            string cssLabels = "style=\"font-size:11px;font-weight:bold;\"";
            string cssDivider = "style=\"margin-bottom:10px;\"";

            // The select is emitted with no options; its id and name embed the currency kind, e.g.
            // tipoMoeda "VENDA" gives idMoedaVENDAHotel.
            string selectMoeda = "<div class='col-md-12 row'>\r\n                                <div class=\"col-md-2\">\r\n                                    <span>Moeda " + tipoMoeda + "</span>\r\n                                    <select class=\"form-control moeda\" id=\"idMoeda" + tipoMoeda + "Hotel\" name=\"idMoeda" + tipoMoeda + "Hotel\" required=\"required\"></select>\r\n                                </div>\r\n                              </div><br />";

            string linha1 = "";
            // Occupancy labels are appended to this header only while the first room type is
            // rendered, so with no room types it holds just the QUARTOS label.
            string linha2 = "<div class=\"col-md-12 row\" " + cssDivider + "><div class=\"col-md-1\" " + cssLabels + ">QUARTOS</div>";
            string linhas = "";

            for (int i = 0; i < dtQuartos.Rows.Count; i++)
            {
                linhas += "<div class='col-md-12 row'>";

                linhas += string.Format("<div class=\"col-md-1\" {0} id=\"idQuarto{1}\" >{2}</div>", cssLabels, i, dtQuartos.Rows[i]["dsNome"].ToString().ToUpper());

                for (int j = 0; j < dtOcupacoes.Rows.Count; j++)
                {
                    string descricaoOcupacao = dtOcupacoes.Rows[j]["dsDescricao"].ToString().ToUpper();

                    if (i == 0)
                    {
                        linha2 += " <div class=\"col-md-2\" " + cssLabels + "><span>" + descricaoOcupacao + "</span></div>";
                    }

                    // Stays "0" for any occupancy description outside the six handled below.
                    string vlrCompra = "0";

                    // Descriptions are compared uppercased. tipoMoeda "VENDA" reads an nValorVenda
                    // column and any other value reads the nValorNet column, e.g. DUPLO with "NET"
                    // reads nValorNetDpl.
                    if (descricaoOcupacao == "SINGLE")
                        vlrCompra = (tipoMoeda == "VENDA") ? dtAlt.Rows[i]["nValorVendaSgl"].ToString() : dtAlt.Rows[i]["nValorNetSgl"].ToString();

                    if (descricaoOcupacao == "DUPLO")
                        vlrCompra = (tipoMoeda == "VENDA") ? dtAlt.Rows[i]["nValorVendaDpl"].ToString() : dtAlt.Rows[i]["nValorNetDpl"].ToString();

                    if (descricaoOcupacao == "TRIPLO")
                        vlrCompra = (tipoMoeda == "VENDA") ? dtAlt.Rows[i]["nValorVendaTpl"].ToString() : dtAlt.Rows[i]["nValorNetTpl"].ToString();

                    if (descricaoOcupacao == "QUADRUPLO")
                        vlrCompra = (tipoMoeda == "VENDA") ? dtAlt.Rows[i]["nValorVendaQdp"].ToString() : dtAlt.Rows[i]["nValorNetQdp"].ToString();

                    if (descricaoOcupacao == "QUINTUPLO")
                        vlrCompra = (tipoMoeda == "VENDA") ? dtAlt.Rows[i]["nValorVendaQui"].ToString() : dtAlt.Rows[i]["nValorNetQui"].ToString();

                    if (descricaoOcupacao == "SEXTUPLO")
                        vlrCompra = (tipoMoeda == "VENDA") ? dtAlt.Rows[i]["nValorVendaSex"].ToString() : dtAlt.Rows[i]["nValorNetSex"].ToString();

                    // Id and name are nValor-{moeda}-{OCUPACAO}{room index}, e.g.
                    // "nValor-VENDA-DUPLO0" for the first room; the class nValorVENDADUPLO is
                    // shared by that currency and occupancy across all rooms.
                    linhas += string.Format("<div class='col-md-2'>\r\n                                    <input id='nValor-{0}-{1}{2}' \r\n                                           name='nValor-{3}-{4}{5}'\r\n                                           value='{6}'  \r\n                                           type='text' \r\n                                           class='form-control nValor{7}{8} gws-decimal-2-N'  \r\n                                    autocomplete='off'>\r\n                                </div>", tipoMoeda, descricaoOcupacao, i, tipoMoeda, descricaoOcupacao, i, vlrCompra, tipoMoeda, descricaoOcupacao);
                }

                // An empty col-md-6 pads the row after the occupancy cells before closing it.
                linhas += "<div class='col-md-6'></div></div>";
            }

            linha2 += "<div class=\"col-md-6\"></div></div>";
            string finalDiv = "</div>";

            return linha1 + selectMoeda + linha2 + linhas + finalDiv;
        }


        /// <summary>
        /// Same layout and input ids as the edit grid, but every value is fixed at 0 and no
        /// saved-price table is read.
        /// </summary>
        string createQuartosXocupacaoParaInclusao(cTipoQuartos _quartos, string tipoMoeda)
        {
            cOcupacaoQuartos _ocupacaoQuartos = new cOcupacaoQuartos(_quartos.trasacao);

        
            DataTable dtQuartos = _quartos.listaCadastroTipoQuarto();
            DataTable dtOcupacoes = _ocupacaoQuartos.getTodosRegistros(false);

            string cssLabels = "style=\"font-size:11px;font-weight:bold;\"";
            string cssDivider = "style=\"margin-bottom:10px;\"";

            string selectMoeda = "<div class='col-md-12 row'>\r\n                                <div class=\"col-md-2\">\r\n                                    <span>Moeda " + tipoMoeda + "</span>\r\n                                    <select class=\"form-control moeda\" id=\"idMoeda" + tipoMoeda + "Hotel\" name=\"idMoeda" + tipoMoeda + "Hotel\" required=\"required\"></select>\r\n                                </div>\r\n                              </div><br />";

            string linha1 = "";
            string linha2 = "<div class=\"col-md-12 row\" " + cssDivider + "><div class=\"col-md-1\" " + cssLabels + ">QUARTOS</div>";
            string linhas = "";

            for (int i = 0; i < dtQuartos.Rows.Count; i++)
            {
                linhas += "<div class='col-md-12 row'>";
                linhas += string.Format("<div class=\"col-md-1\" {0} id=\"idQuarto{1}\" >{2}</div>", cssLabels, i, dtQuartos.Rows[i]["dsNome"].ToString().ToUpper());

                for (int j = 0; j < dtOcupacoes.Rows.Count; j++)
                {
                    string descricaoOcupacao = dtOcupacoes.Rows[j]["dsDescricao"].ToString().ToUpper();

                    if (i == 0)
                    {
                        linha2 += " <div class=\"col-md-2\" " + cssLabels + "><span>" + descricaoOcupacao + "</span></div>";
                    }

                    linhas += string.Format("<div class='col-md-2'>\r\n                                    <input id='nValor-{0}-{1}{2}' \r\n                                           name='nValor-{3}-{4}{5}'\r\n                                           value='0'  \r\n                                           type='text' \r\n                                           class='form-control nValor{6}{7} gws-decimal-2-N'  \r\n                                    autocomplete='off'>\r\n                                </div>", tipoMoeda, descricaoOcupacao, i, tipoMoeda, descricaoOcupacao, i, tipoMoeda, descricaoOcupacao);
                }

                linhas += "<div class='col-md-6'></div></div>";

            }

            linha2 += "<div class=\"col-md-6\"></div></div>";
            string finalDiv = "</div>";

            return linha1 + selectMoeda + linha2 + linhas + finalDiv;
        }

        /// <summary>
        /// Builds a grid of checkboxes, each with a label showing the sale price. When dtAlt has
        /// rows, prices come from the row whose idTipoQuarto equals the room type's IdTipoQuarto,
        /// compared as text, with the first match winning. A room type with no match, or a null or
        /// empty dtAlt, shows "0,00". Both sale and net prices are read whatever tipoMoeda is.
        /// </summary>
        public string createQuartosXocupacaoComCheckbox(cTipoQuartos _quartos, string tipoMoeda, DataTable dtAlt = null)
        {

            cOcupacaoQuartos _ocupacaoQuartos = new cOcupacaoQuartos(_quartos.trasacao);

            bool update = false;

            if (dtAlt != null && dtAlt.Rows.Count > 0)
            {
                update = true;
            }

            DataTable dtQuartos = _quartos.listaCadastroTipoQuarto();
            DataTable dtOcupacoes = _ocupacaoQuartos.getTodosRegistros(false);

            string cssLabels = "style=\"font-size:11px;font-weight:bold;\"";
            string cssDivider = "style=\"margin-bottom:10px;\"";
            string linha1 = "";


            // Left empty, so this grid has no currency select.
            string selectMoeda = "";

            string linha2 = "<div class=\"col-md-12 row\" " + cssDivider + ">\r\n                                        " +
                                        "<div class=\"col-md-1\" " + cssLabels + ">QUARTOS</div>";
            string linhas = "";
            string checkBox = "";

            for (int i = 0; i < dtQuartos.Rows.Count; i++)
            {
                linhas += "<div class='col-md-12 row'>";
                linhas += string.Format("<div class=\"col-md-1\" {0} id=\"idQuarto{1}\" >{2}</div>", cssLabels, i, dtQuartos.Rows[i]["dsNome"].ToString().ToUpper());

                for (int j = 0; j < dtOcupacoes.Rows.Count; j++)
                {
                    string descricaoOcupacao = dtOcupacoes.Rows[j]["dsDescricao"].ToString().ToUpper();
                    string vlrCompra = "0,00";
                    string vlrNet = "0,00";


                    // The search does not depend on j, so it finds the same row for every
                    // occupancy of room i.
                    DataRow rowAlt = null;
                    if (update)
                    {
                        foreach (DataRow r in dtAlt.Rows)
                        {
                            if (r["idTipoQuarto"].ToString() == dtQuartos.Rows[i]["IdTipoQuarto"].ToString())
                            {
                                rowAlt = r;
                                break;
                            }
                        }
                    }

                    if (rowAlt != null)
                    {
                        // Occupancy kinds outside these six keep the "0,00" defaults.
                        switch (descricaoOcupacao)
                        {
                            case "SINGLE":
                                vlrCompra = rowAlt["nValorVendaSgl"].ToString();
                                vlrNet = rowAlt["nValorNetSgl"].ToString();
                                break;
                            case "DUPLO":
                                vlrCompra = rowAlt["nValorVendaDpl"].ToString();
                                vlrNet = rowAlt["nValorNetDpl"].ToString();
                                break;
                            case "TRIPLO":
                                vlrCompra = rowAlt["nValorVendaTpl"].ToString();
                                vlrNet = rowAlt["nValorNetTpl"].ToString();
                                break;
                            case "QUADRUPLO":
                                vlrCompra = rowAlt["nValorVendaQdp"].ToString();
                                vlrNet = rowAlt["nValorNetQdp"].ToString();
                                break;
                            case "QUINTUPLO":
                                vlrCompra = rowAlt["nValorVendaQui"].ToString();
                                vlrNet = rowAlt["nValorNetQui"].ToString();
                                break;

                            case "SEXTUPLO":
                                vlrCompra = rowAlt["nValorVendaSex"].ToString();
                                vlrNet = rowAlt["nValorNetSex"].ToString();
                                break;
                        }
                    }


                    if (i == 0)
                    {
                        linha2 += " <div class=\"col-md-2\" " + cssLabels + "><span>" + descricaoOcupacao + "</span></div>";
                    }

                    // The id packs currency, occupancy, room index, sale price with commas turned
                    // into dots, room type id and upper-cased room name. Example: sale price
                    // "150,00" gives "cbxValor-VENDA-DUPLO-0-150.00-3-STANDARD". The net price
                    // goes into data-valorNet unchanged, and name cbxValor-{moeda} groups all
                    // checkboxes of one currency.
                    checkBox = string.Format("<input type=\"checkbox\" \r\n                                         id='cbxValor-{0}-{1}-{2}-{3}-{4}-{5}' \r\n                                         data-valorNet='{6}' \r\n                                         name='cbxValor-{7}' \r\n                                         style=\"margin-right: 2px;\" />", tipoMoeda, descricaoOcupacao, i, vlrCompra.Replace(",", "."), dtQuartos.Rows[i]["IdTipoQuarto"].ToString(), dtQuartos.Rows[i]["dsNome"].ToString().ToUpper(), vlrNet, tipoMoeda);

                    // The label shows the sale price as read, without the comma-to-dot change made
                    // in the checkbox id.
                    linhas += string.Format("<div class='col-md-2' style=\"display: flex;align-items: flex-start;\">\r\n                                    {0}\r\n                                    <label id='cbxValor-{1}-{2}{3}'                                                                                     \r\n                                           class='form-control gws-decimal-2-N' style=\"border: none;\">{4}</label>\r\n                                </div>", checkBox, tipoMoeda, descricaoOcupacao, i, vlrCompra);
                }

                linhas += "</div>";

            }

            linha2 += "<div class=\"col-md-6\"></div>" +
                    "</div>";

            return selectMoeda + linha1 + linha2 + linhas;
        }

        /// <summary>
        /// Shared SELECT with no WHERE; callers append their own filter. Inner joins drop any item
        /// whose tariff, regime, room type or either currency has no matching row.
        /// idMoedaVendaValue and idMoedaNetValue pack id, symbol, conversion factor and culture as
        /// pipe-separated text.
        /// </summary>
        string consulta()
        {
            return @"SELECT
	                    th.idTarifarioItemHotel,
					    th.idTarifario,
                        th.idSeqItensHotel,
	                    th.idTipoRegime, rh.dsNome as tipoRegime,
	                    th.idTipoQuarto, tq.dsNome as tipoQuarto,
	                    th.idMoedaVenda, 
                        mVenda.dsNome as moedaVenda,
                        cast(mVenda.IdMoeda as varchar) + '|' + mVenda.dsSimbolo + '|' + mVenda.dsFatorConversao + '|' + mVenda.cultureinfo as idMoedaVendaValue,
	                    th.nValorVendaSgl, 
	                    th.nValorVendaDpl,
	                    th.nValorVendaTpl,
	                    th.nValorVendaQdp,
	                    th.nValorVendaQui,
	                    th.nValorVendaSex,
	                    th.idMoedaNet,
                        mNet.dsNome as moedaNet,
                        cast(mNet.IdMoeda as varchar) + '|' + mNet.dsSimbolo + '|' + mNet.dsFatorConversao + '|' + mNet.cultureinfo as idMoedaNetValue,
	                    th.nValorNetSgl,
	                    th.nValorNetDpl,
	                    th.nValorNetTpl,
	                    th.nValorNetQdp,
	                    th.nValorNetQui,
	                    th.nValorNetSex
                    FROM
	                    TarifarioItemHotel th
                    JOIN Tarifario t on t.idTarifario = th.idTarifario    
                    JOIN RegimeHotel rh on rh.IdRegimeHotel = th.idTipoRegime
                    JOIN TipoQuartos tq on tq.IdTipoQuarto = th.idTipoQuarto
                    JOIN Moedas mVenda on mVenda.IdMoeda = th.idMoedaVenda
                    JOIN Moedas mNet on mnet.IdMoeda = th.idMoedaNet";
        }

        /// <summary>
        /// An idSeqItensHotel above zero narrows the result to that one sequence; 0 or less returns
        /// every item of the tariff.
        /// </summary>
        public DataTable listaTodosItensHotel(object idTarifario, int idSeqItensHotel)
        {
            string SQL = consulta() + string.Format(" WHERE th.idTarifario = {0}", somenteIds(idTarifario));

            if (idSeqItensHotel > 0)
            {
                SQL += string.Format(" AND th.idSeqItensHotel = {0}", idSeqItensHotel.ToString());

            }

            return executaQuerySql(SQL);
        }

        /// <summary>
        /// Filters on the service of the parent Tarifario row, which consulta joins as t.
        /// </summary>
        public DataTable listaTodosItensHotelPorServico(object idServico)
        {
            string SQL = consulta() + string.Format(" WHERE t.idServico = {0}", somenteIds(idServico));

            return executaQuerySql(SQL);
        }

        /// <summary>
        /// Keeps items whose tariff sale window contains the given date and that match service,
        /// regime and supplier. The date goes in as a quoted literal with single quotes doubled, so
        /// SQL Server converts the text and its format must be one the server parses.
        /// </summary>
        public DataTable listaTodosItensHotelPorRegime(object idServico, object idTipoRegime, object IDFORNECEDORTARHOTEL, string dtInicialVenda)
        {
            string SQL = consulta() + string.Format(" WHERE  '{0}'  BETWEEN t.dtVendaInicial AND	dtVendaFinal	                                                   \r\n                                                    and t.idServico = {1} \r\n                                                    and th.idTipoRegime = {2} \r\n                                                    and t.idForncedor = {3}", dtInicialVenda?.Replace("'", "''"), somenteIds(idServico), somenteIds(idTipoRegime), somenteIds(IDFORNECEDORTARHOTEL));

            return executaQuerySql(SQL);
        }

        /// <summary>
        /// Returns 0 when the scalar comes back null or as empty text; a DBNull converts to an
        /// empty string and lands here too.
        /// </summary>
        public int listaIdTarifarioItemHotelPorIDQuarto(object idTarifario, object idTipoRegime, object idTipoQuarto)
        {
            var obj = executaEscalar(string.Format(" select tih.idTarifarioItemHotel from TarifarioItemHotel tih\r\n                             where tih.idTarifario = {0}                          \r\n                             and tih.idTipoRegime = {1}\r\n                             and tih.idTipoQuarto = {2};", somenteIds(idTarifario), somenteIds(idTipoRegime), somenteIds(idTipoQuarto)));

            if (obj != null && obj.ToString().Length > 0)
            {
                return Convert.ToInt32(obj.ToString());
            }

            return 0;
        }

        /// <summary>
        /// True when at least one item of the tariff uses the regime.
        /// </summary>
        public bool verificaRegimeCadastrado(object idTarifario, object idTipoRegime)
        {
            var obj = executaEscalar(string.Format(@"
                select top(1) tih.idTipoRegime from TarifarioItemHotel tih where  tih.idTarifario = {0} and tih.idTipoRegime = {1};", somenteIds(idTarifario), somenteIds(idTipoRegime)));

            if (obj != null && obj.ToString().Length > 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Next sequence number is MAX + 1, with ISNULL making a tariff with no items start at 1;
        /// e.g. existing sequences 1, 2 and 4 give 5. Returns 0 only when the scalar is null or
        /// empty.
        /// </summary>
        public int getIdSeqItensHotel(object idTarifario)
        {
            var obj = executaEscalar(string.Format("select ISNULL(MAX(tih.idSeqItensHotel),0)+1 as idSeqItensHotel from TarifarioItemHotel tih where tih.idTarifario = {0};", somenteIds(idTarifario)));


            if (obj != null && obj.ToString().Length > 0)
            {
                return Convert.ToInt32(obj);
            }

            return 0;
        }

        /// <summary>
        /// Digits and commas pass, a minus only at the start or right after a comma; the object 42
        /// becomes "42" and "7;8" becomes "78".
        /// </summary>
        private static string somenteIds(object valor)
        {
            var texto = Convert.ToString(valor, CultureInfo.InvariantCulture) ?? "";
            var resultado = new StringBuilder();

            foreach (var c in texto)
            {
                if (char.IsDigit(c) || c == ',')
                    resultado.Append(c);
                else if (c == '-' && (resultado.Length == 0 || resultado[resultado.Length - 1] == ','))
                    resultado.Append(c);
            }

            return resultado.ToString();
        }
    }
}
