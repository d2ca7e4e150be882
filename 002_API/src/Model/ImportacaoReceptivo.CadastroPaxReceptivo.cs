/*
 * Turns a sale's per-product passenger lists into passenger records. One helper folds a product's
 * pax entries into a dictionary keyed by the internal type code and reports whether the product is
 * private. The other registers the holder for a new sale or reads the stored per-type counts, then
 * inserts numbered placeholder passengers so each type reaches the largest quantity any product
 * asks for. Both use the same mapping: SEN to MI, PRV to ADT, INF to COLO, and null to ADT.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// Entries whose types map to the same key are merged: SEN qty 2 then SEN qty 1 give key MI
        /// with quantidade 3 and three justificativa entries. Returns 0 for an empty list;
        /// otherwise it returns 2 or 1, judged only from the last entry's Tarifario.
        /// </summary>
        private static int MontarDadosDosPaxsDoItem(Produtos _produto,Dictionary<string, Paxs> itemPaxs)
        {
            var retorno = 0;
            string tpPax = "";
            foreach (var somaPax in _produto.Pax)
            {
                Paxs paxsAux = new Paxs();
                tpPax = somaPax.tpPax == "SEN" ? "MI" : somaPax.tpPax == "PRV" ? "ADT" : (somaPax.tpPax == "INF" ? "COLO" : (somaPax.tpPax == null ? "ADT" : somaPax.tpPax));

                if (itemPaxs.ContainsKey(tpPax))
                {
                    itemPaxs[tpPax].quantidade += somaPax.QtdePax;
                    for (int i = 0; i < somaPax.QtdePax; i++)
                    {
                        itemPaxs[tpPax].justificativa.Add(somaPax.Tarifario);
                    }
                }
                else
                {
                    // The new record keeps the incoming type code, while the dictionary key uses
                    // the mapped one.
                    paxsAux.tpPax = somaPax.tpPax;
                    paxsAux.quantidade = somaPax.QtdePax;
                    paxsAux.valor = somaPax.Tarifa;
                    // A zero price wins over type. An ADT key, which includes PRV and null, is
                    // INTEIRA, and any other priced type is MEIA.
                    paxsAux.tipoTarifa =
                        somaPax.Tarifa == 0 ? "FREE" : tpPax == "ADT" ? "INTEIRA" :
                        somaPax.tpPax == "FREE" ? "FREE" : "MEIA";
                    paxsAux.justificativa = new List<string>();
                    for (int i = 0; i < somaPax.QtdePax; i++)
                    {
                        paxsAux.justificativa.Add(somaPax.Tarifario);
                    }

                    itemPaxs.Add(tpPax, paxsAux);
                }
                retorno = somaPax.Tarifario.ToUpper().Contains("PRIVATIVO") || somaPax.Tarifario.ToUpper().Contains("PRIVATIVA") ? 2 : 1;
            }
            return retorno;
        }

        /// <summary>
        /// tpPaxPrincipal is overwritten before use, and both branches return ADT; nmPaxPrincipal
        /// reaches the caller through ref.
        /// </summary>
        private static string CadastrarPaxREceptivo(SqlTransaction transacao, VendaAfiliados venda, List<Produtos> Produtos, int idVenda, cPaxReceptivo paxs, string tpPaxPrincipal, cVendasEmissivo vendas, ref string nmPaxPrincipal)
        {
            Dictionary<string, int> QtdadeAPI = new Dictionary<string, int>
        {
            { "ADT", 0 },
            { "CHD", 0 },
            { "COLO", 0 },
            { "MI", 0 },
            { "RED", 0 },
            { "FREE", 0 },
        };
            var PaxAPI = new List<Dictionary<string, dynamic>>();

            // OS zero means a new sale: the holder is inserted as the principal ADT and PaxAPI
            // stays empty, so numbering starts at 1. Otherwise the counts already stored for the
            // sale are copied from the first row.
            if (Convert.ToInt32(venda.OS) == 0)
            {
                paxs.idVenda = idVenda;
                paxs.nmPax = venda.NomeTitular;
                paxs.tpPax = "ADT";
                paxs.flPrincipal = "SIM";
                paxs.dsDocumento = venda.DocTitular;
                paxs.dsTelefone = venda.Telefone;

                tpPaxPrincipal = paxs.tpPax;
                nmPaxPrincipal = paxs.nmPax;
                paxs.InsertObj(1, true);
            }
            else
            {
                tpPaxPrincipal = "ADT";
                nmPaxPrincipal = venda.NomeTitular;
                PaxAPI = paxs.BuscarQuantidadePorTipoPax(idVenda, false);
                if (PaxAPI.Count > 0)
                {
                    QtdadeAPI["ADT"] = PaxAPI[0]["ADT"];
                    QtdadeAPI["CHD"] = PaxAPI[0]["CHD"];
                    QtdadeAPI["COLO"]= PaxAPI[0]["COLO"];
                    QtdadeAPI["MI"]  = PaxAPI[0]["MI"];
                    QtdadeAPI["RED"] = PaxAPI[0]["RED"];
                    QtdadeAPI["FREE"]= PaxAPI[0]["FREE"];
                }
            }

            List<Pax> Pax = Produtos.SelectMany(produto => produto.Pax, (produto, pax) => pax).ToList();
            List<string> tipoPaxPrincipal = Pax.Select(pax => pax.tpPax).Distinct().ToList();

            var tipoPaxStopGetaway = new Dictionary<string, string> { { "ADT", "ADT" }, { "PRV", "ADT" }, { "CHD", "CHD" }, { "INF", "COLO" }, { "SEN", "MI" }, { "RED", "RED" }, { "FREE", "FREE" } };
            var maxPax = 0;
            Dictionary<string, int> CadastroMaximoDePax = new Dictionary<string, int>();
            foreach (string tipoPax in tipoPaxPrincipal)
            {

                // Takes the maximum across products, not the sum: ADT 2 on one product and 3 on
                // another need 3 passengers, so with 1 stored, 2 are missing.
                maxPax = Pax.Where(_pax => _pax.tpPax == tipoPax).Max(pax => pax.QtdePax);
                // Throws KeyNotFoundException for an incoming type outside the mapping; PRV and
                // null count as ADT.
                var chaveTipo = tipoPax == null ? "ADT" : tipoPaxStopGetaway[tipoPax];
                var faltantes = QtdadeAPI[chaveTipo] < maxPax ? maxPax - QtdadeAPI[chaveTipo] : 0;
                // PRV and ADT share the ADT key, so the larger shortfall is kept rather than the
                // two being added.
                CadastroMaximoDePax[chaveTipo] = CadastroMaximoDePax.ContainsKey(chaveTipo) ? Math.Max(CadastroMaximoDePax[chaveTipo], faltantes) : faltantes;
            }

            // para os receptivos tem que retirar um pax do ADT da maxima de pax para nao duplicar o pax lançado acima.
            if (paxs.chave > 0 && CadastroMaximoDePax.ContainsKey("ADT") && CadastroMaximoDePax["ADT"] > 0)
            {
                CadastroMaximoDePax["ADT"] -= 1;
            }

            int ct = 0;
            foreach (var dados in CadastroMaximoDePax)
            {
                // buscando qual o ultimo pax cadastrado, esta função soma 1 para numerar o próximo pax
                if (PaxAPI.Count > 0)
                    ct = PaxAPI[0][dados.Key] + 1;
                else
                    ct = 1;
                // Numbering continues after the stored count: with 2 ADT stored and 2 missing, the
                // names are PAX ADT 3 and PAX ADT 4. The same paxs object is reused, so it is
                // cleared before each insert.
                for (int i = 0; i < dados.Value; i++)
                {
                    paxs.AllClean();
                    paxs.idVenda = idVenda;
                    paxs.nmPax = String.Format("PAX {0} {1}", dados.Key, ct);
                    paxs.tpPax = dados.Key;
                    paxs.flPrincipal = "NAO";
                    paxs.InsertObj(1, true);

                    ct++;
                }
            }
            return tpPaxPrincipal;
        }
    }
}
