using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace API.Model
{
    public static partial class InfoTravel
    {

        private static string PegarLocalizadorServico(Booking servico)
        {
            // Returns null when the booking has no SUPPLIER_EXT locator.
            return (from x in servico.locators where x.type == "SUPPLIER_EXT" select x.code).FirstOrDefault();
        }

        private static void AdicionarPax(List<Name> PAXS, VendaItensEmissivo item, string TipoServico)
        {
            string BuscarBilhete(List<Locator> localizador)
            {
                return (from z in localizador where z.type == "TICKET" select z.code).FirstOrDefault();
            }


            VendaPax paxClient = new VendaPax();
            int seq = 1;
            item.PAX = new List<VendaPax>();
            foreach (Name pax in PAXS)
            {
                paxClient.idVenda = item.IDVENDA;
                paxClient.idSeqItens = item.IDSEQITENS;
                paxClient.idSeqPax = seq;
                paxClient.dsNome = pax.firstName;
                paxClient.dsSobrenome = pax.lastName;
                paxClient.dsTipoPax = pax.type;
                paxClient.nimportadorvenda = item.NIMPORTADORVENDA;
                paxClient.dsBilheteLocInicial = item.DSLOCALIZADORHOTEL;
                // Air passengers take the ticket from their own locators, which may be null; other
                // services reuse the item's hotel locator.
                paxClient.dsBilheteLocInicial = TipoServico == "AEREO" ? BuscarBilhete(pax.locators) : item.DSLOCALIZADORHOTEL;
                item.PAX.Add(paxClient);
                // A fresh instance is needed so each list entry is a separate passenger.
                paxClient = new VendaPax();
                seq++;
            }
        }

        private static string MontaTrechosAereo(List<Flight> voos)
        {


            string TrechosString = "";
            foreach (Flight voo in voos)
            {
                foreach (Segment segmento in voo.segments)
                {
                    TrechosString += $"{segmento.origin} / {segmento.destination} / ";
                }
            }

            // Digits and hyphens are stripped from the route text.
            TrechosString = Regex.Replace(TrechosString, @"[\d-]", string.Empty);

            // Over 103 characters is cut to 100; otherwise the trailing " / " is dropped, e.g.
            // "GRU / LIS / " becomes "GRU / LIS".
            if (TrechosString.Length > 103)
            {
                return TrechosString.Substring(0, 100);
            }
            return TrechosString.Substring(0, TrechosString.Length - 3);
        }

        private static decimal CalcularPercentualIRRF(decimal IRRF, decimal TotalNet)
        {
            // IRRF 15 on net 1000 gives 1.50. A zero net throws DivideByZeroException.
            return Math.Round((IRRF / TotalNet) * 100, 2);
        }
    }
}
