/*
 * Looks up people records (consultants, commercial contacts, clients, a promoter's group id and
 * hotel suppliers) through the Seguranca data classes. When a lookup comes back empty, it falls
 * back to a stored integrator record. Each lookup opens its own data object in a using block, so
 * calls share no state. For OMNIBEES, the hotel supplier is first found or created from the
 * booking locator inside one transaction, and then that supplier's integrator data is read with
 * the default hotel services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;
using static API.Model.InfoTravel;

namespace API.Model
{
    public static class Pessoas
    {
        /// <summary>
        /// The attendant is matched by email plus its first document's number, or an empty document
        /// when it has none. A null attendant skips the query, so the result stays empty and the
        /// "emissornaolocalizado" fallback is returned.
        /// </summary>
        public static Dictionary<string, object> BuscarDadosDoConsultor(Attendant usuario)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            using (Seguranca.cUsuario userTa = new Seguranca.cUsuario())
            {
                if (usuario != null)
                {
                    var documento = usuario.documents.Any() ? usuario.documents[0].number : "";
                    result = userTa.PegarDadosEmissor(usuario.email, documento);
                }
            }

            if (result.Any()) return result;

            result = Integrador.PegarDadoIntegrador("emissornaolocalizado");

            return result;
        }

        /// <summary>
        /// Same lookup and fallback as the attendant overload, matched by email with an empty
        /// document.
        /// </summary>
        public static Dictionary<string, object> BuscarDadosDoConsultor(string email)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            using (Seguranca.cUsuario userTa = new Seguranca.cUsuario())
            {
                string documento = "";
                result = userTa.PegarDadosEmissor(email, documento);
            }

            if (result.Any()) return result;

            result = Integrador.PegarDadoIntegrador("emissornaolocalizado");

            return result;
        }

        public static Dictionary<string, object> BuscarDadosComercial(string documento, string email)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            using (Seguranca.cPessoas userTa = new Seguranca.cPessoas())
            {
                result = userTa.BuscarDadosComercial(documento, email);

                // Returning inside the using block still disposes the data object.
                if (result.Any()) return result;

                result = Integrador.PegarDadoIntegrador("emissornaolocalizado");
            }

            return result;
        }

        /// <summary>
        /// Same pattern as BuscarDadosComercial, for client data.
        /// </summary>
        public static Dictionary<string, object> BuscarDadosCliente(string documento, string email)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            using (Seguranca.cPessoas userTa = new Seguranca.cPessoas())
            {
                result = userTa.BuscarDadosCliente(documento, email);

                if (result.Any()) return result;

                result = Integrador.PegarDadoIntegrador("emissornaolocalizado");
            }

            return result;
        }

        /// <summary>
        /// Returns the group id of the person whose idPessoa is cliente["Id"], or that Id itself
        /// when the group is blank or not above zero. For example, an empty idAgrupador gives 0 and
        /// returns cliente["Id"], while 7 returns 7. The dictionary must hold an "Id" that converts
        /// to int.
        /// </summary>
        public static int BuscarDadosPromotor(Dictionary<string, dynamic> cliente)
        {
            int idAgrupador = 0;
            using (Seguranca.cPessoas userTa = new Seguranca.cPessoas())
            {
                userTa.addWhere("idPessoa", cliente["Id"]);
                userTa.Carregar();
                idAgrupador = !string.IsNullOrEmpty(userTa.getValorAsString("idAgrupador")) ? userTa.getValorAsInt("idAgrupador") : 0;
            }
            return (idAgrupador > 0 ? idAgrupador : cliente["Id"]);
        }

        /// <summary>
        /// ServicosPadroes must hold a "Hotel" entry; it is passed as the default services and is
        /// returned as-is when the integrator lookup finds nothing.
        /// </summary>
        public static Dictionary<string, object> BuscarDadosFornecedorHotel(string integrador, Booking Hotel, string localizador, Dictionary<string, Dictionary<string, object>> ServicosPadroes)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (integrador == "OMNIBEES")
            {
                // The record found or created for the locator must contain an "Id" key, which is
                // converted to int on the next call.
                result = BuscarFornecedorHotelPorLoc(integrador, Hotel, localizador);
                // The supplier's record with the services and billing currency that the others' record has.
                result = Integrador.PegarDadoIntegrador(integrador, Convert.ToInt32(result["Id"]), ServicosPadroes["Hotel"]);
            }
            else
            {
                result = Integrador.PegarDadoIntegrador(integrador, ServicosPadroes["Hotel"]);
            }

            if (!result.Any())
            {
                result = ServicosPadroes["Hotel"];
            }

            return result;
        }

        private static Dictionary<string, object> BuscarFornecedorHotelPorLoc(string integrador, Booking Hotel, string localizador)
        {
            // The identifier is the text between the first and second '-', so "ABC-123-X" gives
            // "123". A locator with no '-' throws IndexOutOfRangeException.
            string identificador = localizador.Split('-')[1];

            Dictionary<string, object> result = new Dictionary<string, object>();
            using (Seguranca.cVendaItensEmissivo vendaItens = new Seguranca.cVendaItensEmissivo())
            {
                int idFornecedor = 0;
                var Fornecedor = vendaItens.BuscarFornecedorHotelPorLoc(identificador, false);

                if (!Fornecedor.Any())
                {
                    // This person object shares the sale items' transaction, so the search, any
                    // insert and the final read all run in the one transaction closed at
                    // fechaTransacao.
                    Seguranca.cPessoas userTa = new Seguranca.cPessoas(vendaItens.trasacao);

                    // Matched by the part after the '-', as the insert below stores it.
                    userTa.addWhere("CodigoOmnibees", identificador);
                    userTa.Carregar();
                    if (userTa.temregistro)
                    {
                        idFornecedor = userTa.getValorAsInt("idpessoa");
                    }
                    else
                    {
                        // AllClean clears the loaded state before a new legal-entity (PJ) hotel
                        // supplier is filled from the booking provider's name and address, under
                        // company and unit 1.
                        userTa.AllClean();
                        userTa.dsRazao = Hotel.provider.name;
                        userTa.dsEndereco = Hotel.provider.address.address;
                        userTa.tppessoa = "PJ";
                        userTa.idCategoria = "HOT";
                        userTa.CodigoOmnibees = identificador;
                        userTa.idEmpresa = 1;
                        userTa.idunidade = 1;
                        userTa.InsertObj(1, true);

                        // chave holds the key of the row just inserted, which becomes the supplier
                        // id.
                        idFornecedor = userTa.chave;
                    }
                }
                else
                {
                    idFornecedor = Fornecedor["Id"];
                }

                result = new Seguranca.cPessoas(vendaItens.trasacao).BuscarFornecedorHotel(idFornecedor, "fornecedornaolocalizadoHotel");

                // The transaction is closed only after the final read, since every data object
                // here uses it.
                vendaItens.fechaTransacao();
            }
            return result;
        }
    }
}
