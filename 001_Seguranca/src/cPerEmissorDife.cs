using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Seguranca
{
    /// <summary>
    /// The issuers' commission percentages (table peremissordife). A row may be narrowed by issuer,
    /// service, supplier, tariff and commission category (an empty column matches any) and starts to
    /// count at dtinicio; the most specific row that fits is the one used.
    /// </summary>
    public class cPerEmissorDife : cGeradorSql
    {
        public cPerEmissorDife() : base("peremissordife") { }
        public cPerEmissorDife(SqlTransaction ttransacao) : base("peremissordife")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>An issuer's commission: percentual applied, the percentage found (peroriginal), markup and amounts.</summary>
        public class DadosComissaoEmissor
        {
            public decimal percentual { get; set; }
            public decimal peroriginal { get; set; }
            public decimal npermkp { get; set; }
            public decimal comissao { get; set; }
            public decimal comissaomo { get; set; }
        }

        /// <summary>
        /// Commission of an emissive item for the issuer, on baseCalculo (the item's profit per unit):
        /// the issuer's percentage for the service and supplier, or, in a package with
        /// flcomissaoporgrupo "1", the package's own commission (vlTipoComissao 1: a percentage;
        /// otherwise an amount shared by the group's passengers). A profit below zero gives none.
        /// </summary>
        public DadosComissaoEmissor CalcularComissaoEmissivo(string idEmissor, decimal baseCalculo, int idServico, int idFornecedor, int idPacote,
            string flcomissaoporgrupo, decimal vlComissao, decimal vlTipoComissao, int qtdPassageirosGrupo, decimal quantidade)
        {
            var dados = new DadosComissaoEmissor();
            if (flcomissaoporgrupo == "1" && idPacote > 0 && vlComissao > 0)
            {
                if (vlTipoComissao == 1)
                {
                    dados.percentual = dados.peroriginal = vlComissao;
                    dados.comissao = baseCalculo > 0 ? Math.Round(baseCalculo * vlComissao / 100, 2) : 0;
                }
                else
                    dados.comissao = Math.Round(qtdPassageirosGrupo > 0 ? vlComissao / qtdPassageirosGrupo : vlComissao, 2);
            }
            else
            {
                dados.percentual = dados.peroriginal = percentualDoEmissor(
                    "(idemissor = @emissor OR idemissor IS NULL) AND (idservico = @servico OR idservico IS NULL) AND (idfornecedor = @fornecedor OR idfornecedor IS NULL)",
                    "idemissor DESC, idservico DESC, idfornecedor DESC", DateTime.Today,
                    new SqlParameter("@emissor", Convert.ToInt32("0" + idEmissor)), new SqlParameter("@servico", idServico), new SqlParameter("@fornecedor", idFornecedor));
                dados.comissao = baseCalculo > 0 ? Math.Round(baseCalculo * dados.percentual / 100, 2) : 0;
            }
            dados.comissaomo = dados.comissao;
            return dados;
        }

        /// <summary>
        /// Commission of a receptive (tariff) item: the percentage of the tariff or commission
        /// category, service and issuer valid on the booking date, over the item total; comissaomo
        /// is the same in the supplier's currency (cambio), npermkp the item's markup over its net.
        /// </summary>
        public DadosComissaoEmissor Calculacomissaotarifario(string idTarifaServico, string idCategoriaComissao, decimal totalItem, decimal totalNet,
            decimal cambio, string idServico, string dataReserva, string tipoVenda, int idEmissor)
        {
            DateTime data;
            if (!DateTime.TryParse(dataReserva, CultureInfo.InvariantCulture, DateTimeStyles.None, out data))
                data = DateTime.Today;
            var dados = new DadosComissaoEmissor();
            dados.peroriginal = percentualDoEmissor(
                "(idtarifaservico = @tarifa OR idtarifaservico IS NULL) AND (idcategoriacomissao = @categoria OR idcategoriacomissao IS NULL) AND (idservico = @servico OR idservico IS NULL) AND (idemissor = @emissor OR idemissor IS NULL)",
                "idtarifaservico DESC, idcategoriacomissao DESC, idservico DESC, idemissor DESC", data,
                new SqlParameter("@tarifa", Convert.ToInt32("0" + idTarifaServico)), new SqlParameter("@categoria", Convert.ToInt32("0" + idCategoriaComissao)),
                new SqlParameter("@servico", Convert.ToInt32("0" + idServico)), new SqlParameter("@emissor", idEmissor));
            dados.percentual = dados.peroriginal;
            dados.npermkp = totalNet > 0 ? Math.Round((totalItem - totalNet) * 100 / totalNet, 4) : 0;
            dados.comissao = Math.Round(totalItem * dados.percentual / 100, 2);
            dados.comissaomo = cambio > 0 ? Math.Round(dados.comissao / cambio, 2) : dados.comissao;
            return dados;
        }

        private decimal percentualDoEmissor(string filtro, string especificidade, DateTime data, params SqlParameter[] parametros)
        {
            var todos = new SqlParameter[parametros.Length + 1];
            parametros.CopyTo(todos, 0);
            todos[parametros.Length] = new SqlParameter("@data", data.Date);
            DataTable dt = executaQuerySql("SELECT TOP 1 nPercentual FROM peremissordife WHERE " + filtro +
                " AND (dtinicio IS NULL OR dtinicio <= @data) ORDER BY " + especificidade + ", dtinicio DESC", false, todos);
            return dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[0][0]);
        }
    }
}
