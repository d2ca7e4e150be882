using System;
using System.Collections.Generic;
using System.Data;

namespace Seguranca
{
  public partial class cContas : Seguranca.cGeradorSql
  {
    public void gerarUpdateUnidades(int idUnidade, int idVenda)
    {
      // The stay runs from the earliest check-in to the latest check-out across the sale's items,
      // and null dates are ignored. The lead passenger is written as "Surname/Name".
      string Sql = " select vm.idPacote, DataIn,DataOut,PaxPrincipal " +
                  " from(" +
                  "  select " +
                  " (select min(vi.ddatain) " +
                  " from Vendaitens Vi where Vi.idvenda = " + idVenda + " and vi.ddatain is not null) DataIn," +
                  " (select max(vi.ddataout) from Vendaitens Vi where Vi.idvenda = " + idVenda + " and vi.ddataout is not null) DataOut," +
                  " (select top(1) dssobrenome + '/' + dsNome from VendaPax Vp where Vp.idvenda = " + idVenda + ") as PaxPrincipal) as t" +
                  " join vendames vm on vm.idvenda = " + idVenda + " ";


      List<Dictionary<string, dynamic>> dados = executaQuerySqlListDynamic(Sql, false, false);

      // A vendames row must exist for the sale, or the list is empty and indexing it throws.
      // Single quotes are doubled so a name containing an apostrophe stays inside the SQL literal.
      string sql = "update contas set  PaxPrincipal = '" + Convert.ToString(dados[0]["PaxPrincipal"]).Replace("'", "''") + "' ";

      // The dates are written only when at least one item has them. Otherwise the columns keep
      // their current values.
      if (!string.IsNullOrEmpty(Convert.ToString(dados[0]["DataIn"])))
      {
        sql += ", DataIn = '" + Convert.ToDateTime(dados[0]["DataIn"]).ToString("yyyy-MM-dd") + "' ";
      }
      if (!string.IsNullOrEmpty(Convert.ToString(dados[0]["DataOut"])))
      {
        sql += ", DataOut = '" + Convert.ToDateTime(dados[0]["DataOut"]).ToString("yyyy-MM-dd") + "' ";
      }

      // Only sale-level accounts (no idseqitens) receive passenger and dates. The next two updates
      // cover every row of the sale.
      sql += " where idvenda = " + idVenda + " and idseqitens is null  ";

      executaNaoQuery(sql, false);


      // Company and unit are both set to idUnidade.
      sql = "update contas set idservico = '" + Convert.ToString(dados[0]["idPacote"]).Replace("'", "''") + "',idempresa = " + idUnidade + ", idunidade = " + idUnidade + "  ";
      sql += " where idvenda = " + idVenda + " ";

      executaNaoQuery(sql, false);

      sql = "update lancamentos set idpacote = '" + Convert.ToString(dados[0]["idPacote"]).Replace("'", "''") + "', idservico = '" + Convert.ToString(dados[0]["idPacote"]).Replace("'", "''") + "',idempresa = " + idUnidade + ", idunidade = " + idUnidade + "  ";
      sql += " where idvenda = " + idVenda + " ";

      executaNaoQuery(sql, false);

    }

    public void gerarUpdateClienteContas(int idCliente, int idVenda)
    {
      // Only invoiced receivables and transfer payables are moved to the new client.
      string sql = "update contas set idcreddev = {0}" +
                   "  where idvenda = {1} and (dsoperacao  ='RECEBERFATURADO' or dsoperacao = 'FATPAGARREPASSE') ";
      sql = string.Format(sql, idCliente, idVenda);
      executaNaoQuery(sql, false);
    }

    public void gerarUpdateVendaItensProcessada(int idVenda)
    {
      string sql = "update vendaitens set processada = 1 where idvenda  = {0}  ";

      sql = string.Format(sql, idVenda);

      executaNaoQuery(sql, false);

    }

    public int gerarContasPagoDinheiroVenda(cVendasEmissivo venda, int nrParcela, cParametrosContabeis param, int idUsuarioSession)
    {
      bool flag = param.dsGerarContasPagoDinheiro == 1;
      decimal pagamentosCliente = this.getPagamentosCliente(venda.idVenda, 0, 1);
      // Cash and post-dated cheque entries are rebuilt only for emissivo sales with no recorded
      // client payments. The cash entry also needs dsGerarContasPagoDinheiro set to 1, while the
      // cheque entry does not.
      if (pagamentosCliente == Decimal.Zero && venda.nSistema == cVendasEmissivo.EMISSIVO)
      {
        this.removeContasParcelas(venda.idVenda);
        if (venda.nPagoDinheiro > 0M & flag)
        {
          cContas cContas = new cContas(this.trasacao);
          cContas.addCampo("idtitulo", (object) venda.idVenda, true);
          cContas.addCampo("idvenda", (object) venda.idVenda, true);
          cContas.addCampo("dsnfautorizacao", (object) venda.nNotaFiscal, true);
          cContas.addCampo("dtemissao", (object) venda.dDataEmissao, true);
          cContas.addCampo("dtvencimento", (object) venda.dVencimentoUnico, true);
          cContas.addCampo("idmoeda", (object) venda.idMoeda, true);
          cContas.addCampo("dsobservacao", (object) venda.dsObsCredito, true);
          cContas.addCampo("idbanco", (object) venda.idbanco, true);
          cContas.addCampo("idcreddev", (object) venda.idCliente, true);
          cContas.addCampo("idservico", (object) venda.IdPacote, true);
          cContas.addCampo("idunidade", (object) venda.idEmpresa, true);
          cContas.addCampo("idempresa", (object) venda.idEmpresa, true);
          cContas.addCampo("naberfech", (object) 0, true);
          cContas.addCampo("tpconta", (object) 1, true);
          cContas.addCampo("idtptitulo", (object) 6, true);
          // A cash entry is fully invoiced at creation, so title and invoice amounts are equal in
          // both currencies.
          cContas.addCampo("vltitulo", (object) venda.nPagoDinheiro, true);
          cContas.addCampo("vltitulomo", (object) venda.nPagoDinheiro, true);
          cContas.addCampo("vlfatura", (object) venda.nPagoDinheiro, true);
          cContas.addCampo("vlfaturamo", (object) venda.nPagoDinheiro, true);
          cContas.addCampo("idcategoria", (object) 1, true);
          Seguranca.cTipoCategoria cTipoCategoria = new Seguranca.cTipoCategoria(this.trasacao);
          cTipoCategoria.addWhere("idtpcategoria", (object) 1);
          cTipoCategoria.Carregar();
          // Every entry needs the ledger account of category 1. If that category is missing, the
          // method throws instead of inserting an entry without idPartida.
          if (!cTipoCategoria.temregistro)
            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
          cContas.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"), true);
          cContas.addCampo("idcentrocusto", (object) venda.idCentroCusto, true);
          cContas cont = new cContas(this.trasacao);
          cont.addWhere("idtitulo", (object) venda.idVenda);
          cont.addWhere("nrparcelas", (object) nrParcela);
          cont.Carregar();
          // Moves nrParcela forward to the first instalment number not yet used for this title.
          // Starting at 1 with instalments 1 and 2 already stored, the row is written as 3.
          while (cont.temregistro)
          {
            cont.WhereClean();
            cont.addWhere("idtitulo", (object) venda.idVenda);
            cont.addWhere("nrparcelas", (object) ++nrParcela);
            cont.Carregar();
          }
          cContas.addCampo("idparcela", (object) nrParcela, true);
          cContas.addCampo("nrparcelas", (object) nrParcela, true);
          cContas.Insert((object) idUsuarioSession);
          ++nrParcela;
        }
        if (venda.nPagoChequesPre > 0M)
        {
          cContas cContas = new cContas(this.trasacao);
          cContas.addCampo("idtitulo", (object) venda.idVenda, true);
          cContas.addCampo("idvenda", (object) venda.idVenda, true);
          cContas.addCampo("idparcela", (object) nrParcela, true);
          cContas.addCampo("nrparcelas", (object) nrParcela, true);
          cContas.addCampo("dsnfautorizacao", (object) venda.nNotaFiscal, true);
          cContas.addCampo("dtemissao", (object) venda.dDataEmissao, true);
          cContas.addCampo("dtvencimento", (object) venda.dVencimentoUnico, true);
          cContas.addCampo("idmoeda", (object) venda.idMoeda, true);
          cContas.addCampo("dsobservacao", (object) venda.dsObsCredito, true);
          cContas.addCampo("idbanco", (object) venda.idbanco, true);
          cContas.addCampo("idcreddev", (object) venda.idCliente, true);
          cContas.addCampo("idservico", (object) venda.IdPacote, true);
          cContas.addCampo("idunidade", (object) venda.idEmpresa, true);
          cContas.addCampo("idempresa", (object) venda.idEmpresa, true);
          cContas.addCampo("naberfech", (object) 0, true);
          cContas.addCampo("tpconta", (object) 1, true);
          cContas.addCampo("idtptitulo", (object) 6, true);
          cContas.addCampo("vltitulo", (object) venda.nPagoChequesPre, true);
          cContas.addCampo("vltitulomo", (object) venda.nPagoChequesPre, true);
          cContas.addCampo("vlfatura", (object) venda.nPagoChequesPre, true);
          cContas.addCampo("vlfaturamo", (object) venda.nPagoChequesPre, true);
          cContas.addCampo("idcategoria", (object) 1, true);
          Seguranca.cTipoCategoria cTipoCategoria = new Seguranca.cTipoCategoria(this.trasacao);
          cTipoCategoria.addWhere("idtpcategoria", (object) 1);
          cTipoCategoria.Carregar();
          if (!cTipoCategoria.temregistro)
            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
          cContas.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"), true);
          cContas.addCampo("idcentrocusto", (object) venda.idCentroCusto, true);
          cContas.Insert((object) idUsuarioSession);
          ++nrParcela;
        }
      }
      // Returns the next unused instalment number, so the caller can continue numbering from it.
      return nrParcela;
    }

    public int gerarContasParcelasVenda(
      cVendasEmissivo venda,
      int nrParcela,
      int idUsuarioSession,
      string provisionarRepasseContas,
      int nComRepasse)
    {
      string str = "0";
      cParametros cParametros1 = new cParametros();
      cParametros1.addWhere("nmparametro", (object) "alterarvendarecebida");
      cParametros1.Carregar();
      if (cParametros1.temregistro)
        str = cParametros1.getValorAsString("vlparametro");
      decimal num2;
      decimal num3;
      // Unless alterarvendarecebida is "0" (also the default when the parameter is absent), the
      // payment check is skipped and num3 stays zero, so entries are rebuilt even for sales
      // already paid.
      if (str == "0")
      {
        num3 = this.getPagamentosCliente(venda.idVenda, 0, 1);
      }
      else
      {
        num2 = new decimal();
        num3 = num2;
      }
      // Default used when the idrepasseretido parameter is absent. Its value becomes the title
      // type of withheld transfers.
      string str1 = "1";
      cParametros cParametros2 = new cParametros();
      cParametros2.addWhere("nmparametro", (object) "idrepasseretido");
      cParametros2.Carregar();
      if (cParametros2.temregistro)
        str1 = cParametros2.getValorAsString("vlparametro");
      // Entries are rebuilt only when no client payment has been recorded. Existing instalment
      // entries are removed first, so calling this twice does not duplicate rows.
      if (num3 == Decimal.Zero)
      {
        this.removeContasParcelas(venda.idVenda);
        cContas cContas1 = new cContas(this.trasacao);
        cContas cContas2 = new cContas(this.trasacao);
        Seguranca.cTipoCategoria cTipoCategoria = new Seguranca.cTipoCategoria(this.trasacao);
        cParcelasDaVenda cParcelasDaVenda = new cParcelasDaVenda(this.trasacao);
        cParcelasDaVenda.addWhere("idVenda", (object) venda.idVenda);
        foreach (DataRow row in cParcelasDaVenda.getTodosRegistros(false).Rows)
        {
          num3 = Convert.ToDecimal(row["VlPago"]);
          Decimal num5 = Convert.ToDecimal(row["nValor"]);
          Decimal num6 = Convert.ToDecimal(row["nValorMoeda"]);
          // Instalments whose value is zero, or that already show a paid amount, produce no entry.
          // num3 is reused here as the paid amount of the current row.
          if (!(num5 == Decimal.Zero) && num3 == Decimal.Zero)
          {
            cContas2.addCampo("idtitulo", (object) venda.idVenda, true);
            cContas2.addCampo("idvenda", (object) venda.idVenda, true);
            cContas2.addCampo("dsnfautorizacao", (object) venda.nNotaFiscal, true);
            cContas2.addCampo("dtemissao", (object) venda.dDataEmissao, true);
            cContas2.addCampo("dtvencimento", (object) Convert.ToDateTime(row["dVencimento"]), true);
            cContas2.addCampo("idmoeda", (object) venda.idMoeda, true);
            cContas2.addCampo("dsobservacao", (object) venda.dsObsCredito, true);
            cContas2.addCampo("idbanco", (object) venda.idbanco, true);
            cContas2.addCampo("idcreddev", (object) venda.idCliente, true);
            cContas2.addCampo("idservico", (object) venda.IdPacote, true);
            cContas2.addCampo("idunidade", (object) venda.idEmpresa, true);
            cContas2.addCampo("idempresa", (object) venda.idEmpresa, true);
            cContas2.addCampo("naberfech", (object) 0, true);
            cContas2.addCampo("idVencimentoParcela", row["IdLancamento"], true);
            // A negative instalment value is an amount owed by the agency, so it becomes a payable
            // (tpconta 2) stored with a positive sign. For example, -150.00 is written as vltitulo
            // 150.00.
            if (Convert.ToDecimal(row["nValor"]) < Decimal.Zero)
            {
              cContas2.addCampo("tpconta", (object) 2, true);
              if (venda.FLREPASSERETICO == 1)
                cContas2.addCampo("idtptitulo", (object) str1, true);
              else
                cContas2.addCampo("idtptitulo", (object) 2, true);
              num5 *= Decimal.MinusOne;
              num6 *= Decimal.MinusOne;
              cContas2.addCampo("vltitulo", (object) num5, true);
              cContas2.addCampo("vltitulomo", (object) num6, true);
              cContas2.addCampo("vlfatura", (object) num5, true);
              cContas2.addCampo("vlfaturamo", (object) num6, true);
              // When provisioning is on, the payable is flagged as a provision dated on the sale's
              // accounting date, with nComRepasse as the counter-account.
              if (provisionarRepasseContas == "1")
              {
                cContas2.addCampo("dtcompetencia", (object) venda.dDataContabil, true);
                cContas2.addCampo("flprovisao", (object) 1, true);
                cContas2.addCampo("idcontrapartida", (object) nComRepasse, true);
              }
            }
            else
            {
              cContas2.addCampo("tpconta", (object) 1, true);
              cContas2.addCampo("idtptitulo", (object) 1, true);
              cContas2.addCampo("vltitulo", (object) num5, true);
              cContas2.addCampo("vltitulomo", (object) num6, true);
              cContas2.addCampo("vlfatura", (object) venda.nPagoCreditoLoja, true);
              cContas2.addCampo("vlfaturamo", (object) venda.nPagoCreditoLoja, true);
            }
            cContas2.addCampo("idcategoria", (object) 1, true);
            cTipoCategoria.addWhere("idtpcategoria", (object) 1);
            cTipoCategoria.Carregar();
            if (!cTipoCategoria.temregistro)
              throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
            cContas2.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"), true);
            cContas2.addCampo("idcentrocusto", (object) venda.idCentroCusto, true);
            cContas1.addWhere("idtitulo", (object) venda.idVenda);
            cContas1.addWhere("nrparcelas", (object) nrParcela);
            cContas1.Carregar();
            while (cContas1.temregistro)
            {
              cContas1.WhereClean();
              cContas1.addWhere("idtitulo", (object) venda.idVenda);
              cContas1.addWhere("nrparcelas", (object) ++nrParcela);
              cContas1.Carregar();
            }
            cContas2.addCampo("idparcela", (object) nrParcela, true);
            cContas2.addCampo("nrparcelas", (object) nrParcela, true);
            // Payables are tagged RECEBERFATURADO as well, so gerarUpdateClienteContas will also
            // reassign their idcreddev.
            cContas2.addCampo("dsOperacao", (object) "RECEBERFATURADO", true);
            cContas2.Insert((object) idUsuarioSession);
            ++nrParcela;
            // The same objects are reused for every instalment, so fields and filters are cleared
            // before the next row is built.
            cContas2.AllClean();
            cTipoCategoria.AllClean();
            cContas1.AllClean();
          }
        }
      }
      return nrParcela;
    }

    /// <summary>
    /// Sums every instalment value, negatives included. For example, 500.00 and -200.00 give
    /// 300.00, and a sale with no instalments gives zero.
    /// </summary>
    public Decimal conferirContasParcelasVenda(cVendasEmissivo venda)
    {
      Decimal num = new Decimal();
      cContas cContas = new cContas(this.trasacao);
      cParcelasDaVenda cParcelasDaVenda = new cParcelasDaVenda(this.trasacao);
      cParcelasDaVenda.addWhere("idVenda", (object) venda.idVenda);
      foreach (DataRow row in cParcelasDaVenda.getTodosRegistros(false).Rows)
        num += Convert.ToDecimal(row["nValor"]);
      return num;
    }
  }
}
