using System;
using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// A sale (header) as the API returns it and the integrations build it: the columns of
    /// vendames they use, with its items, passengers and payments.
    /// </summary>
    public class VendasEmissivo
    {
        /// <summary>
        /// These two dates are nullable, so an unset date stays null; the non-nullable dates below
        /// read as DateTime.MinValue when never set.
        /// </summary>
        public DateTime? dDataConferenciaFP { get; set; }
        public DateTime? dDataContabil { get; set; }
        public DateTime dDataEmissao { get; set; }
        public string dsAlterou { get; set; }
        public string dsAutorizouPrejuizo { get; set; }
        public string dsemail { get; set; }
        public string dsEmailSolicitante { get; set; }
        public string dsIncluiu { get; set; }
        public string dsLiberouCredito { get; set; }
        public string dsNomePax { get; set; }
        public string dsObsCredito { get; set; }
        public string dsObservacoes1 { get; set; }
        public string dsObservacoes2 { get; set; }
        public string dsObservacoes3 { get; set; }
        public string dsOpcaoPacote { get; set; }
        public string dsSolicitante { get; set; }
        public string dsUsuarioConferioFP { get; set; }
        public DateTime dVencimentoRepasse { get; set; }
        public DateTime dVencimentoUnico { get; set; }
        public int flprospectar { get; set; }
        public int idAgente { get; set; }
        public int idbanco { get; set; }
        public int idCentroCusto { get; set; }
        public int idCliente { get; set; }
        public int idComercial { get; set; }
        public int idEmissor { get; set; }
        public int idEmpresa { get; set; }
        public int idfinanceira { get; set; }
        public int idHotel { get; set; }
        public int idIdioma { get; set; }
        public int idMoeda { get; set; }
        public int idMoedaPacote { get; set; }
        public int idOcupacaoPacote { get; set; }
        public int IdPacote { get; set; }
        public int idPromotor { get; set; }
        public int idTipoQuartoPacote { get; set; }
        public int idTipoTurismo { get; set; }
        public int idUsuario { get; set; }
        public int idVenda { get; set; }
        /// <summary>
        /// None of the lists (ItensVenda, Pagamentos, Pax) has an initializer, so each is null
        /// until set and a caller that iterates must allow for that.
        /// </summary>
        public List<VendaItensEmissivo> ItensVenda { get; set; }
        public decimal nCambio { get; set; }
        public int nDiaVencimento { get; set; }
        public string nImportadorVenda { get; set; }
        /// <summary>
        /// This differs from nImportadorVenda only in case and has another type; they are two
        /// separate properties, so any mapping must use the exact spelling.
        /// </summary>
        public int NIMPORTADORVENDA { get; set; }
        public decimal nPagoCartaoCccf { get; set; }
        public decimal nPagoCartaoLoja { get; set; }
        public decimal nPagoCreditoLoja { get; set; }
        public decimal nPagoDinheiro { get; set; }
        public int nparcelasCredLoja { get; set; }
        public decimal nPerAntecVenda { get; set; }
        public decimal nPerDesconto { get; set; }
        public int nSistema { get; set; }
        public int nSituacao { get; set; }
        /// <summary>
        /// This is null when not set, while nSituacao falls to 0.
        /// </summary>
        public int? nSituacaoProcessada { get; set; }
        public decimal nTotaldaVenda { get; set; }
        public decimal nValorRepasse { get; set; }
        public List<CartoesDaVenda> Pagamentos { get; set; }
        public List<VendaPax> Pax { get; set; }
        public decimal vlValorPacote { get; set; }

        /// <summary>
        /// True when no active sale holds the booking (its locator in NIMPORTADORVENDA) yet, read
        /// in the transaction of itens; false when it was already imported.
        /// </summary>
        public static bool VerificarSeReservaFoiImportada(Seguranca.cVendaItensEmissivo itens, string reserva)
        {
            // True only when ValidarLocalizadorPortal does not find the locator.
            return !itens.ValidarLocalizadorPortal(reserva);
        }
    }
}
