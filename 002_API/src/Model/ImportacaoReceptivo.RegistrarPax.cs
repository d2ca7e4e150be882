using System;
using System.Collections.Generic;
using Seguranca;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Net;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// Writes one sale passenger row per traveller of one booked item. Each traveller takes a
        /// pre-created passenger id from the pool matching its fare code. Any exception, including
        /// a pool or Pax list running short, ends in the catch below and is reported as a bad
        /// request.
        /// </summary>
        private static void RegistrarPax(SqlTransaction transacao, string nmPaxPrincipal, string tpPaxPrincipal, List<Pax> Pax, int idVenda, int idSeqItens, string idReserva, int TotalPax, int nADT, int nCHD, int nCOLO, int nSEN, int nRED, int nFREE)
        {
            var objPaxReceptivo = new cPaxReceptivo(transacao);
            var objVendaPax = new cVendaPax(transacao);
            var objVendaItens = new cVendaItensReceptivo(transacao);
            var codItem = 0;

            try
            {
                
                objVendaPax.idVenda = idVenda;
                objVendaPax.idSeqItens = idSeqItens;

                codItem = objVendaItens.BuscarIdItem(idVenda, idSeqItens);
                // A zero id means the item was not found for this sale and sequence, and it is
                // reported as a bad request.
                if (codItem == 0 || string.IsNullOrEmpty(codItem.ToString()))
                {
                    Utils.OnException(String.Format("#IdItem não foi localizado, Reserva {0} - Sequencia Item: {1}", objVendaPax.idVenda, objVendaPax.idSeqItens), HttpStatusCode.BadRequest, true);
                }


                


                
                objPaxReceptivo = new cPaxReceptivo(transacao);
                List<Dictionary<string, dynamic>> ListADT = objPaxReceptivo.ListaIDSPorTipoPax(idVenda, "ADT");
                List<Dictionary<string, dynamic>> ListChd = objPaxReceptivo.ListaIDSPorTipoPax(idVenda, "CHD");
                // The SEN fare code takes its ids from the "MI" pool.
                List<Dictionary<string, dynamic>> LisSeniors = objPaxReceptivo.ListaIDSPorTipoPax(idVenda, "MI");
                List<Dictionary<string, dynamic>> ListRed = objPaxReceptivo.ListaIDSPorTipoPax(idVenda, "RED");
                // The INF fare code takes its ids from the "COLO" pool.
                List<Dictionary<string, dynamic>> ListColo = objPaxReceptivo.ListaIDSPorTipoPax(idVenda, "COLO");
                List<Dictionary<string, dynamic>> ListFree = objPaxReceptivo.ListaIDSPorTipoPax(idVenda, "FREE");



                List<int> IDSADT = new List<int>();
                List<int> IDSChd = new List<int>();
                List<int> IDSMI = new List<int>();
                List<int> IDSCOL = new List<int>();
                List<int> IDSFree = new List<int>();
                List<int> IDSRed = new List<int>();

                // Each idPaxReceptivo value must convert to int at run time, because the dynamic
                // value is added to a List<int>.
                for (var x = 0; x < ListADT.Count; x++)
                {
                    IDSADT.Add(ListADT[x]["idPaxReceptivo"]);
                }

                for (var x = 0; x < ListChd.Count; x++)
                {
                    IDSChd.Add(ListChd[x]["idPaxReceptivo"]);
                }

                for (var x = 0; x < LisSeniors.Count; x++)
                {
                    IDSMI.Add(LisSeniors[x]["idPaxReceptivo"]);
                }

                for (var x = 0; x < ListColo.Count; x++)
                {
                    IDSCOL.Add(ListColo[x]["idPaxReceptivo"]);
                }

                for (var x = 0; x < ListFree.Count; x++)
                {
                    IDSFree.Add(ListFree[x]["idPaxReceptivo"]);
                }

                for (var x = 0; x < ListRed.Count; x++)
                {
                    IDSRed.Add(ListRed[x]["idPaxReceptivo"]);
                }



                // contadorPaxPrincipal indexes Pax, one entry per group. contarRed indexes the RED
                // pool and is never reset, so RED ids are used in order across all groups.
                var contadorPaxPrincipal = 0;
                var contarRed = 0;
                var contarPorPool = new Dictionary<string, int>();

                for (int i = 1; i <= TotalPax; i++)
                {
                    objVendaPax.AllClean();
                    // y resumes where the previous group of the same pool stopped, so ids are used
                    // in order across groups.
                    var tpGrupo = Pax[contadorPaxPrincipal].tpPax;
                    var chavePool = (tpGrupo == "ADT" || tpGrupo == "CHD" || tpGrupo == "INF" || tpGrupo == "SEN") ? tpGrupo : "FREE";
                    var y = contarPorPool.ContainsKey(chavePool) ? contarPorPool[chavePool] : 0;
                    // One sequence number is fetched per group. In the multi-row branch it is
                    // post-incremented per row, so geraSeqPax returning 5 with QtdePax 3 gives 5,
                    // 6 and 7.
                    var idSeqPax = objVendaPax.geraSeqPax(idVenda, idSeqItens, false);

                    // A group with QtdePax above 1 writes QtdePax rows; otherwise, including 0 or
                    // negative, exactly one row is written.
                    if (Pax[contadorPaxPrincipal].QtdePax > 1)
                    {
                        for (int x = 1; x <= Pax[contadorPaxPrincipal].QtdePax; x++)
                        {
                            objVendaPax.idVenda = idVenda;
                            objVendaPax.idSeqItens = idSeqItens;
                            objVendaPax.IDITEM = codItem;

                            objVendaPax.dsTipoPax = Pax[contadorPaxPrincipal].tpPax;

                            // ADT is sold as INTEIRA, while CHD, SEN and RED are sold as MEIA. INF
                            // and any unrecognised code are sold as FREE.
                            if ((Pax[contadorPaxPrincipal].tpPax == "ADT"))
                            {
                                objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                                objVendaPax.idPaxReceptivo = IDSADT[y];
                                y++;
                                objVendaPax.EntradaEvento = "INTEIRA";
                                objVendaPax.tipoPaxAnterior = "INTEIRA";
                            }

                            else if ((Pax[contadorPaxPrincipal].tpPax == "CHD"))
                            {
                                objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                                objVendaPax.idPaxReceptivo = IDSChd[y];
                                y++;
                                objVendaPax.EntradaEvento = "MEIA";
                                objVendaPax.tipoPaxAnterior = "MEIA";
                                objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                            }

                            else if ((Pax[contadorPaxPrincipal].tpPax == "INF"))
                            {
                                objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                                objVendaPax.idPaxReceptivo = IDSCOL[y];
                                y++;
                                objVendaPax.EntradaEvento = "FREE";
                                objVendaPax.tipoPaxAnterior = "FREE";
                                objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                            }

                            else if ((Pax[contadorPaxPrincipal].tpPax == "SEN"))
                            {
                                objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                                objVendaPax.idPaxReceptivo = IDSMI[y];
                                y++;
                                objVendaPax.EntradaEvento = "MEIA";
                                objVendaPax.tipoPaxAnterior = "MEIA";
                                // In this branch a senior's half-price reason is fixed to "IDOSO";
                                // the single-row branch uses the group's Tarifario instead.
                                objVendaPax.tipoMeiaEntrada = "IDOSO";
                            }

                            else if ((Pax[contadorPaxPrincipal].tpPax == "RED"))
                            {
                                objVendaPax.dsNome = "Pax RED";
                                objVendaPax.idPaxReceptivo = IDSRed[contarRed];
                                contarRed++;
                                objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                                objVendaPax.EntradaEvento = "MEIA";
                                objVendaPax.tipoPaxAnterior = "MEIA";
                            }


                            else
                            {
                                objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                                objVendaPax.idPaxReceptivo = IDSFree[y];
                                y++;
                                objVendaPax.EntradaEvento = "FREE";
                                objVendaPax.tipoPaxAnterior = "FREE";
                                objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                            }


                            // Each row written here takes the next number, starting from the value
                            // fetched for the group.
                            objVendaPax.idSeqPax = idSeqPax++;
                            objVendaPax.nimportadorvenda = idReserva;
                            objVendaPax.InsertObj(1, true);

                            objPaxReceptivo.AllClean();
                            // Each row but the last also advances i, so together with the outer
                            // loop's own step i moves once per traveller.
                            if (x < Pax[contadorPaxPrincipal].QtdePax) i += 1;
                            objVendaPax.AllClean();
                        }

                        contarPorPool[chavePool] = y;
                        contadorPaxPrincipal += 1;
                    }

                    else
                    {
                        objVendaPax.idVenda = idVenda;
                        objVendaPax.idSeqItens = idSeqItens;
                        objVendaPax.IDITEM = codItem;

                        objVendaPax.dsTipoPax = Pax[contadorPaxPrincipal].tpPax;

                        if ((Pax[contadorPaxPrincipal].tpPax == "ADT"))
                        {
                            objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                            objVendaPax.idPaxReceptivo = IDSADT[y];
                            y++;
                            objVendaPax.EntradaEvento = "INTEIRA";
                            objVendaPax.tipoPaxAnterior = "INTEIRA";
                        }

                        else if ((Pax[contadorPaxPrincipal].tpPax == "CHD"))
                        {
                            objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                            objVendaPax.idPaxReceptivo = IDSChd[y];
                            y++;
                            objVendaPax.EntradaEvento = "MEIA";
                            objVendaPax.tipoPaxAnterior = "MEIA";
                            objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                        }

                        else if ((Pax[contadorPaxPrincipal].tpPax == "INF"))
                        {
                            objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                            objVendaPax.idPaxReceptivo = IDSCOL[y];
                            y++;
                            objVendaPax.EntradaEvento = "FREE";
                            objVendaPax.tipoPaxAnterior = "FREE";
                            objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                        }

                        else if ((Pax[contadorPaxPrincipal].tpPax == "SEN"))
                        {
                            objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                            objVendaPax.idPaxReceptivo = IDSMI[y];
                            y++;
                            objVendaPax.EntradaEvento = "MEIA";
                            objVendaPax.tipoPaxAnterior = "MEIA";
                            objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;

                        }

                        else if ((Pax[contadorPaxPrincipal].tpPax == "RED"))
                        {
                            objVendaPax.dsNome = "Pax RED";
                            objVendaPax.idPaxReceptivo = IDSRed[contarRed];
                            contarRed++;
                            objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                            objVendaPax.EntradaEvento = "MEIA";
                            objVendaPax.tipoPaxAnterior = "MEIA";
                        }


                        else
                        {
                            objVendaPax.dsNome = ("Pax " + (Pax[contadorPaxPrincipal].tpPax));
                            objVendaPax.idPaxReceptivo = IDSFree[y];
                            y++;
                            objVendaPax.EntradaEvento = "FREE";
                            objVendaPax.tipoPaxAnterior = "FREE";
                            objVendaPax.tipoMeiaEntrada = Pax[contadorPaxPrincipal].Tarifario;
                        }

                        // A single-row group uses the fetched sequence number unchanged.
                        objVendaPax.idSeqPax = idSeqPax;
                        objVendaPax.nimportadorvenda = idReserva;
                        objVendaPax.InsertObj(1, true);

                        objPaxReceptivo.AllClean();
                        contarPorPool[chavePool] = y;
                        contadorPaxPrincipal += 1;
                        objVendaPax.AllClean();
                    }
                }
            }
            catch (Exception e)
            {
                // Only Mensagem carries the exception text; the message passed to
                // Utils.OnException holds just the sale and item sequence.
                Mensagem = String.Format("Erro no update da reserva : #Pax Nao Registrado, Reserva {0} - Sequencia Item: {1}", objVendaPax.idVenda, objVendaPax.idSeqItens) + e.Message;
                Utils.OnException(String.Format("#Pax Nao Registrado, Reserva {0} - Sequencia Item: {1}", objVendaPax.idVenda, objVendaPax.idSeqItens), HttpStatusCode.BadRequest, true);
            }
        }
    }
}
