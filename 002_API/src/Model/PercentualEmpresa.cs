using System;
using System.Data;
using Seguranca;

namespace API.Model
{
    /// <summary>The company's commission rules for an imported item.</summary>
    public static class PercentualEmpresa
    {
        /// <summary>
        /// The pass-on (repasse) percentage of an item of a sale: the one registered for the
        /// sale's client, company, and the item's supplier and service
        /// (cPerRepasse.getSugestaoPercentualComissaoRepasse), else percentualPadrao; never more
        /// than the company's own commission on the fare (NCOMISSAOEMPRESA over NTARIFA), and 0
        /// for an item without fare. Rounded to 4 places.
        /// </summary>
        public static decimal CalcularComissaoRepasse(VendaItensEmissivo item, VendasEmissivo venda, decimal percentualPadrao)
        {
            if (item.NTARIFA <= 0)
                return 0;

            decimal percentual = percentualPadrao;
            using (cPerRepasse repasse = new cPerRepasse())
            {
                DataTable dt = repasse.getSugestaoPercentualComissaoRepasse(repasse.trasacao, item.IDFORNECEDOR.ToString(), item.IDSERVICO.ToString(),
                    venda.idEmpresa.ToString(), venda.idCliente.ToString());
                if (dt.Rows.Count > 0 && dt.Columns.Contains("PerRepasse") && dt.Rows[0]["PerRepasse"] != DBNull.Value
                    && Convert.ToDecimal(dt.Rows[0]["PerRepasse"]) > 0)
                    percentual = Convert.ToDecimal(dt.Rows[0]["PerRepasse"]);
            }

            decimal comissaoEmpresa = item.NCOMISSAOEMPRESA * 100 / item.NTARIFA;
            if (percentual > comissaoEmpresa)
                percentual = comissaoEmpresa;
            return percentual < 0 ? 0 : Math.Round(percentual, 4);
        }
    }
}
