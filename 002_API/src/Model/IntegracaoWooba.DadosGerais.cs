using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Seguranca;
using System.Net;
using System.Data;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
using Newtonsoft.Json.Converters;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        #region Vendas

        /// <summary>
        /// Builds the sale header from the issuing user and the first payment. Emissor is passed by
        /// ref so the caller gets the issuer data, and the static Cliente and ExtraLucro are
        /// overwritten for each sale. Errors are passed to Utils.OnException with the locator, and
        /// the connection is always closed in finally.
        /// </summary>
        private static VendasEmissivo CarregarDadosGerais(DadosDaVenda dadosDaVenda, ref Dictionary<string, dynamic> Emissor, Dictionary<string, cIntegrador.Integrador> ServicosPadroes)
        {
            VendasEmissivo venda = new VendasEmissivo();
            cParametrosContabeis cParametrosContabeis = new cParametrosContabeis();

            try
            {
                var User = dadosDaVenda.Transaction.User;
                // Needs at least one payment. An empty Payments list throws here and ends up in
                // the catch.
                var DataInsert = dadosDaVenda.Transaction.Payments[0].Date;
                var context = dadosDaVenda.Transaction.Context;
                var comercial = context.Agency;

                Emissor = BuscarDadosDoEmissor(User);
                var comercialResponsavel = BuscarDadosComercial(comercial, Operadora);
                Cliente = BuscarDadosDoCliente(comercial);
                var empresa = Operadora == 1 ? Emissor["unidade"] : Emissor["unidade"];
                var pessoa = Operadora == 1 ? Emissor["pessoa"] : Emissor["pessoa"];
                var idUsuario = Operadora == 1 ? Emissor["id"] : Emissor["id"];


                // Must run before fechaConexao in finally, because it uses the accounting
                // parameters' transaction.
                var vencimentoFatura = cVendasEmissivo.calculaDataVencimento(cParametrosContabeis.trasacao, empresa, DataInsert, 0, Cliente.Item1);

                // Parametros
                var Parametros = cParametrosContabeis.CarregarParametrosUnidade(empresa, false);
                var PercentualLucro = new cParametros(cParametrosContabeis.trasacao);
                PercentualLucro.addWhere("nmparametro", "tipovalores");
                PercentualLucro.Carregar();
                PercentualLucro.CarregarObj();
            
                ExtraLucro = PercentualLucro.BuscarPercentualComissionamentoExtra();

                venda.nSistema = 0;
                venda.dsIncluiu = $"WOOBA: {DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")}";
                // Sales are imported as drafts.
                venda.nSituacao = cVendasEmissivo.RASCUNHO;
                // Example: locator ABC123 gives "WB-ABC123". Items build the same value, which
                // ties them to this header.
                venda.nImportadorVenda = $"WB-{dadosDaVenda.Transaction.Header.Locator}";
                venda.dDataEmissao = DataInsert;
                venda.dDataContabil = venda.dDataEmissao;
                venda.nPerAntecVenda = Convert.ToDecimal(Parametros["nAntecVendasFaturadas"]);
                venda.idUsuario = idUsuario;
                venda.idCliente = Cliente.Item1;
                venda.idEmissor = pessoa;
                // The sales contact is filled only for Operadora 1, and only when the lookup
                // returned data.
                if (Operadora == 1 && comercialResponsavel.Any())
                    venda.idComercial = Convert.ToInt32(comercialResponsavel["Id"]);

                venda.idEmpresa = empresa;
                venda.dsIncluiu = $"Wooba - {DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")}";
                venda.nparcelasCredLoja = 1;
                venda.dVencimentoUnico = vencimentoFatura;
                // A missing agency name is stored as an empty string.
                venda.dsSolicitante = comercial.Name ?? "";
            }
            catch (Exception e)
            {
                Utils.OnException($"#Inserir Venda - {e.Message} - Localizador: {dadosDaVenda.Transaction.Header.Locator}", HttpStatusCode.BadRequest, true);
            }
            finally
            {
                cParametrosContabeis.fechaConexao();
            }

            return venda;
        }

        /// <summary>
        /// Item data comes from the first record only, while EMDS gathers entries from every
        /// record.
        /// </summary>
        private static void CarregarDadosItemAereo(List<DadosDaVenda> DetalhesDaVenda, ref VendaItensEmissivo item, ref List<Flight> Voos)
        {
            var fornecedor = 0;
            Dictionary<string, dynamic> Prestador = new Dictionary<string, dynamic>();

            var cnpj_fornecedor = funcoes.RemoveCaracterEspeciais(DetalhesDaVenda[0].Transaction.Context.Organization.Document.Number, true, true, true, false, false, false);

            var AtributosAereo = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail;

            var prestador_cia = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail.Airline.Code;

            Voos = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail.Flights;

            // Skips records whose Emds is null before flattening.
            EMDS = DetalhesDaVenda.Where(_detalhe => _detalhe.Transaction.ProductDetail.AirTicketDetail.Emds != null)
                .SelectMany(_detalhe => _detalhe.Transaction.ProductDetail.AirTicketDetail.Emds, (_detalhe, _emds) => _emds).ToList();

            // Set before the block below, which uses it as the base for the supplier due date.
            item.DDATAEMISSAOITEM = AtributosAereo.IssueDate;
            // The due-date calculation uses this integrator's transaction, so it has to stay
            // inside the using block.
            using (var cIntegrador = new cIntegrador())
            {
                fornecedor = BuscarDadosDoFornecedor(cnpj_fornecedor);
                Prestador = BuscarDadosDoPrestador(prestador_cia);


                item.DVENCIMENTOFORNECEDOR = cVendasEmissivo.calculaDataVencimento(cIntegrador.trasacao, 1, item.DDATAEMISSAOITEM, Prestador["onasys"], 0);
            }
            item.DSLOCALIZADORHOTEL = DetalhesDaVenda[0].Transaction.Header.Locator;
            item.NIMPORTADORVENDA = $"WB-{item.DSLOCALIZADORHOTEL}";
            item.IDFORNECEDOR = FornecedorCiaAerea ? Prestador["onasys"] : fornecedor;
            item.IDPRESTADOR = Prestador["onasys"];
            item.DSNOMEPRESTADOR = Prestador["emissor"];
            // Only the exact text "Domestic" selects the national service. Any other value selects
            // the international one.
            item.IDSERVICO = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail.RouteDescription == "Domestic" ? Prestador["nacional"] : Prestador["internacional"];
            CarregarTrecho(item, Voos);
        }

        /// <summary>
        /// Only the first record and the first room are read.
        /// </summary>
        private static void CarregarDadosItemHotel(List<DadosDaVenda> DetalhesDaVenda, ref VendaItensEmissivo item)
        {
            var fornecedor = 0;

            Dictionary<string, dynamic> Prestador = new Dictionary<string, dynamic>();

            var fornecedorHotel = DetalhesDaVenda[0].Transaction.ProductDetail.Provider.Name;
            var hotel = DetalhesDaVenda[0].Transaction.ProductDetail.HotelReservationDetail;
            // Set before the block below, which uses it as the base for the supplier due date.
            item.DDATAEMISSAOITEM = DetalhesDaVenda[0].Transaction.ProductDetail.InsertDate;
            using (var cIntegrador = new cIntegrador())
            {
                fornecedor = BuscarDadosDoFornecedorHotel(fornecedorHotel);
                Prestador = BuscarDadosDoPrestador("HTL");
                
                item.DVENCIMENTOFORNECEDOR = cVendasEmissivo.calculaDataVencimento(cIntegrador.trasacao, 1, item.DDATAEMISSAOITEM, Prestador["onasys"], 0);
            }

            // atributos do hotel
            item.DSLOCALIZADORHOTEL = DetalhesDaVenda[0].Transaction.Header.Locator;
            item.NIMPORTADORVENDA = $"WB-{item.DSLOCALIZADORHOTEL}";
            // When FornecedorCiaAerea is set, the supplier found by provider name is used.
            // Otherwise the hotel provider's id is used.
            item.IDFORNECEDOR = FornecedorCiaAerea ? fornecedor : Prestador["onasys"];
            // Only country code "BR" counts as national.
            item.IDSERVICO = DetalhesDaVenda[0].Transaction.ProductDetail.HotelReservationDetail.HotelDetail.Address.CountryCode == "BR" ? Prestador["nacional"] : Prestador["internacional"];
            item.DDATAIN = hotel.Checkin;
            item.DDATAOUT = hotel.Checkout;
            item.NNOITES = hotel.Nights;
            // Hotel items carry no provider id. The hotel name is used as the provider name
            // instead.
            item.IDPRESTADOR = 0;
            item.DSDESTINOHOTEL = funcoes.RemoveCaracterEspeciais(hotel.HotelDetail.Name, true, true, true, false, false, false);
            item.DSNOMEPRESTADOR = item.DSDESTINOHOTEL;
            item.DSCIDADEPRESTADOR = funcoes.RemoveCaracterEspeciais(hotel.HotelDetail.Address.CityName, true, true, true, false, false, false);
            item.ESTADO = funcoes.RemoveCaracterEspeciais(hotel.HotelDetail.Address.RegionName, true, true, true, false, false, false);
            item.PAIS = funcoes.RemoveCaracterEspeciais(hotel.HotelDetail.Address.CountryName, true, true, true, false, false, false);
            // Cut to 50 characters before removing special characters.
            item.DSREGIME = hotel.Rooms[0].Board.Name.Length > 50 ? funcoes.RemoveCaracterEspeciais(hotel.Rooms[0].Board.Name.Substring(0, 50), true, true, true, false, false, false) : funcoes.RemoveCaracterEspeciais(hotel.Rooms[0].Board.Name, true, true, true, false, false, false);
            // Cut to 250 characters before removing special characters.
            item.DSTIPOAPARTAMENTO = hotel.Rooms[0].RoomName.Length > 250 ? funcoes.RemoveCaracterEspeciais(hotel.Rooms[0].RoomName.Substring(0, 250), true, true, true, false, false, false) : funcoes.RemoveCaracterEspeciais(hotel.Rooms[0].RoomName, true, true, true, false, false, false);
        }
      
        #endregion
    }
}
