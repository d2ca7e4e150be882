using System;
using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// An item of a sale (vendaitens) as the API returns it and the integrations build it, with
    /// its passengers (PAX).
    /// </summary>
    public class VendaItensEmissivo
    {
        /// <summary>
        /// Many amounts come in families that share a stem: the plain field plus an MO variant and,
        /// for some, a COB variant (NTARIFA, NTARIFACOB, NTARIFAMO).
        /// </summary>
        public decimal COLCHAO { get; set; }
        public decimal COLCHAOMO { get; set; }
        /// <summary>
        /// DateTime fields can't be null. An unset one holds DateTime.MinValue, and that is what a
        /// reader or a database write sees.
        /// </summary>
        public DateTime DDATAEMISSAOITEM { get; set; }
        /// <summary>
        /// For air items, CarregarTrecho sets this to the first flight's departure.
        /// </summary>
        public DateTime DDATAIN { get; set; }
        /// <summary>
        /// For air items this is the last flight's departure, not its arrival.
        /// </summary>
        public DateTime DDATAOUT { get; set; }
        public string DSCIAIN { get; set; }
        public string DSCIAOUT { get; set; }
        public string DSCIDADEPRESTADOR { get; set; }
        /// <summary>
        /// For air items this is a copy of DSDESTINOS, set at the same time.
        /// </summary>
        public string DSDESCRICAO1 { get; set; }
        public string DSDESCRICAO2 { get; set; }
        public string DSDESTINOHOTEL { get; set; }
        /// <summary>
        /// For air items this lists each departure code followed by " / ", then the final arrival,
        /// e.g. " GRU /  MIA / GRU".
        /// </summary>
        public string DSDESTINOS { get; set; }
        public string DSFILECLIENTE { get; set; }
        public string DSHORAIN { get; set; }
        public string DSHORAOUT { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSOBSINTERNA { get; set; }
        public string DSORDEMCOMPRA { get; set; }
        /// <summary>
        /// For air items, the first flight's departure airport.
        /// </summary>
        public string DSORIGEM { get; set; }
        public string DSREGIME { get; set; }
        public string DSSERVICO { get; set; }
        public string DSTAXABRL { get; set; }
        public string DSTIPOAPARTAMENTO { get; set; }
        public string DSTIPOPAX { get; set; }
        public DateTime DVENCIMENTOFORNECEDOR { get; set; }
        public DateTime DVENCIMENTOPROMOTOR { get; set; }
        public string ESTADO { get; set; }
        public int IDFORNECEDOR { get; set; }
        public string IDINFOTRAVEL { get; set; }
        public int IDITEM { get; set; }
        public int IDMOEDA { get; set; }
        public int IDMOEDACOB { get; set; }
        public int IDPRESTADOR { get; set; }
        public int IDSEQITENS { get; set; }
        public int IDSERVICO { get; set; }
        public int IDVENDA { get; set; }
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
        public decimal NADICBRINDESMO { get; set; }
        public decimal NADICDESPESA { get; set; }
        public decimal NADICDESPESAMO { get; set; }
        public decimal NADICEXTRAS { get; set; }
        public decimal NADICEXTRASLUCRO { get; set; }
        public decimal NADICEXTRASLUCROMO { get; set; }
        public decimal NADICEXTRASMO { get; set; }
        public decimal NADICLUCRO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        /// <summary>
        /// Passenger counts by type. SepararVendaPorTipoDePax groups air passengers by the codes
        /// ADT, CHD and INF.
        /// </summary>
        public int NADT { get; set; }
        public decimal NBASECOMISSAO { get; set; }
        public decimal NBASECOMISSAOMO { get; set; }
        public decimal NBASEREPASSE { get; set; }
        public decimal NBASEREPASSEMO { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public int NCHD { get; set; }
        public int NCOLO { get; set; }
        public decimal NCOMISSAOEMISSOR { get; set; }
        public decimal NCOMISSAOEMISSORMO { get; set; }
        public decimal NCOMISSAOEMPRESA { get; set; }
        public decimal NCOMISSAOEMPRESACOB { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
        public decimal NCOMISSAONORMAL { get; set; }
        public decimal NCOMISSAONORMALCOB { get; set; }
        public decimal NCOMISSAONORMALMO { get; set; }
        public decimal NCOMISSAONORMALREPASSE { get; set; }
        public decimal NCOMISSAONORMALREPASSEMO { get; set; }
        public decimal NCOMISSAOOVER { get; set; }
        public decimal NCOMISSAOOVERCOB { get; set; }
        public decimal NCOMISSAOOVERMO { get; set; }
        public decimal NCOMISSAOOVERREPASSE { get; set; }
        public decimal NCOMISSAOOVERREPASSEMO { get; set; }
        public decimal NCOMISSAOPROMOTOR { get; set; }
        public decimal NCOMISSAOPROMOTORMO { get; set; }
        public decimal NCOMISSAOREMARCREPASSE { get; set; }
        public decimal NCOMISSAOREMARCREPASSEMO { get; set; }
        public decimal NCOMISSAOREPASSE { get; set; }
        public decimal NCOMISSAOREPASSEMO { get; set; }
        public decimal NDEFLATOR { get; set; }
        public decimal NDEFLATORREPASSE { get; set; }
        public decimal NDIFERENCACAMBIOMO { get; set; }
        public decimal NETCLIENTE { get; set; }
        public decimal NETCLIENTEMO { get; set; }
        public int NFORMALANCAMENTO { get; set; }
        public int NFORMAPAGAMENTO { get; set; }
        public string NIMPORTADORVENDA { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        public decimal NMARKUP { get; set; }
        public int NNOITES { get; set; }
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal NPAGODIRETO { get; set; }
        public decimal NPAGODIRETOCOB { get; set; }
        public decimal NPAGODIRETOMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public int NPAX { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NPERDESCONTO { get; set; }
        public decimal NPERIOF { get; set; }
        public decimal NPERIRRF { get; set; }
        public decimal NPEROVER { get; set; }
        public decimal NPEROVER2 { get; set; }
        public decimal NPEROVERREPASSE { get; set; }
        public decimal NPEROVERREPASSE2 { get; set; }
        public decimal NPERPROMOTOR { get; set; }
        public decimal NPERTAXACCCF { get; set; }
        public int NQUANTIDADE { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFACOB { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETCOB { get; set; }
        public decimal NTARIFANETMO { get; set; }
        public decimal NTAXACCCF { get; set; }
        public decimal NTAXACCCFCOB { get; set; }
        public decimal NTAXACCCFMO { get; set; }
        public decimal NTAXADU { get; set; }
        public decimal NTAXADUCOB { get; set; }
        public decimal NTAXADUMO { get; set; }
        public decimal NTAXAEMBARQUE { get; set; }
        public decimal NTAXAEMBARQUECOB { get; set; }
        public decimal NTAXAEMBARQUEMO { get; set; }
        public decimal NTAXAPROVISAO { get; set; }
        public decimal NTAXAPROVISAOMO { get; set; }
        public decimal NTOTALDESCONTO { get; set; }
        public decimal NTOTALDESCONTOMO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NTOTALREPASSE { get; set; }
        public decimal NTOTALREPASSEMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORIOF { get; set; }
        public decimal NVALORIOFMO { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public string PAIS { get; set; }
        /// <summary>
        /// There is no initializer, so this is null until the API or an integration sets it, and
        /// iterating an unfilled item throws.
        /// </summary>
        public List<VendaPax> PAX { get; set; }
        public decimal SEATFEE { get; set; }
        public decimal TAXAMARKUP { get; set; }
        public string WOOBAID { get; set; }

        /// <summary>
        /// The IDITEM of the sale's item with this sequence, read in the transaction of pax (so an
        /// item just written in it is found); 0 when there is none.
        /// </summary>
        public static int BuscarIdItem(Seguranca.cVendaPax pax, int idVenda, int idSeqItens)
        {
            // pax.trasacao must still be open when this runs, since the lookup goes through it.
            return new Seguranca.cVendaItensEmissivo(pax.trasacao).BuscarIdItem(idVenda, idSeqItens);
        }
    }
}
