/*
 * Fills an airline sale item from a template item by copying supplier, service, itinerary,
 * currency and payment fields. It then numbers the item from a shared counter and hands it to
 * AdicionarPax together with the passenger list.
 */
using Newtonsoft.Json;
using Seguranca;
using System.Collections.Generic;

namespace API.Model
{
    public static partial class InfoTravel
    {
        private static VendaItensEmissivo AdicionarItemINF(VendaItensEmissivo _Aereos, VendaItensEmissivo aereos, ref int sequenciaItens, List<Name> paxs)
        {
            // Pre-increment through ref advances the caller's counter too. For example, a counter
            // of 4 gives this item 5 and leaves the caller holding 5.
            aereos.IDSEQITENS = ++sequenciaItens;
            aereos.DVENCIMENTOFORNECEDOR = _Aereos.DVENCIMENTOFORNECEDOR;
            aereos.IDFORNECEDOR = _Aereos.IDFORNECEDOR;
            aereos.IDSERVICO = _Aereos.IDSERVICO;
            aereos.IDPRESTADOR = _Aereos.IDPRESTADOR;
            aereos.DSNOMEPRESTADOR = _Aereos.DSNOMEPRESTADOR;
            aereos.DSLOCALIZADORHOTEL = _Aereos.DSLOCALIZADORHOTEL;

            aereos.DDATAEMISSAOITEM = _Aereos.DDATAEMISSAOITEM;
            aereos.DSORIGEM = _Aereos.DSORIGEM;
            aereos.DSDESTINOS = _Aereos.DSDESTINOS;
            aereos.DSDESCRICAO1 = _Aereos.DSDESCRICAO1;

            // Both currencies and both exchange rates come from the template, so values on the new
            // item use the same rates.
            aereos.IDMOEDA = _Aereos.IDMOEDA;
            aereos.IDMOEDACOB = _Aereos.IDMOEDACOB;
            aereos.NCAMBIOCLIENTE = _Aereos.NCAMBIOCLIENTE;
            aereos.NCAMBIOFORNECEDOR = _Aereos.NCAMBIOFORNECEDOR;

            aereos.NFORMAPAGAMENTO = _Aereos.NFORMAPAGAMENTO;
            aereos.NFORMALANCAMENTO = _Aereos.NFORMALANCAMENTO;
            aereos.NIMPORTADORVENDA = _Aereos.NIMPORTADORVENDA;

            // Passengers are attached only after all copied fields are set, with the item tagged
            // "AEREO".
            AdicionarPax(paxs, aereos, "AEREO");

            // Returns the same object that was passed in, now modified.
            return aereos; ;
        }
    }
}
