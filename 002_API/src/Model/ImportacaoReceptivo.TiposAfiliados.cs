using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using static API.Model.ImportacaoReceptivo;
using Object = System.Object;

namespace API.Model
{
    public partial class ImportacaoReceptivo : Seguranca.cSessionControl
    {

        #region Classes de Retorno

        public partial class UsuarioAfiliados
        {

            public int vc_codigo_backoffice { get; set; }
        }
        public class PaxAfiliados
        {
            public string vc_tarifario { get; set; }
            public string vc_descritivo { get; set; }
            public int it_quantidade { get; set; }
            public int it_quantidade_pax { get; set; }
            public decimal vc_valor { get; set; }
            public string vc_tipo { get; set; }
        }
        public class Fornecedor
        {
            public string vc_codigo_backoffice { get; set; }
        }

        /// <summary>
        /// Concrete class, not an interface. The deserializer instantiates it directly as
        /// ProdutoAfiliados.produto.
        /// </summary>
        public class IProduto
        {

            public string vc_codigo_back_office { get; set; }

            public string vc_codigo_back_office_combo { get; set; }

            /// <summary>
            /// Nullable, so an absent or null supplier stays null. With a plain int, a JSON null
            /// would make Newtonsoft throw, and an absent value would read as 0.
            /// </summary>
            public int? it_fornecedor { get; set; }

            public string vc_nome { get; set; }

            public Fornecedor fornecedor { get; set; }

        }

        public class ProdutoAfiliados
        {

            public int sr_id { get; set; }

            public int it_reserva { get; set; }
            public int? it_produto { get; set; }
            /// <summary>
            /// Kept as text and not parsed, so date comparisons need an explicit parse first.
            /// </summary>
            public string dt_atividade { get; set; }

            public string vc_numero_reserva { get; set; }


            public int it_status { get; set; }

            public string vc_codigo_voucher { get; set; }
            /// <summary>
            /// Parsed by the deserializer. A value it cannot read as a date fails the whole
            /// payload, not just this field.
            /// </summary>
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }

            public string tx_observacoes { get; set; }
            public int it_id_hotel { get; set; }
            public string vc_nome_hotel { get; set; }
            /// <summary>
            /// Typed object, so it holds whatever JSON shape arrives (a JToken under Newtonsoft).
            /// Inspect it before casting.
            /// </summary>
            public object itens { get; set; }
            public IProduto produto { get; set; }
            public List<Integraco> reserva_integracoes { get; set; }

        }

        public class PagamentoAfiliados
        {

            public int sr_id { get; set; }

            public int it_reserva { get; set; }

            public string vc_metodo { get; set; }

            public string vc_bandeira { get; set; }

            public string vc_identificador { get; set; }
            public string vc_autorizacao { get; set; }
            public string vc_nsu { get; set; }

            public decimal de_valor { get; set; }

            public int it_parcelas { get; set; }

            public int it_status { get; set; }

            /// <summary>
            /// Kept as text here, while ReservaAfiliados parses its timestamps into DateTime.
            /// </summary>
            public string created_at { get; set; }

            public string updated_at { get; set; }


        }

        public class Afiliado
        {
            /// <summary>
            /// An int here, while Fornecedor carries its back-office code as a string.
            /// </summary>
            public int vc_cod_back_office { get; set; }
        }

        public class ReservaAfiliados
        {

            public int sr_id { get; set; }

            public string dt_reserva { get; set; }

            public int it_afiliado { get; set; }

            public int it_usuario { get; set; }
            public string vc_nome_titular { get; set; }
            public string vc_documento_titular { get; set; }
            public string vc_tipo_documento { get; set; }
            public string vc_telefone_titular { get; set; }
            public string vc_email_titular { get; set; }
            public string vc_local_da_hospedagem { get; set; }
            public string tx_consideracoes { get; set; }
            public string vc_os { get; set; }
            /// <summary>
            /// Total, paid and balance are carried as received. Nothing in this class ties them
            /// together.
            /// </summary>
            public decimal de_total_reserva { get; set; }
            public decimal de_total_pago { get; set; }
            public decimal de_saldo { get; set; }
            public int it_status { get; set; }
            public string codigo_checkout { get; set; }
            public string tipo_de_turismo { get; set; }
            public int it_aceite { get; set; }
            public string idioma { get; set; }
            public string pacote_grupo { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }


            public UsuarioAfiliados usuario { get; set; }

            public List<PagamentoAfiliados> pagamentos_aprovados { get; set; }

            public List<ProdutoAfiliados> produtos { get; set; }
            public Afiliado afiliado { get; set; }
        }

        public class ListaAfiliados
        {
            public int current_page { get; set; }
            public List<ReservaAfiliados> data { get; set; }
            public string first_page_url { get; set; }
            public int from { get; set; }
            public int last_page { get; set; }
            public string last_page_url { get; set; }
            public string next_page_url { get; set; }
            public string path { get; set; }
            public int per_page { get; set; }
            /// <summary>
            /// Typed object, unlike next_page_url, so it accepts any JSON value, including null.
            /// </summary>
            public object prev_page_url { get; set; }
            public int to { get; set; }
            public int total { get; set; }
        }

        public class ResponseCardBitrix
        {
            public bool success { get; set; }
            /// <summary>
            /// These default to 0 when the reply omits them, so 0 cannot be told apart from "not
            /// returned".
            /// </summary>
            public int deal_id { get; set; }
            public int contact_id { get; set; }
            public string message { get; set; }
        }
        // RESPOSTA CARD AFILIADOS BITRIX

        public class CardContado
        {
            public DadosOS OrdemServico { get; set; }


        }


        public class DadosOS
        {
            public int idVenda { get; set; }
            public DateTime DataEmissao { get; set; }
            public string Cliente { get; set; }
            /// <summary>
            /// Nullable, unlike DataEmissao, so a sale without service dates still deserializes.
            /// </summary>
            public DateTime? DataIN { get; set; }
            public DateTime? DataOUT { get; set; }
            public int idFilial { get; set; }
            public string Filial { get; set; }
            public int idUnidadeOperacional { get; set; }
            public string UnidadeOperacional { get; set; }
            public string Idioma { get; set; }
            public string CidadeDestino { get; set; }


            public DadosContato Contato { get; set; }
        }

        public class DadosContato
        {
            /// <summary>
            /// Repeats DadosOS.idVenda. Nothing here forces the two to match.
            /// </summary>
            public int idVenda { get; set; }
            public string NomePax { get; set; }
            public string Telefone { get; set; }
            public string Email { get; set; }

        }
        #endregion



        // NOVAS CLASSES WEBHOOK
        #region
        public class ReservaAfiliadosWebHook
        {
            /// <summary>
            /// Newtonsoft matches property names case-insensitively when reading, so "reserva" also
            /// binds here. Renaming the property changes the JSON it binds to.
            /// </summary>
            public ReservaAF RESERVA { get; set; }
            public List<ItemAfiliados> ITENS { get; set; }
            public List<PagamentoAfiliadosWB> PAGAMENTOS { get; set; }
        }

        public class ReservaAF
        {
            public int id_reserva { get; set; }
            /// <summary>
            /// Typed object so it accepts either a number or a string. Callers must check the
            /// runtime type.
            /// </summary>
            public object cod_os_briverix { get; set; }
            public object titular_id { get; set; }
            public string titular_nome { get; set; }
            public string titular_sobrenome { get; set; }
            public string titular_tipo_doc { get; set; }
            public string titular_doc_numero { get; set; }
            public string titular_telefone { get; set; }
            public string titular_email { get; set; }
            public string status { get; set; }
            /// <summary>
            /// Amounts are doubles in the webhook shape, so sums are not exact. For example, 0.1 +
            /// 0.2 gives 0.30000000000000004. Convert to decimal before comparing with the decimal
            /// fields of the other classes.
            /// </summary>
            public double vlr_total { get; set; }
            public double vlr_pago { get; set; }
            public double vlr_saldo { get; set; }
            public int usuario_inter_id { get; set; }
            public string usuario_interno_nome { get; set; }
            public int usuario_cod_briverix { get; set; }
            public string cliente_nome { get; set; }
            public string cliente_cod_briverix { get; set; }
            public string hospedagem_id { get; set; }
            public string hospedagem_nome { get; set; }
            public string idioma_id { get; set; }
            public string tipo_turismo_id { get; set; }
            public string criado_em { get; set; }
            /// <summary>
            /// DateTime, while criado_em stays a string. Only this field can fail on an unreadable
            /// date.
            /// </summary>
            public DateTime atualizado_em { get; set; }
        }

        public class ItemAfiliados
        {
            public string RESERVA_ITEM_ID { get; set; }
            public string ITEM_ID { get; set; }
            public string ITEM_NOME { get; set; }
            public string ITEM_TIPO { get; set; }
            public string FORNECEDOR_ID { get; set; }
            public string FORNECEDOR_NOME { get; set; }
            /// <summary>
            /// Nullable, so items without a mapped supplier code still load.
            /// </summary>
            public int? FORNECEDOR_COD_BRIVERIX { get; set; }
            public string ITEM_DATA_SERVICO { get; set; }
            public string ITEM_STATUS { get; set; }
            public string COD_ID_PARCEIRO { get; set; }
            public string COD_ID_PARCEIRO_BRIVERIX { get; set; }
            public int? CLIENTE_COD_BRIVERIX { get; set; }
            public DateTime ITEM_CRIADO_EM { get; set; }
            public DateTime ITEM_ATUALIZADO_EM { get; set; }
            public string COD_OS_BRIVERIX_ITEM { get; set; }
            public string cod_voucher_reserva_briverix_item { get; set; }
            public string COD_BRIVERIX_ITEM { get; set; }
            public List<TarifaAF> TARIFAS { get; set; }

            public IntegracaoEmissao integracao_emissao { get; set; }
        }

        public class PagamentoAfiliadosWB
        {
            /// <summary>
            /// Ids are strings in this shape, while the other payment classes use int.
            /// </summary>
            public string ID { get; set; }
            public string ID_RESERVAS { get; set; }
            public string TIPO { get; set; }
            public double VALOR { get; set; }
            public string STATUS { get; set; }
            public DateTime CRIADO_EM { get; set; }
            public DateTime ATUALIZADO_EM { get; set; }
            public CartaoCredito CARTAO_CREDITO { get; set; }
        }


        public class CartaoCredito
        {
            public string MERCHANT_ORDER_ID { get; set; }
            /// <summary>
            /// A string keeps leading zeros and any masking characters exactly as sent.
            /// </summary>
            public string CARTAO_NUMERO { get; set; }
            public string CARTAO_BANDEIRA { get; set; }
            /// <summary>
            /// Not parsed into a date. Its format is whatever the sender uses.
            /// </summary>
            public string CARTAO_VALIDADE { get; set; }
            public string CARTAO_NOME { get; set; }
            public string CARTAO_MOEDA { get; set; }
            public double CARTAO_VALOR { get; set; }
            public int CARTAO_PARCELAS { get; set; }
            public string TID { get; set; }
            public string PROOF_OF_SALE { get; set; }
            public string AUTH { get; set; }
            /// <summary>
            /// An int here, while the owning PagamentoAfiliadosWB.STATUS is a string.
            /// </summary>
            public int STATUS { get; set; }
        }

        public class TarifaAF
        {
            public string NOME { get; set; }
            public string DESCRICAO { get; set; }
            public int QUANTIDADE { get; set; }
            /// <summary>
            /// Unit price is decimal but the total is double, so comparing them needs a cast. For
            /// example, 3 × 19.90m = 59.70m, which should be checked against (decimal)PRECO_TOTAL.
            /// </summary>
            public decimal PRECO_UNITARIO { get; set; }
            public double PRECO_TOTAL { get; set; }
            public string TIPO_PRODUTO { get; set; }
            public string TIPO_PAX { get; set; }
            /// <summary>
            /// Null means no commission was sent, which is different from a commission of 0.
            /// </summary>
            public double? COMISSAO_AFILIADO { get; set; }
            public int? TIPO_TARIFA_BRIVERIX_ID { get; set; }
            public string CRIADO_EM { get; set; }
        }


        public class IntegracaoEmissao
        {
            public int id { get; set; }
            public string integrador_slug { get; set; }
            public int sku { get; set; }
            public string status { get; set; }
            public string ingresso_status { get; set; }
            public string ingresso_url { get; set; }
            public string loc_ext { get; set; }
            /// <summary>
            /// Non-nullable, so an absent value reads as 0.
            /// </summary>
            public int cod_venda_ext { get; set; }
            public string criado_em { get; set; }
            public string atualizado_em { get; set; }
        }
        #endregion
    }
}
