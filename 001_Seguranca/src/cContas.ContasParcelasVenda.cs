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
      bool gerarContasPagoDinheiro = param.dsGerarContasPagoDinheiro == 1;
      decimal pagamentosCliente = this.getPagamentosCliente(venda.idVenda, 0, 1);
      // Cash and post-dated cheque entries are rebuilt only for emissivo sales with no recorded
      // client payments. The cash entry also needs dsGerarContasPagoDinheiro set to 1, while the
      // cheque entry does not.
      if (pagamentosCliente == Decimal.Zero && venda.nSistema == cVendasEmissivo.EMISSIVO)
      {
        this.removeContasParcelas(venda.idVenda);
        if (venda.nPagoDinheiro > 0M & gerarContasPagoDinheiro)
        {
          cContas cContas = new cContas(this.trasacao);
          cContas.addCampo("idtitulo", venda.idVenda, true);
          cContas.addCampo("idvenda", venda.idVenda, true);
          cContas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
          cContas.addCampo("dtemissao", venda.dDataEmissao, true);
          cContas.addCampo("dtvencimento", venda.dVencimentoUnico, true);
          cContas.addCampo("idmoeda", venda.idMoeda, true);
          cContas.addCampo("dsobservacao", venda.dsObsCredito, true);
          cContas.addCampo("idbanco", venda.idbanco, true);
          cContas.addCampo("idcreddev", venda.idCliente, true);
          cContas.addCampo("idservico", venda.IdPacote, true);
          cContas.addCampo("idunidade", venda.idEmpresa, true);
          cContas.addCampo("idempresa", venda.idEmpresa, true);
          cContas.addCampo("naberfech", 0, true);
          cContas.addCampo("tpconta", 1, true);
          cContas.addCampo("idtptitulo", 6, true);
          // A cash entry is fully invoiced at creation, so title and invoice amounts are equal in
          // both currencies.
          cContas.addCampo("vltitulo", venda.nPagoDinheiro, true);
          cContas.addCampo("vltitulomo", venda.nPagoDinheiro, true);
          cContas.addCampo("vlfatura", venda.nPagoDinheiro, true);
          cContas.addCampo("vlfaturamo", venda.nPagoDinheiro, true);
          cContas.addCampo("idcategoria", 1, true);
          Seguranca.cTipoCategoria cTipoCategoria = new Seguranca.cTipoCategoria(this.trasacao);
          cTipoCategoria.addWhere("idtpcategoria", 1);
          cTipoCategoria.Carregar();
          // Every entry needs the ledger account of category 1. If that category is missing, the
          // method throws instead of inserting an entry without idPartida.
          if (!cTipoCategoria.temregistro)
            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
          cContas.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"), true);
          cContas.addCampo("idcentrocusto", venda.idCentroCusto, true);
          cContas contaExistente = new cContas(this.trasacao);
          contaExistente.addWhere("idtitulo", venda.idVenda);
          contaExistente.addWhere("nrparcelas", nrParcela);
          contaExistente.Carregar();
          // Moves nrParcela forward to the first instalment number not yet used for this title.
          // Starting at 1 with instalments 1 and 2 already stored, the row is written as 3.
          while (contaExistente.temregistro)
          {
            contaExistente.WhereClean();
            contaExistente.addWhere("idtitulo", venda.idVenda);
            contaExistente.addWhere("nrparcelas", ++nrParcela);
            contaExistente.Carregar();
          }
          cContas.addCampo("idparcela", nrParcela, true);
          cContas.addCampo("nrparcelas", nrParcela, true);
          cContas.Insert(idUsuarioSession);
          ++nrParcela;
        }
        if (venda.nPagoChequesPre > 0M)
        {
          cContas cContas = new cContas(this.trasacao);
          cContas.addCampo("idtitulo", venda.idVenda, true);
          cContas.addCampo("idvenda", venda.idVenda, true);
          cContas.addCampo("idparcela", nrParcela, true);
          cContas.addCampo("nrparcelas", nrParcela, true);
          cContas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
          cContas.addCampo("dtemissao", venda.dDataEmissao, true);
          cContas.addCampo("dtvencimento", venda.dVencimentoUnico, true);
          cContas.addCampo("idmoeda", venda.idMoeda, true);
          cContas.addCampo("dsobservacao", venda.dsObsCredito, true);
          cContas.addCampo("idbanco", venda.idbanco, true);
          cContas.addCampo("idcreddev", venda.idCliente, true);
          cContas.addCampo("idservico", venda.IdPacote, true);
          cContas.addCampo("idunidade", venda.idEmpresa, true);
          cContas.addCampo("idempresa", venda.idEmpresa, true);
          cContas.addCampo("naberfech", 0, true);
          cContas.addCampo("tpconta", 1, true);
          cContas.addCampo("idtptitulo", 6, true);
          cContas.addCampo("vltitulo", venda.nPagoChequesPre, true);
          cContas.addCampo("vltitulomo", venda.nPagoChequesPre, true);
          cContas.addCampo("vlfatura", venda.nPagoChequesPre, true);
          cContas.addCampo("vlfaturamo", venda.nPagoChequesPre, true);
          cContas.addCampo("idcategoria", 1, true);
          Seguranca.cTipoCategoria cTipoCategoria = new Seguranca.cTipoCategoria(this.trasacao);
          cTipoCategoria.addWhere("idtpcategoria", 1);
          cTipoCategoria.Carregar();
          if (!cTipoCategoria.temregistro)
            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
          cContas.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"), true);
          cContas.addCampo("idcentrocusto", venda.idCentroCusto, true);
          cContas.Insert(idUsuarioSession);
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
      string alterarVendaRecebida = "0";
      cParametros parametroAlterarVendaRecebida = new cParametros();
      parametroAlterarVendaRecebida.addWhere("nmparametro", "alterarvendarecebida");
      parametroAlterarVendaRecebida.Carregar();
      if (parametroAlterarVendaRecebida.temregistro)
        alterarVendaRecebida = parametroAlterarVendaRecebida.getValorAsString("vlparametro");
      decimal valorPago;
      // Unless alterarvendarecebida is "0" (also the default when the parameter is absent), the
      // payment check is skipped and valorPago stays zero, so entries are rebuilt even for sales
      // already paid.
      if (alterarVendaRecebida == "0")
      {
        valorPago = this.getPagamentosCliente(venda.idVenda, 0, 1);
      }
      else
      {
        valorPago = 0M;
      }
      // Default used when the idrepasseretido parameter is absent. Its value becomes the title
      // type of withheld transfers.
      string idTipoTituloRepasseRetido = "1";
      cParametros parametroRepasseRetido = new cParametros();
      parametroRepasseRetido.addWhere("nmparametro", "idrepasseretido");
      parametroRepasseRetido.Carregar();
      if (parametroRepasseRetido.temregistro)
        idTipoTituloRepasseRetido = parametroRepasseRetido.getValorAsString("vlparametro");
      // Entries are rebuilt only when no client payment has been recorded. Existing instalment
      // entries are removed first, so calling this twice does not duplicate rows.
      if (valorPago == Decimal.Zero)
      {
        this.removeContasParcelas(venda.idVenda);
        cContas contaDaParcela = new cContas(this.trasacao);
        cContas novaConta = new cContas(this.trasacao);
        Seguranca.cTipoCategoria cTipoCategoria = new Seguranca.cTipoCategoria(this.trasacao);
        cParcelasDaVenda cParcelasDaVenda = new cParcelasDaVenda(this.trasacao);
        cParcelasDaVenda.addWhere("idVenda", venda.idVenda);
        foreach (DataRow row in cParcelasDaVenda.getTodosRegistros(false).Rows)
        {
          valorPago = Convert.ToDecimal(row["VlPago"]);
          Decimal valorParcela = Convert.ToDecimal(row["nValor"]);
          Decimal valorParcelaMoeda = Convert.ToDecimal(row["nValorMoeda"]);
          // Instalments whose value is zero, or that already show a paid amount, produce no entry.
          // valorPago is reused here as the paid amount of the current row.
          if (!(valorParcela == Decimal.Zero) && valorPago == Decimal.Zero)
          {
            novaConta.addCampo("idtitulo", venda.idVenda, true);
            novaConta.addCampo("idvenda", venda.idVenda, true);
            novaConta.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
            novaConta.addCampo("dtemissao", venda.dDataEmissao, true);
            novaConta.addCampo("dtvencimento", Convert.ToDateTime(row["dVencimento"]), true);
            novaConta.addCampo("idmoeda", venda.idMoeda, true);
            novaConta.addCampo("dsobservacao", venda.dsObsCredito, true);
            novaConta.addCampo("idbanco", venda.idbanco, true);
            novaConta.addCampo("idcreddev", venda.idCliente, true);
            novaConta.addCampo("idservico", venda.IdPacote, true);
            novaConta.addCampo("idunidade", venda.idEmpresa, true);
            novaConta.addCampo("idempresa", venda.idEmpresa, true);
            novaConta.addCampo("naberfech", 0, true);
            novaConta.addCampo("idVencimentoParcela", row["IdLancamento"], true);
            // A negative instalment value is an amount owed by the agency, so it becomes a payable
            // (tpconta 2) stored with a positive sign. For example, -150.00 is written as vltitulo
            // 150.00.
            if (Convert.ToDecimal(row["nValor"]) < Decimal.Zero)
            {
              novaConta.addCampo("tpconta", 2, true);
              if (venda.FLREPASSERETICO == 1)
                novaConta.addCampo("idtptitulo", idTipoTituloRepasseRetido, true);
              else
                novaConta.addCampo("idtptitulo", 2, true);
              valorParcela *= Decimal.MinusOne;
              valorParcelaMoeda *= Decimal.MinusOne;
              novaConta.addCampo("vltitulo", valorParcela, true);
              novaConta.addCampo("vltitulomo", valorParcelaMoeda, true);
              novaConta.addCampo("vlfatura", valorParcela, true);
              novaConta.addCampo("vlfaturamo", valorParcelaMoeda, true);
              // When provisioning is on, the payable is flagged as a provision dated on the sale's
              // accounting date, with nComRepasse as the counter-account.
              if (provisionarRepasseContas == "1")
              {
                novaConta.addCampo("dtcompetencia", venda.dDataContabil, true);
                novaConta.addCampo("flprovisao", 1, true);
                novaConta.addCampo("idcontrapartida", nComRepasse, true);
              }
            }
            else
            {
              novaConta.addCampo("tpconta", 1, true);
              novaConta.addCampo("idtptitulo", 1, true);
              novaConta.addCampo("vltitulo", valorParcela, true);
              novaConta.addCampo("vltitulomo", valorParcelaMoeda, true);
              novaConta.addCampo("vlfatura", venda.nPagoCreditoLoja, true);
              novaConta.addCampo("vlfaturamo", venda.nPagoCreditoLoja, true);
            }
            novaConta.addCampo("idcategoria", 1, true);
            cTipoCategoria.addWhere("idtpcategoria", 1);
            cTipoCategoria.Carregar();
            if (!cTipoCategoria.temregistro)
              throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
            novaConta.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"), true);
            novaConta.addCampo("idcentrocusto", venda.idCentroCusto, true);
            contaDaParcela.addWhere("idtitulo", venda.idVenda);
            contaDaParcela.addWhere("nrparcelas", nrParcela);
            contaDaParcela.Carregar();
            while (contaDaParcela.temregistro)
            {
              contaDaParcela.WhereClean();
              contaDaParcela.addWhere("idtitulo", venda.idVenda);
              contaDaParcela.addWhere("nrparcelas", ++nrParcela);
              contaDaParcela.Carregar();
            }
            novaConta.addCampo("idparcela", nrParcela, true);
            novaConta.addCampo("nrparcelas", nrParcela, true);
            // Payables are tagged RECEBERFATURADO as well, so gerarUpdateClienteContas will also
            // reassign their idcreddev.
            novaConta.addCampo("dsOperacao", "RECEBERFATURADO", true);
            novaConta.Insert(idUsuarioSession);
            ++nrParcela;
            // The same objects are reused for every instalment, so fields and filters are cleared
            // before the next row is built.
            novaConta.AllClean();
            cTipoCategoria.AllClean();
            contaDaParcela.AllClean();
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
      Decimal totalParcelas = 0M;
      cContas cContas = new cContas(this.trasacao);
      cParcelasDaVenda cParcelasDaVenda = new cParcelasDaVenda(this.trasacao);
      cParcelasDaVenda.addWhere("idVenda", venda.idVenda);
      foreach (DataRow row in cParcelasDaVenda.getTodosRegistros(false).Rows)
        totalParcelas += Convert.ToDecimal(row["nValor"]);
      return totalParcelas;
    }
  }
}
