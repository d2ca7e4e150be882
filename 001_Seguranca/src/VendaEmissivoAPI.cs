using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Seguranca
{
    /// <summary>
    /// Sale payload exchanged through the web API. Atributo marks codVenda as the primary key and
    /// the id members as foreign keys. Items, passengers and payments travel as nested lists.
    /// Numeric members not supplied stay 0.
    /// </summary>
    public class VendaEmissivoAPI
    {
        [Atributo(IsPk = true)]
        public int codVenda { get; set; }
        /// <summary>
        /// idVenda has no Atributo, so codVenda, not this member, is the marked key.
        /// </summary>
        public int idVenda { get; set; }
        [Atributo(IsFk = true)]
        public int idAgente { get; set; }
        [Atributo(IsFk = true)]
        public int idbanco { get; set; }
        [Atributo(IsFk = true)]
        public int idCartaoTerceiro { get; set; }
        [Atributo(IsFk = true)]
        public int idCentroCusto { get; set; }
        [Atributo(IsFk = true)]
        public int idchegadaitem { get; set; }
        [Atributo(IsFk = true)]
        public int idCliente { get; set; }
        [Atributo(IsFk = true)]
        public int idComercial { get; set; }
        [Atributo(IsFk = true)]
        public int idEmissor { get; set; }
        [Atributo(IsFk = true)]
        public int idEmpresa { get; set; }
        [Atributo(IsFk = true)]
        public int idfinanceira { get; set; }
        [Atributo(IsFk = true)]
        public int idHotel { get; set; }
        [Atributo(IsFk = true)]
        public int idIdioma { get; set; }
        [Atributo(IsFk = true)]
        public int idLancamentoItem { get; set; }
        [Atributo(IsFk = true)]
        public int idLocalChegada { get; set; }
        [Atributo(IsFk = true)]
        public int idLocalSaida { get; set; }
        [Atributo(IsFk = true)]
        public int idMoeda { get; set; }
        [Atributo(IsFk = true)]
        public int IdPacote { get; set; }
        [Atributo(IsFk = true)]
        public int idPromotor { get; set; }
        [Atributo(IsFk = true)]
        public int idsaidaitem { get; set; }
        [Atributo(IsFk = true)]
        public int idTipoQuarto { get; set; }
        [Atributo(IsFk = true)]
        public int idTipoReserva { get; set; }
        [Atributo(IsFk = true)]
        public int idTipoTurismo { get; set; }
        [Atributo(IsFk = true)]
        public int idTransporteChegada { get; set; }
        [Atributo(IsFk = true)]
        public int idTransporteSaida { get; set; }
        
        public string aeroportoChegadaVenda { get; set; }
        public string aeroportoSaidaVenda { get; set; }
        /// <summary>
        /// Nullable dates tell "not set" apart from a value. The non-nullable ones (dDataEmissao,
        /// dDataPagamentoEmissor, dVencimentoRepasse, dVencimentoUnico) hold DateTime.MinValue when
        /// not supplied.
        /// </summary>
        public DateTime? dDataChegada { get; set; }
        public DateTime? dDataConferenciaFP { get; set; }
        public DateTime? dDataContabil { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dDataPagamentoEmissor { get; set; }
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
        public int nContaRecDinheiro { get; set; }
        public decimal nCreditoAutorizado { get; set; }
        public decimal nDescontoAutorizado { get; set; }
        public string nFileCliente { get; set; }
        /// <summary>
        /// A string. Compare the int NIMPORTADORVENDA, whose name differs only in letter case. Code
        /// that matches JSON names without regard to case can mix the two up.
        /// </summary>
        public string nImportadorVenda { get; set; }
        public int nMidade { get; set; }
        public int nNotaFiscal { get; set; }
        public int nNumeroNF { get; set; }
        public decimal nPagoCartaoCccf { get; set; }
        public decimal nPagoCartaoLoja{ get; set; }
        public decimal nPagoCartaoLojaMo{ get; set; }
        public decimal nPagoChequesPre{ get; set; }
        public decimal nPagoCreditoLoja{ get; set; }
        public decimal nPagoDinheiro{ get; set; }
        public decimal nPagoDinheiroMoeda{ get; set; }
        public decimal nPagoFinanceira{ get; set; }
        public int nParcelasCartaoTerceiro{ get; set; }
        public int nparcelasCredLoja{ get; set; }
        public decimal nPerAntecVenda{ get; set; }
        public int nProcessaPrejuizo   { get; set; }
        public int nrfatura  { get; set; }
        public int nrfaturabonus { get; set; }
        public int nSistema { get; set; }
        public int nsituaca_bkp { get; set; }
        public int nSituacao { get; set; }
        public int nSituacaoProcessada{ get; set; }
        public decimal nTotalAntecCCEmpresa{ get; set; }
        public decimal nTotaldaVenda{ get; set; }
        public decimal nTotalTaxasCCEmpresa{ get; set; }
        public decimal nValorImposto{ get; set; }
        public decimal nValorIRRF{ get; set; }
        public decimal nValorNetQuarto{ get; set; }
        public decimal nValorQuarto{ get; set; }
        public decimal nValorRepasse{ get; set; }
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

        public decimal vlValorPacote { get; set; }
        public int idOcupacaoPacote { get; set; }
        public int idTipoQuartoPacote { get; set; }
        public int idMoedaPacote { get; set; }
        public string dsOpcaoPacote { get; set; }
        public int flprospectar { get; set; }
        public int idLeadsPdvGeral { get; set; }

        /// <summary>
        /// An int, separate from the string nImportadorVenda. Set and read each one on its own.
        /// </summary>
        public int NIMPORTADORVENDA { get; set; }

        /// <summary>
        /// These lists are null until assigned, so a missing list and an empty list are different
        /// states. Check for null before iterating.
        /// </summary>
        public List<cVendaItensEmissivo> ItensVenda { get; set; }
        public List<cVendaPax> Pax { get; set; }
        public List<cCartoesDaVenda> Pagamentos { get; set; }
        public string erro { get; set; }

    }
}
