using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The card rates (table taxasjurosopercc) of the operator that a card's BIN stands for: the
    /// BIN is an active Integrador key whose onasys is the operator.
    /// </summary>
    public class cJuros : cTaxasJurosOperCC
    {
        public cJuros() : base() { }
        public cJuros(SqlTransaction ttransacao) : base(ttransacao) { }

        /// <summary>
        /// Loads the single-instalment rates of the BIN's operator; temregistro is false when the
        /// BIN has no operator or the operator no rate for one instalment.
        /// </summary>
        public void BuscarByParametros(string cardBin)
        {
            object operadora = executaEscalar("SELECT TOP 1 onasys FROM Integrador WHERE dsChave = @bin AND flativo = 1 ORDER BY idIntegrador",
                false, new SqlParameter("@bin", cardBin ?? ""));
            temregistro = false;
            if (operadora == null || operadora == System.DBNull.Value)
                return;
            AllClean();
            addWhere("idoperadora", System.Convert.ToInt32(operadora));
            addWhere("idparcela", 1);
            CarregarObj();
            fechaConexao();
        }
    }
}
