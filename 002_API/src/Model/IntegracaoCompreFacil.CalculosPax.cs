/*
 * Computes price components for reservation items and builds the passenger rows of sale items from
 * a reservation's people. The calculators are independent: each takes amounts and returns a
 * rounded value, and two of them read the class-level fields descontoPagamento and
 * descontoPromocional. The commission lookup queries by unit, service and supplier and reports
 * through Utils.OnException when no row exists. The two passenger builders append to a
 * caller-owned list and add to a caller-owned counter through ref parameters. AdicionarPax also
 * appends tickets to the shared BilheteAereo list and reads Servidor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using RestSharp;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Net;
using Seguranca;
using Microsoft.IdentityModel.Tokens;
using System.Drawing;
using Image = System.Drawing.Image;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        /// <summary>
        /// Filters on unit, service and supplier, and puts the supplier id into both the supplier
        /// and the provider columns, so a matching row must hold the same value in both.
        /// </summary>
        private static cPerEmpresa BuscarPercentualEmpresa(ReservaCompreFacil reserva, int unidade, int fornecedor, int servico, int fornecedorPadrao)
        {
            cPerEmpresa emp = new cPerEmpresa();
            emp.addWhere("IdEmpresa", unidade);
            emp.addWhere("IdServico", servico);
            emp.addWhere("IdFornecedor", fornecedor);
            emp.addWhere("idPrestador", fornecedor);

            emp.CarregarObj();

            // CASO NÃO ENCONTRE O PERCENTUAL RETORNA UMA EXEPTION INFORMANDO QUE NÃO TEM PERCENTUAL CADASTRADO PARA IR NO HEADER DA MENSAGEM DE RETORNO

            if (!emp.temregistro)
            {
                // The unit is loaded on the same transaction only to put its name into the error
                // text.
                cUnidade Unidade = new cUnidade(emp.trasacao);
                Unidade.addWhere("idunidade", unidade);
                Unidade.CarregarObj();

                Utils.OnException(reserva, $"<b>Cadastre os Comissionamentos <br />- Unidade: {Unidade.nmunidade} <br />- Fornecedor: {fornecedor} <br />- Serviço: {servico} <br /> para Calcular a TARIFA NET</b>", HttpStatusCode.BadRequest, true);
            }

            emp.fechaConexao();

            return emp;
        }

        /// <summary>
        /// Gives the item's share of the reservation's over value; a zero or negative over yields 0
        /// without computing the percentage.
        /// </summary>
        private static decimal CalcularValorTermometro(ReservaCompreFacil reserva, decimal valorTotalDoItem)
        {
            if (Convert.ToDecimal(reserva.ValorOver) <= 0)
                return 0;

            decimal _percentualTermometro = 0.00M;

            _percentualTermometro = CalcularPercentualTermometro(reserva, valorTotalDoItem);

            // Example: ValorOver 200 and a percentage of 0.25 give 50.000, rounded to three
            // decimals.
            return decimal.Round(Convert.ToDecimal(reserva.ValorOver) * _percentualTermometro, 3);
        }

        /// <summary>
        /// Treats the markup as a divisor. A tax of 100 with markup 0.8 gives 125 - 100 = 25, and
        /// with 2 pax and 3 nights the result is 150.00.
        /// </summary>
        private static decimal CalcularMarkupTaxaEmbarque(VendaItensEmissivo item, decimal mrkupTaxaEmbarque)
        {

            decimal _mrkTx = 0;
            // A zero or negative markup returns 0, which also keeps the division from running with
            // a zero divisor.
            if (mrkupTaxaEmbarque > 0)
            {
                _mrkTx = decimal.Round(((item.NTAXAEMBARQUE / mrkupTaxaEmbarque) - item.NTAXAEMBARQUE) * item.NPAX * item.NNOITES, 2);
            }

            return _mrkTx;

        }

        /// <summary>
        /// Splits the payment discount across items by their weight in the reservation total.
        /// </summary>
        private static decimal CalcularDescontoPagamento(ReservaCompreFacil reserva, decimal valorTotalDoItem)
        {
            if (descontoPagamento <= 0)
                return 0;

            // Example: item 300 of total 1000 gives 0.3000; with descontoPagamento 50 the item
            // gets 15.
            decimal percentualDescontoPais = decimal.Round(valorTotalDoItem / Convert.ToDecimal(reserva.ValorTotal), 4);

            return descontoPagamento * percentualDescontoPais;
        }

        private static decimal CalcularPercentualDesconto(decimal desconto, decimal valorTotalDoItem)
        {
            if (desconto <= 0)
                return 0;

            // Expresses the discount as a percentage of the item: 15 on 300 gives 5.0000.
            return decimal.Round(desconto * 100 / valorTotalDoItem, 4);
        }

        /// <summary>
        /// descontoPromocional is a fraction of the item value, and the percentage is measured
        /// against the value without the tax. The out value is set to 0 first, so it holds 0 when
        /// no discount applies.
        /// </summary>
        private static decimal CalcularDescontoPorItem(decimal valorItem, decimal taxa, out decimal percentualDescontoItem)
        {
            percentualDescontoItem = 0;
            decimal valorDescontoPersonalizado = 0;

            // Requiring valorItem != taxa keeps the divisor valorItem - taxa from being zero.
            if (descontoPromocional > 0 && valorItem > 0 && valorItem != taxa)
            {
                valorDescontoPersonalizado = decimal.Round(valorItem * descontoPromocional, 2);
                // Example: item 500, tax 100 and descontoPromocional 0.1 give a discount of 50.00
                // and 50 / 400 * 100 = 12.5000 percent.
                percentualDescontoItem = decimal.Round(valorDescontoPersonalizado / (valorItem - taxa) * 100, 4);
            }

            return valorDescontoPersonalizado;
        }

        /// <summary>
        /// Adds one VendaPax per selected person to ListaDePaxs, numbering idSeqPax from 1 within
        /// this call, while totalPaxAdicionado keeps counting across calls.
        /// </summary>
        private static void AdicionarPax(ReservaCompreFacil reserva, VendaItensEmissivo item, ref List<VendaPax> ListaDePaxs, int quartoSequencia, ref int totalPaxAdicionado, bool outrosServicos = false, bool aereos = false, int paxAereo = 0, string TipoPax = "", Aereo _aereo = null, bool pacoteAereo = false, bool pacoteOffline = false, bool seguros = false, bool servicosOffline = false, bool casas = false)
        {

            VendaPax pax = new VendaPax();
            int novoId = 1;
            int indexPax = 0;
            int indexVou = 0;
            List<Pessoa> _pessoas = new List<Pessoa>();
            string localizador = "";

            var vouchersSeguros = new string[0];

            // Room mode takes that room's people. Air mode takes people by fare type. Otherwise
            // all people are taken, unless casas is set.
            if (quartoSequencia > 0)
                _pessoas = reserva.Pessoas.Where(x => x.Quarto == quartoSequencia).ToList();
            else if (aereos)
            {
                if (TipoPax == "ADT")
                    _pessoas = reserva.Pessoas.Where(x => x.TipoDesc == TipoPax || x.TipoDesc == "CHD" && x.Idade > 11).ToList();
                else
                    _pessoas = reserva.Pessoas.Where(x => x.TipoDesc == TipoPax && x.Idade <= 11).ToList();
            }

            // casas appends the first adult to whatever list was chosen, which is empty when
            // neither room nor air mode is used.
            if (casas)
                _pessoas.Add(reserva.Pessoas.FirstOrDefault(x => x.TipoDesc == "ADT"));
            else if (quartoSequencia <= 0 && !aereos)
                _pessoas = reserva.Pessoas;

            string _bilhete = "";
            if (seguros)
            {
                try
                {
                    // One insurance voucher per person, separated by spaces in the hotel locator
                    // field; a failure here is rethrown with the locator text.
                    vouchersSeguros = item.DSLOCALIZADORHOTEL.Split(' ');
                }
                catch (Exception)
                {
                    throw new Exception("#Seguros: Erro ao pegar localizador de seguro " + item.DSLOCALIZADORHOTEL);
                }

                // More people than vouchers stops the call before any pax is added.
                if (_pessoas.Count > vouchersSeguros.Length)
                {
                    throw new Exception(String.Format("#Seguros: Paxs sem vouchers de seguros. Quantidade de Paxs: {0} - Quantide de Voucher: {1}", _pessoas.Count, vouchersSeguros.Length));
                }
            }
            else
            {
                localizador = item.DSLOCALIZADORHOTEL;
            }

            foreach (Pessoa _pessoa in _pessoas)
            {
                indexPax++;

                // Offline packages, or carriers other than AD, use the person's ticket, or the
                // person id when the ticket is empty; online AD always uses the person id.
                _bilhete = aereos ? (pacoteOffline || _aereo.CiaValidadora != "AD" ? (String.IsNullOrEmpty(_pessoa.BilheteAereo) ? _pessoa.Id.ToString() : _pessoa.BilheteAereo) : _pessoa.Id.ToString()) : "";

                bool isServicoSenior = false;
                if (quartoSequencia > 0 && Servidor == "RENTABEX")
                {
                    if (_pessoa.TipoDesc == "CHD" || _pessoa.TipoDesc == "INF")
                    {
                        if (!servicosOffline)
                        {
                            isServicoSenior = true;
                        }

                    }
                }

                // In air mode the list holds only this fare type's passengers, and indexVou <
                // paxAereo caps how many this call adds.
                if (quartoSequencia == _pessoa.Quarto | servicosOffline | outrosServicos || (aereos && indexVou < paxAereo) | casas)
                {
                    pax.idVenda = item.IDVENDA;
                    pax.idSeqItens = item.IDSEQITENS;
                    pax.idSeqPax = novoId;
                    pax.dsNome = _pessoa.Nome;
                    pax.dsSobrenome = _pessoa.Sobrenome;
                    pax.dsTipoPax = _pessoa.TipoDesc;
                    pax.nimportadorvenda = item.NIMPORTADORVENDA;

                    // The voucher is picked by the count of pax already listed, not by the loop
                    // position.
                    pax.dsBilheteLocInicial = aereos && !pacoteOffline ? (_aereo.CiaValidadora == "AD" || pacoteAereo ? _aereo.LocalizadorAereo : _pessoa.BilheteAereo) : seguros ? vouchersSeguros[indexVou] : localizador;

                    // Every matching person in air mode gets a ticket entry, including those not
                    // listed below.
                    if (aereos)
                        BilheteAereo.Add(_bilhete);

                    // For a child or infant in a room on RENTABEX, the ticket is still recorded,
                    // but the pax is not listed and the sequence id does not advance.
                    if (!isServicoSenior)
                    {
                        ListaDePaxs.Add(pax);

                        indexVou++;
                        totalPaxAdicionado += 1;
                        novoId++;
                    }

                    // A fresh object per match keeps list entries from sharing one instance.
                    pax = new VendaPax();
                }
            }
        }

        /// <summary>
        /// Lists every given person with ids from 1. Only name and type are filled; sale and item
        /// ids are left unset.
        /// </summary>
        private static void AdicionarPaxComboReceptivo(List<Pessoa> _pessoas, ref List<VendaPax> ListaDePaxs, ref int totalPaxAdicionado)
        {

            VendaPax pax = new VendaPax();
            int novoId = 1;
            int indexPax = 0;
            int indexVou = 0;

            foreach (Pessoa _pessoa in _pessoas)
            {

                indexPax++;
                pax.idSeqPax = novoId;
                pax.dsNome = _pessoa.Nome;
                pax.dsSobrenome = _pessoa.Sobrenome;
                pax.dsTipoPax = _pessoa.TipoDesc;

                ListaDePaxs.Add(pax);
                indexVou++;
                totalPaxAdicionado += 1;
                novoId++;

                pax = new VendaPax();
            }
        }
    }
}
