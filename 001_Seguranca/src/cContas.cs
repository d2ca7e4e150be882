using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Net.Mail;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        public cContas() : base("contas") { }

        /// <summary>
        /// When a transaction is given, its connection is taken too, so statements built here run
        /// inside that transaction. A null transaction leaves the base connection untouched.
        /// </summary>
        public cContas(SqlTransaction ttransacao) : base("contas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g.
        /// O'Brien becomes O''Brien. Null is returned as null.
        /// </summary>
        private static string EscaparAspas(string valor)
        {
            return valor == null ? valor : valor.Replace("'", "''");
        }

        /// <summary>
        /// Keeps only digits, commas and whitespace, so the value can be pasted into an IN (...)
        /// list. Other characters are dropped, not split on: "12, 3a;4" becomes "12, 34". Null
        /// stays null, and an all-invalid input becomes "".
        /// </summary>
        private static string SomenteListaIds(string valor)
        {
            return valor == null ? valor : new string(valor.Where(ch => char.IsDigit(ch) || ch == ',' || char.IsWhiteSpace(ch)).ToArray());
        }

        /// <summary>
        /// Only builds the statement; the caller runs it. With "IN" the argument is a
        /// comma-separated id list, otherwise it must be a single id. Setting naberfech to 1 closes
        /// the account.
        /// </summary>
        public static string fecharContaPorIdContas(string idContasSelecionadas, string operador = "")
        {
            if (operador == "IN")
            {
                return "update contas set naberfech=1 where idconta in (" + idContasSelecionadas + ");";
            }
            else
            {
                return "update contas set naberfech=1 where idconta = " + idContasSelecionadas + ";";
            }
        }


        /// <summary>
        /// Mirror of fecharContaPorIdContas: naberfech 0 reopens the accounts.
        /// </summary>
        public static string abrirContaPorIdContas(string idContasSelecionadas, string operador = "")
        {
            if (operador == "IN")
            {
                return "update contas set naberfech=0 where idconta in (" + idContasSelecionadas + ");";
            }
            else
            {
                return "update contas set naberfech=0 where idconta = " + idContasSelecionadas + ";";
            }
        }

        /// <summary>
        /// idconta is a single int, so the "IN" form is a one-element list and both branches delete
        /// the same row.
        /// </summary>
        public static string removerContasPorIdContas(int idconta, string operador = "")
        {
            if (operador == "IN")
            {
                return string.Format("DELETE CONTAS WHERE IDCONTA in ({0}); ", idconta);
            }
            else
            {
                return string.Format("DELETE CONTAS WHERE IDCONTA = {0}; ", idconta);
            }
        }

        /// <summary>
        /// conferido 0 attaches the rows in registros to invoice fatura. Only rows that are still
        /// open (naberfech 0) and have no invoice are touched, so rows already invoiced are left
        /// alone. conferido non-zero detaches them again, but only rows that belong to that fatura.
        /// registros must be a comma-separated id list.
        /// </summary>
        public DataTable marcarConferidos(
    int fatura,
    string registros,
    int conferido,
    string dtVencimento,
    string dtConferencia,
    string faturaPessoa,
    string usuario,
    int gerarContasItens)
        {
            string query = "";
            if (conferido == 0)
            {
                // gerarContasItens 1 also moves the rows to naberfech 2, which the other queries
                // here treat as open but conferred.
                if (gerarContasItens == 1)
                {
                    query = string.Format("UPDATE contas set nrfatura = {0}, dtvencimento = '{1}', dtconferencia = '{2}', dsfaturapessoa = '{3}', idUsuarioConferiu = '{4}', naberfech = 2 where naberfech = 0 and nrfatura is null and idconta in ({5})", fatura, dtVencimento, dtConferencia, faturaPessoa, usuario, registros);
                }
                else
                {
                    query = string.Format("UPDATE contas set nrfatura = {0}, dtvencimento = '{1}', dtconferencia = '{2}', dsfaturapessoa = '{3}', idUsuarioConferiu = '{4}' where naberfech = 0 and nrfatura is null and idconta in ({5})", fatura, dtVencimento, dtConferencia, faturaPessoa, usuario, registros);
                }
            }
            else
            {
                // Undoing the mark clears nrfatura, dtconferencia and dsfaturapessoa and reopens
                // the row. dtvencimento and idUsuarioConferiu keep their values.
                query = string.Format("UPDATE contas set nrfatura = NULL,  dtconferencia = NULL, dsfaturapessoa = NULL, naberfech = 0 where idconta in ({0}) and nrfatura = {1} ", registros, fatura);
            }
            query = string.Format(query, fatura, registros, dtVencimento, dtConferencia, faturaPessoa, usuario);
            return executaQuerySql(query, false);
        }
        /// <summary>
        /// Builds a report grouped per escala, person and service date. The built SQL is returned
        /// through sqlretorno. Dates are quote-escaped and Escala, Filial and Fatura are cut down
        /// to id lists. TipoTitulo is used as passed.
        /// </summary>
        public DataTable grid2(
        string DataInicial,
            string DataFinal,
            string Escala,
            int Pessoa,
            string TipoTitulo,
            string Filial,
            int Servico,
            int QualPeriodo,
            string Fatura,
            int Situacao,
            int idPacote,
            out string sqlretorno)
        {
            string query = "";
            string strSelect = "";
            string clausulaContas = "";
            DataInicial = EscaparAspas(DataInicial);
            DataFinal = EscaparAspas(DataFinal);
            Escala = SomenteListaIds(Escala);
            Filial = SomenteListaIds(Filial);
            Fatura = SomenteListaIds(Fatura);

            strSelect +=
            " select dbo.fnc_vendasdaescala(vit.idescala, c.idcreddev, '', '') as vendasdaescala,"
            + @"
            dbo.fnc_vtptitulosdaescala(vit.idescala, c.idcreddev,'','') as titulosdaescala, 
	        dbo.fnc_vlpagodaescala(vit.idescala, c.idcreddev,'','')as vlpagodaescala, ";
            strSelect +=
            " vit.IDESCALA idEscala, s.dsnome as Servico, c.dtconferencia, usu.nmusuario, isNull(sum(vIt.NPAX),0) totalPax, isNull(sum(c.vltitulo),0) total, mo.dsSimbolo, isNull(sum(c.vltitulomo),0) totalMoeda,"
            + @"
            c.dtconferencia dataConferencia, c.nrfatura Fatura, pes.dsRazao, vIt.DATAAPRESENTACAO as dataServico, c.dsobservacao"
            + @"
            from vendaItens as vIt 
            LEFT OUTER JOIN contas c on c.idvenda = vIt.IDVENDA and c.idseqitens = vIt.IDSEQITENS 
            LEFT OUTER JOIN VendaMes vM on vM.idVenda = vIt.IDVENDA and vm.nsituacao <> 3
            LEFT OUTER JOIN tipotitulo tP on tp.idtipotitulo = c.idtptitulo 
            LEFT OUTER JOIN pessoas pes on pes.idPessoa = c.idcreddev  
            LEFT OUTER JOIN servicos s on s.IdServico = vit.idservico 
            LEFT OUTER JOIN moedas mo on mo.IdMoeda = c.idmoeda  
            left outer join Pacotes pc on pc.IdPacote = vM.idpacote
            left outer join usuarios usu on usu.idusuario = c.idUsuarioConferiu";

            // Opens two parentheses. The filters added up to the Fatura step sit inside the inner
            // group, so a Fatura number is ORed past all of them. For example, Fatura "15" gives
            // WHERE (( 0=0 AND ... ) or c.nrfatura = 15 ), which brings in every row of invoice 15
            // whatever its dates or escala. Keep that order when adding filters.
            strSelect += " WHERE (( 0=0 ";

            // QualPeriodo 0 filters on reservation date, 1 on presentation date, 2 on due date,
            // and 3 on the first presentation date of the sale. Any other value falls back to due
            // date.
            if (QualPeriodo == 0)
            {
                strSelect += " AND vIt.DDATARESERVA between '" + DataInicial + "' and '" + DataFinal + "' ";
            }
            else if (QualPeriodo == 1)
            {
                strSelect += " AND  vIt.DATAAPRESENTACAO between '" + DataInicial + "' and '" + DataFinal + "' ";
            }
            else if (QualPeriodo == 2)
            {
                strSelect += " AND  c.dtvencimento between '" + DataInicial + "' and '" + DataFinal + "' ";
            }
            else if (QualPeriodo == 3)
            {
                // The earliest DATAAPRESENTACAO is looked up through vM. Rows with no VendaMes
                // match, including sales with nsituacao 3 excluded by the join, get a null minimum
                // and are dropped.
                strSelect += @" AND ((select min(DATAAPRESENTACAO) from vendaitens where idvenda = vm.idvenda) between '" + DataInicial + "' and '" + DataFinal + "' )";
            }
            else
            {
                strSelect += " AND  c.dtvencimento between '" + DataInicial + "' and '" + DataFinal + "' ";
            }
            if (Escala != "")
            {
                strSelect += " AND vIt.IDESCALA in(" + Escala + ")";

            }
            if (Pessoa != 0)
            {
                strSelect += string.Format(" AND c.idcreddev = {0}", Pessoa);
            }
            if (Filial != "")
            {
                strSelect += " AND vIt.idunidade in (" + Filial + ") ";
            }
            if (Servico != 0)
            {
                strSelect += string.Format(" AND s.idservico = {0}", Servico);
            }
            if (idPacote != 0)
            {
                strSelect += string.Format(" and (vM.IDPACOTE = {0}) ", idPacote);
            }
            if (TipoTitulo != "")
            {
                // query only carries the title-type filter here. It stays empty when TipoTitulo is
                // "".
                query = " AND tp.idtipotitulo in (" + TipoTitulo + ") ";
            }

            strSelect += " " + query + " ";

            // Both "" and "0" mean no invoice, which closes both parentheses without the OR.
            if (Fatura == "" || Fatura == "0")
            {
                strSelect += " ))";
            }
            else
            {
                strSelect += ") or c.nrfatura = " + Fatura + " )";

            }

            // Situacao picks one account-state filter: 0 open or conferred, 10 invoiced, 20
            // uninvoiced with escala, 30 uninvoiced without escala, 40 any uninvoiced open, 50
            // closed. A Fatura narrows 0, 10 and 50 to that invoice. Other values add no state
            // filter. The clause is appended after the closing parentheses, so it also restricts
            // rows pulled in by the Fatura OR.
            if (Situacao == 0)
            {
                if (Fatura == "" || Fatura == "0")
                {
                    clausulaContas = " AND (c.naberfech = 0 or c.naberfech = 2) ";
                }
            }
            if ((Situacao == 0) && (Fatura != "" && Fatura != "0"))
            {
                clausulaContas = " AND (c.nrfatura is null or c.nrfatura = " + Fatura + ") and (c.naberfech = 0 or c.naberfech = 2)  ";
            }
            if (Situacao == 10)
            {
                if (Fatura == "" || Fatura == "0")
                {
                    clausulaContas = " AND c.nrfatura is not null and (c.naberfech = 0 or c.naberfech = 2)  ";
                }
            }
            if ((Situacao == 10) && (Fatura != "" && Fatura != "0"))
            {
                clausulaContas = " AND (c.nrfatura = " + Fatura + ") and (c.naberfech = 0 or c.naberfech = 2)  ";
            }
            if (Situacao == 20)
            {
                clausulaContas = " AND c.nrfatura is null and vIt.idescala is not null and c.naberfech = 0 ";
            }
            if (Situacao == 30)
            {
                clausulaContas = " AND c.nrfatura is null and vIt.idescala is null and c.naberfech = 0  ";
            }
            if (Situacao == 40)
            {
                clausulaContas = " AND c.nrfatura is null and c.naberfech = 0 ";
            }
            if (Situacao == 50)
            {
                if (Fatura == "" || Fatura == "0")
                {
                    clausulaContas = " AND  c.naberfech = 1 ";
                }
            }
            if ((Situacao == 50) && (Fatura != "" && Fatura != "0"))
            {
                clausulaContas = " AND (c.nrfatura = " + Fatura + ") and c.naberfech =1 ";
            }
            strSelect += clausulaContas;

            // Ordering by pes.dsRazao first and c.idcreddev second keeps rows of people with equal
            // names apart.
            strSelect +=
               "  group by vit.IDESCALA, s.dsnome, mo.dsSimbolo, usu.nmusuario,c.dtconferencia, c.nrfatura, c.idcreddev,pes.dsRazao, vIt.DATAAPRESENTACAO, c.dsobservacao"
              +
              " order by pes.dsRazao,c.idcreddev, vit.idescala";

            strSelect = string.Format(strSelect, DataInicial, DataFinal, Pessoa, TipoTitulo, Filial, Servico, QualPeriodo, Fatura, idPacote);
            sqlretorno = strSelect;
            return executaQuerySql(strSelect, true);
        }
        /// <summary>
        /// Every argument goes to SP_Contas_Receptivo_Fatura as a quoted string, in this fixed
        /// order, so the procedure's parameter order must match. The literal "undefined" for
        /// idEscala is treated as no escala.
        /// </summary>
        public DataTable provisionarContas(string DataInicial, string DataFinal, int Pessoa, string TipoTitulo, int Situacao, string Filial, int Servico, int QualPeriodo, string Fatura, string idEscala, int idPacote, int idVenda)
        {
            idEscala = idEscala == "undefined" ? "" : idEscala;
            DataInicial = EscaparAspas(DataInicial);
            DataFinal = EscaparAspas(DataFinal);
            TipoTitulo = EscaparAspas(TipoTitulo);
            Filial = EscaparAspas(Filial);
            Fatura = EscaparAspas(Fatura);
            idEscala = EscaparAspas(idEscala);
            string SQL = string.Format("SP_Contas_Receptivo_Fatura '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}' ", DataInicial, DataFinal, Pessoa, TipoTitulo, Situacao, Filial, Servico, QualPeriodo, Fatura, idEscala, idPacote, idVenda);
            SQL = string.Format(SQL, DataInicial, DataFinal, Pessoa, TipoTitulo, Situacao, Filial, Servico, QualPeriodo, Fatura, idEscala, idPacote, idVenda);
            return executaQuerySql(SQL, true);
        }
        public List<Dictionary<string, string>> ContasTitulosMarcados(string idcontas,string nrfatura,string idpessoa)
        {
            // idcontas is sent quoted, but nrfatura and idpessoa are placed bare. They must be
            // non-empty numeric text or the argument list is broken.
            string SQL = "sp_contas_titulos_marcados '"+ idcontas + "',"+ nrfatura + ", "+ idpessoa;
            return executaQuerySqlList(SQL, false);
        }
        /// <summary>
        /// Returns the first nrfatura matching the given filters, or "" when nothing matches. Each
        /// filter applies only when its argument is non-empty, and idtitulo goes in unquoted.
        /// </summary>
        public string verificaTituloDeFaturaAgrupada(string idtitulo,string dsAutorizacao)
        {
            string query = @"select top(1) c.nrfatura
                                        from contas c where 1=1 ";
            if (!string.IsNullOrEmpty(idtitulo))
            {
                query +=@" and c.nrfatura = "+ idtitulo;
            }
            if (!string.IsNullOrEmpty(dsAutorizacao))
            {
                query +=@" and c.dsnfautorizacao = '"+EscaparAspas(dsAutorizacao)+"'";
            }
            object resposta=executaEscalar(query, false);
            // A NULL nrfatura comes back as DBNull, whose ToString is "", so it also yields "".
            if (resposta!=null && resposta.ToString().Length>0)
            {
                return resposta.ToString();
            }
            return "";
        }
        /// <summary>
        /// Returns an update text only when one of the two parameters is above 0; otherwise it
        /// returns "". idfatagrupada takes precedence over idContasSelecionadas, and with neither
        /// set the result is also "". The targets are accounts whose nrfatura equals the idtitulo
        /// of the paid or selected accounts.
        /// </summary>
        public string atualizaCaixaPorFatura(cParametros cParametros,string idFaturaBaixa,int opCaixa, int idfatagrupada, string idContasSelecionadas)
        {
            int gerarcontasitensreceptivo = cParametros.getParametroPorChaveInt(cParametros, "gerarcontasitensreceptivo", 0);
            int gerarcontasitensFaturamentoEmissivo = cParametros.getParametroPorChaveInt(cParametros, "gerarcontasitensFaturamentoEmissivo", 0);
            if (gerarcontasitensreceptivo > 0 || gerarcontasitensFaturamentoEmissivo > 0)
            {
                if(idfatagrupada > 0)
                {
                    return string.Format(@" update contas set naberfech = {0} where nrfatura in
(select ct.idtitulo from pagamentos pg
join contas ct on ct.idconta = pg.idconta
where pg.idfatagrupada = {1}) ", opCaixa, idfatagrupada);
                }
                else if (!string.IsNullOrEmpty(idContasSelecionadas))
                {
                    return string.Format(@" update contas set naberfech = {0} where nrfatura in
(select idtitulo from contas
where idconta in ({1})) ", opCaixa, idContasSelecionadas);
                }
                
            }
            return "";
        }
        /// <summary>
        /// Sends the first 13 filters to SP_Contas_Emissivo in this order; bsp is not passed on.
        /// The call text is returned through sqlretorno.
        /// </summary>
        public List<Dictionary<string, string>> ContasEmissivoFatura(string Fatura, int idMoeda, int qualPeriodo, string numTitulo, string Autorizacao, string dataInicial, string dataFinal, int Pessoa, string Filial, string Cliente, string TipoTitulo, int Agrupamento, int TipoConta, string bsp, out string sqlretorno)
        {
            string query = "";
            Fatura = EscaparAspas(Fatura); numTitulo = EscaparAspas(numTitulo); Autorizacao = EscaparAspas(Autorizacao); dataInicial = EscaparAspas(dataInicial);
            dataFinal = EscaparAspas(dataFinal); Filial = EscaparAspas(Filial); Cliente = EscaparAspas(Cliente); TipoTitulo = EscaparAspas(TipoTitulo);

            query = String.Format(string.Format("SP_Contas_Emissivo '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}','{11}','{12}' ", Fatura, idMoeda, qualPeriodo, numTitulo, Autorizacao, dataInicial, dataFinal, Pessoa, Filial, Cliente, TipoTitulo, Agrupamento, TipoConta), Fatura, idMoeda, qualPeriodo, numTitulo, Autorizacao, dataInicial, dataFinal, Pessoa, Filial, Cliente, TipoTitulo, Agrupamento, TipoConta);

            sqlretorno = query;
            return executaQuerySqlList(query, true);
        }
        public List<Dictionary<string, string>> ContasEmissivoFatura_bkp08_09(string Fatura, int idMoeda, int qualPeriodo, string numTitulo, string Autorizacao, string dataInicial, string dataFinal, int Pessoa, string Filial, string Cliente, string TipoTitulo, int Agrupamento, int TipoConta, string bsp, out string sqlretorno)
        {
            string query = "";
            // Category pattern for the bsp filter. bsp "0" keeps sales with an item whose supplier
            // category matches it exactly, because there are no wildcards. bsp "1" keeps sales
            // with an item whose category does not contain it. Any other bsp adds no filter.
            string querySelect = "FAB";
            query = "select   (select top(1) dsrazao from empresas) as dsrazao,  case vm.nsituacao when 0 then"
                +@"
'PRO' when 1 then 'RAS'  when 2 then 'AA' else 'MAN' end as nsituacao, '0' as NumIntegrador, c.nrfatura, 
case when c.idCartoesDaVenda is null then p.dsrazao else cv.dsnome end as Nomefinanciado,  
case when cv.idcontacontabil is null then p.dsRazao else ct.nmcontacontabil end as ContaEntrada, 
case when c.idCartoesDaVenda is null then p.dscnpjcpf else cv.dscpfcnpj end as Docfinanciado,  ";

            query += @"c.contabsp,c.idconta, c.tpconta,c.idtitulo,c.idparcela, idsequenciaparcela, c.idvenda, 
case c.dsnfautorizacao when  '' then
c.dsobservacao
else
c.dsnfautorizacao end as dsnfautorizacao,
cv.nNumeroCartao,
	convert(varchar(10),dtemissao,103) as dtemissao,
	convert(varchar(10),dtvencimento,103) as dtvencimento,
	vltitulo,	
vm.idcliente,
	c.idmoeda,
	c.vltitulomo,	
	c.dsobservacao,
	c.nboleto,
	c.idbanco,
	c.idtptitulo, dsoperacao,
	vltaxacobranca,
	c.idservico,
	c.idunidade,
	naberfech,
	c.idcentrocusto, 
	cve.dsrazao as NomeClientedaVenda, c.idcreddev,p.dsRazao NomePessoa,  (vm.dssolicitante) as Solicitante, 	p.dsTelefones, p.dscelular,
	p.dsEmail, t.dstipotitulo TipoTitulo, 	m.dsSimbolo Moeda,
	case when a.dsnome is null then at.dsnome
    else a.dsnome end as Banco,
	case when a.dsnome is null then at.dsnome else a.dsnome  end as Agrupamento,
	case when c.idcartoesdavenda is null then b.dsbanco else ap.dsAgrupamento end as Cobranca,
	s.DsNome Pacote,
	u.nmunidade Filial,
	cc.dsNome CentroCusto,
	vm.idemissor,
	usu.nmfantasia as NomeEmissor,	case c.tpconta when 1 then
	'R'
	ELSE
	'P'
	end as TC, CASE c.idmoeda WHEN 1 THEN 
	 isnull((select isnull(sum(nvalor),0) from Pagamentos Pg 
	 where pg.idconta = c.idconta),0) 
	 ELSE 
	 isnull((select isnull(sum(nvalormo),0) from Pagamentos Pg 
	 where pg.idconta = c.idconta),0) 
	 END as VlPago,
    CASE c.idmoeda WHEN 1 THEN 
	(isnull((c.vltitulo - (select isnull(sum(nvalor),0) from Pagamentos Pg 
	 where pg.idconta = c.idconta)),0))
	ELSE 
	(isnull((c.vltitulomo - (select isnull(sum(nvalormo),0) from Pagamentos Pg 
	where pg.idconta = c.idconta)),0)) 
	END as Saldo, ";

            query += @"
       CASE c.idmoeda WHEN 1 THEN 
	   isnull((c.vltitulo - (select isnull(sum(nvalor),0) from Pagamentos Pg 
	   where pg.idconta = c.idconta)),0)	 
	    ELSE 
	   (isnull((c.vltitulomo - (select isnull(sum(nvalormo),0) from Pagamentos Pg 
	   where pg.idconta = c.idconta)),0))   
	  
	  END as SaldoAtualizado ,  ";
            query += @"0 as nCambioEmpesa,  
     (select convert(varchar(10),max(ddata),103) as dtPago from Pagamentos Pg  where pg.idconta = c.idconta) as dtPago,
	  c.PaxPrincipal, 
	  c.DataIn,
	  c.DataOut,

	ROW_NUMBER() OVER (order by  c.idconta) as RowNumber, ";
            // For TipoConta 3, NumAbertos counts the other open receivables (tpconta 1, no card)
            // of the same sale. The outer select keeps only rows where that count is 0. With a
            // TipoTitulo set, only title type 1 is counted.
            if (TipoConta == 3)
            {
                query += " isnull((select count(idconta) from contas where contas.idvenda = c.idvenda and naberfech=0 and contas.tpconta=1 and idcartoesdavenda is null ";
                if (!string.IsNullOrEmpty(TipoTitulo))
                {
                    query += "  and contas.idtptitulo = 1 ";
                }
                query+="),0) as NumAbertos ";
            }
            else
            {
                query += " 0 as NumAbertos ";
            }
            string SQL = "from contas c  left outer join tipotitulo t on idtipotitulo = c.idtptitulo"
                + @"
left outer join Moedas m on m.idmoeda = c.idmoeda
left outer join bancos b on b.idbanco = c.idbanco
left outer join Pacotes s on s.IdPacote = c.Idservico
left outer join unidades u on u.idunidade = c.idunidade
left outer join centroCusto cc on cc.IdCentroCusto = c.idcentrocusto
left outer join vendames vm on vm.idvenda = c.idvenda 
left outer join Pessoas cve on cve.idpessoa= vm.idcliente 
left outer join pessoas usu on usu.idpessoa = vm.idemissor 
left outer join parametroscontabeis_financeira pf on pf.idpessoa= c.idcreddev and pf.idempresa = c.idunidade
left outer join admcc a on a.idadmcc = pf.idadmcc 
left outer join admcc at on at.idadmcc = t.idadmcc 
left outer join cartoesdavenda cv on cv.idlancamento = c.idCartoesDaVenda 
left outer join contascontabeis ct on ct.idcontacontabil  = cv.idcontacontabil  
left outer join agrupamentopagamento ap on ap.idagrupamentopagamento = cv.idagrupamentopagamento  
left outer join Pessoas p on p.IdPessoa = c.idcreddev";
            string SQLWHERE = " where 0=0 ";
            // Keeps accounts whose sale situation is 0 or null, or 3 with a cancellation date. It
            // also requires the sale header to be missing, not in situation 3, or cancelled.
            SQLWHERE += " and ((c.nsituacaovenda = 0 or c.nsituacaovenda is null "

                +@" or (c.nsituacaovenda = 3 and vm.dDataCancelamento is not null))) and((vm.nsituacao<> 3 or vm.nsituacao is null or vm.dDataCancelamento is not null)) ";
            // With an invoice number only that filter applies. None of the filters below run, and
            // naberfech is not checked.
            if (Fatura != "")
            {
                SQLWHERE = SQLWHERE + "  AND (c.nrfatura = " + Fatura + " )";
            }
            else if (Fatura == "")
            {
                SQLWHERE += " AND naberfech = 0 AND (c.nrfatura = '' or c.nrfatura is null)";
                if (idMoeda > 0)
                {
                    SQLWHERE += string.Format(" and c.idmoeda = '{0}' ", idMoeda);
                }
                if (qualPeriodo == 0 && numTitulo == "" || numTitulo == "0" && Autorizacao == "")
                {
                    SQLWHERE = SQLWHERE + " and (dtemissao >= '" + dataInicial + "' and dtemissao <= '" + dataFinal + "')";
                }
                else if (qualPeriodo == 1 && numTitulo == "" || numTitulo == "0" && Autorizacao == "")
                {
                    SQLWHERE = SQLWHERE + " and(dtvencimento >= '" + dataInicial + "' and dtvencimento <= '" + dataFinal + "')";
                }

                if (Pessoa != 0)
                {
                    SQLWHERE += string.Format(" and (c.idcreddev = Cast({0} as varchar(10)) ) ", Pessoa);
                }
                if (Agrupamento != 0)
                {
                    SQLWHERE = SQLWHERE + string.Format(" and (a.idadmcc = {0} or t.idadmcc = {1}) ", Agrupamento, Agrupamento);
                }

                // TipoConta 1 keeps receivables and 2 or 3 keep payables; other values keep both.
                // With 3 this yields payables of sales that have no open receivables.
                if (TipoConta == 1)
                {
                    SQLWHERE += " and (c.tpconta = 1) ";
                }

                else if (TipoConta == 2 || TipoConta == 3)
                {
                    SQLWHERE += " and (c.tpconta = 2) ";
                }

                if (Filial != "" && Filial != "0")
                {
                    SQLWHERE = SQLWHERE + " and (c.idempresa IN(" + Filial + ")) ";
                }
                if (Cliente != "")
                {
                    SQLWHERE = SQLWHERE + " and (vm.idcliente IN(" + Cliente + ")) ";
                }
                if (Fatura == "" && !string.IsNullOrEmpty(TipoTitulo))
                {
                    SQLWHERE = SQLWHERE + " and (c.idtptitulo IN(" + TipoTitulo + "))";
                }

                // Always true inside this branch, so uninvoiced rows are required again.
                if (Fatura == "")
                {
                    SQLWHERE += " and (c.nrfatura is null) ";
                }
                if (Autorizacao != String.Empty)
                {
                    SQLWHERE = SQLWHERE + " and ((upper(c.dsnfautorizacao) like '%" + EscaparAspas(Autorizacao) + "%') or ";
                    SQLWHERE = SQLWHERE + "  (upper(cv.dscpfcnpj) like '%" + EscaparAspas(Autorizacao) + "%')) ";
                }
                if (bsp == "0")
                {
                    SQLWHERE = SQLWHERE + @"and (exists (select top(1) pessoas.idcategoria from vendaitens 
left outer join pessoas on pessoas.idpessoa = vendaitens.idfornecedor
where vendaitens.idvenda = c.idvenda and pessoas.idcategoria like '"+ querySelect + "')) ";
                }
                else if(bsp == "1") 
                {
                    SQLWHERE += $@"and (exists (select top(1) pessoas.idcategoria from vendaitens 
            left outer join pessoas on pessoas.idpessoa = vendaitens.idfornecedor
            where vendaitens.idvenda = c.idvenda and pessoas.idcategoria not like '%{querySelect}%'))";

                }
            }

            string strSelect = "";
            if(TipoConta == 3)
            {
                strSelect = "select S.* from (" + query + SQL + SQLWHERE + ") as s where s.NumAbertos = 0 ";
            }
            else
            {
                strSelect = "select S.* from (" + query + SQL + SQLWHERE + ") as s  ";
            }

            if (qualPeriodo == 0)
            {
                strSelect += "  order by dtvencimento";
            }
            else
            {
                if (Fatura != "")
                {
                    strSelect += "  order by nrfatura desc, dtvencimento";
                }
                else
                {
                    strSelect += " order by dtemissao";
                }
            }
            sqlretorno = strSelect;
            return executaQuerySqlList(strSelect, true);
        }
        /// <summary>
        /// Counts the open receivables of the sale other than idconta. With vlparametro "FRTPY"
        /// only title type 1 counts. The ids are formatted in unquoted, so they must be numeric.
        /// </summary>
        public List<Dictionary<string, string>> verificarVendaAberta(object idvenda, object idconta, object vlparametro)
        {
            string query = string.Format(@"select count(naberfech) temaberto 
                            from contas c
                            join VendaMes vm on vm.idVenda = c.idvenda
                            where c.tpconta=1 
                            and c.idvenda = {0} 
                            and c.idconta <> {1}  
                            and c.naberfech=0 ",idvenda,idconta);
            if ("FRTPY".Equals(vlparametro))
            {
                query += " and c.idtptitulo = 1 ";
            }
            return executaQuerySqlList(query, false);
        }
        public DataTable listaConta()
        {
            string SQL = @"
							SELECT  idconta, dsconta, vlsaldo, nrbanco, nragencia, nrconta
							FROM    contas
						  ";
            return executaQuerySql(SQL, true);
        }
        public DataTable listaConta(string idconta)
        {
            string SQL = @"
							SELECT  ISNULL(idconta,0)AS idconta
							FROM    contas
							WHERE   idconta = '{0}'
						  ";
            SQL = string.Format(SQL, idconta);

            return executaQuerySql(SQL, true);
        }
    }
}
