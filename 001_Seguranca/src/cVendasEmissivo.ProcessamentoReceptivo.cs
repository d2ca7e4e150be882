using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Copies a sale's header, items, pax and cards under a new id taken from the control
        /// sequence, inside the caller's transaction, and returns that id. On any failure the
        /// transaction is cancelled and the exception is rethrown.
        /// </summary>
        public int copiarVendabkp(int idVenda, int idUsuarioLogado, SqlTransaction trasacao, int idForn, int idEmis, int idClie, int idPax,
            int idPagamento)
        {
            cUsuario obUsuario = new cUsuario(trasacao);
            // The sequence control uses obUsuario's transaction, so the new id and the copied rows
            // are committed or rolled back together.
            cSequenciaControle objSeqControle = new cSequenciaControle(obUsuario.trasacao);
            int copiaidvenda = 0;
            try
            {
                //Envia para o método de inclusão os parametros da inserção de contas do sequencial de controle
                objSeqControle.addCampo("dsprocedimento", "VENDA COPIADA DE ");
                objSeqControle.InsertObj(idUsuarioLogado, true);
                //Busca o último Id da tabela SEQUENCIACONTROLE
                copiaidvenda = Convert.ToInt32(objSeqControle.chave.ToString());

                String dateTime = Convert.ToString(DateTime.Now);
                obUsuario.AllClean();
                obUsuario.addWhere("idusuario", idUsuarioLogado);
                obUsuario.Carregar();

                // dsIncluiu gets the current date and time in the current culture's format,
                // followed by the user's name. Quotes are doubled below because this text goes
                // straight into the SQL.
                dateTime = dateTime + " " + obUsuario.getValor("nmusuario").ToString();

                // The copy's emission date for the header and the items is today, not the source
                // sale's date.
                string copiadata = DateTime.Now.ToString("yyyy-MM-dd");
                StringBuilder strSql = new StringBuilder();

                /* Query para copiar o cabeçalho da venda. */
                string cabecalhoVenda = String.Format(
                    
                    @" INSERT INTO VENDAMES 
                                                (IDVENDA, DDATAEMISSAO, dDataContabil,
                                                dsObservacoes1, dsObservacoes2, dsObservacoes3, nSituacao, nTotaldaVenda, 
                                                nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, 
                                                nparcelasCredLoja, nContaRecDinheiro, idEmissor, idCliente,  
                                                idPromotor, idEmpresa, idfinanceira, 
                                                nPerImposto, nValorImposto, nNotaFiscal, 
                                                nTotalTaxasCCEmpresa, dsCobrarTaxaCliente,  
                                                dsObsCredito, idCentroCusto, IdPacote, dsIncluiu,  
                                                dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, 
                                                idCartaoTerceiro, nParcelasCartaoTerceiro, 
                                                nValorRepasse,  nCambioDinheiro, nPagoDinheiroMoeda, 
                                                idComercial,   nTotalAntecCCEmpresa, nCambioCartao,  nPerAntecVenda, nPagoCartaoLojaMo, 
                                                nValorIRRF,   nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, 
                                                dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, 
                                                idLocalChegada, idLocalSaida, idTransporteSaida, nSistema,  dsTransporteChegada, dsTransporteSaida   ) 
                             SELECT        '{0}', '{1}',dDataContabil, 
                                                dsObservacoes1, dsObservacoes2, dsObservacoes3, 1, nTotaldaVenda, 
                                                nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, 
                                                nparcelasCredLoja, nContaRecDinheiro, IDEMISSOR,idCliente,  
                                                idPromotor, idEmpresa, idfinanceira, 
                                                nPerImposto, nValorImposto, nNotaFiscal, 
                                                nTotalTaxasCCEmpresa, dsCobrarTaxaCliente,  
                                                dsObsCredito, idCentroCusto, IdPacote, '{2}',  
                                                dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, 
                                                idCartaoTerceiro, nParcelasCartaoTerceiro, 
                                                nValorRepasse,  nCambioDinheiro, nPagoDinheiroMoeda, 
                                                idComercial,   nTotalAntecCCEmpresa, nCambioCartao,  nPerAntecVenda, nPagoCartaoLojaMo, 
                                                nValorIRRF,   nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, 
                                                dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, 
                                                idLocalChegada, idLocalSaida, idTransporteSaida, nSistema,  dsTransporteChegada, dsTransporteSaida   
                                        FROM VENDAMES WHERE IDVENDA = '{3}' ;", copiaidvenda, copiadata, dateTime.Replace("'", "''"), idVenda);
                // The header is copied with situation 1 and today's date. Every other header
                // column keeps the source sale's value.
                strSql.Append(cabecalhoVenda);

                /* Query para copiar os Itens da Venda.*/
                string itensVenda = String.Format(
                    @"insert into vendaitens
		                                            (idvenda, idseqitens, idfornecedor, idservico, idprestador, ncotizacao,
                                                    dsdescricao1,dsdescricao2,dsdescricao3,dsdescricao4, 
		                                            dsobsinterna,idmoeda,dstaxabrl,ncambiofornecedor,ncambiocliente,
		                                            npax,nnoites,nquantidade,ntarifamo,ntaxadumo,ntaxaembarquemo,nsegurosmo,
		                                            noutrastaxasmo,nperdesconto,nvalordescontomo,nadiclucromo,nadicdespesamo,
		                                            nadicbrindesmo,nadicbonusmo,npagodiretomo,npagooutrosmo,ntarifanetmo,
		                                            ntotalnetmo,ntarifa,ntaxadu,ntaxaembarque,nseguros,noutrastaxas,
		                                            nvalordesconto,nadiclucro,nadicdespesa,nadicbrindes,nadicbonus,
		                                            npagodireto,npagooutros,ntarifanet,ntotalnet,ndeflator,nbasecomissaomo,
		                                            nbasecomissao,nperover,nperover2,ncomissaoovermo,ncomissaoover,npercomissao,
		                                            ncomissaonormalmo,ncomissaonormal,ncomissaoempresamo,ncomissaoempresa,ndeflatorrepasse,
		                                            nbaserepassemo,nbaserepasse,nperoverrepasse,ncomissaooverrepassemo,ncomissaooverrepasse,
		                                            npercomissaorepasse,ncomissaorepassemo,ncomissaorepasse,nperpromotor,nformacalculopromotor,ncomissaopromotormo,
		                                            ncomissaopromotor,ntaxaccempresamo,ntaxaccempresa,npertaxacccf,ntaxacccf,
		                                            dsorigem,dsdestinos,nadt,nchd,ncolo,nnrquartos,ddatain,ddataout,dsdescricaoapartamento,
		                                            dshorain,dsvooin,dsciain,dshoraout,dsvooout,dsciaout,dvencimentofornecedor,dstipoapartamento,
		                                            idbasetarifaria,dsregime,dsnomeprestador,dsdestino1,dsdestino2,dsdestino3,dsdestino4,
		                                            nstatusfornecedor,nformapagamento,nformalancamento,	ncomissaoremarcrepasse,ncomissaoremarcrepassemo,
		                                            ncomissaobonusrepasse,ncomissaobonusrepassemo,ndiferencacambio,ndiferencacambiomo,ncomissaonormalrepasse,
		                                            ncomissaonormalrepassemo,nperoverrepasse2,ntaxacccfmo,dslocalizadorhotel,idformapagamento,
		                                            tpcontareembolso,ntotalitem,ntotalitemmo,nlucrovenda,netcliente,netclientemo,dsreserva,
		                                            nrav,nravmo,npercomercial,nformacalculocomercial,ncomissaocomercialmo,ncomissaocomercial,
		                                            nmarkup,dsdestinohotel,idcidade,npercomissaoemissor,reserva         ,ddataemissaoitem,
		                                            nflagcomissaoemissorcomercial,nvalordescontoautorizado,dsusuautorizoudesconto,ntaxaantecccempresamo,
		                                            ntaxaantecccempresa,nlucrovendamo,dscidadeprestador,dsservico,nstatusfornecedorcomissao,nperirrf,
		                                            nvalorirrf,nvalorirrfmo,nnumeroapartamento,dstipopax,nprepagamento,nvalorprepagto,
		                                            idmoedaprepagto,ddataprepagto,npagodiretocob,ntarifacob,ntarifanetcob,ntaxaducob,
		                                            ntaxaembarquecob,nseguroscob,noutrastaxascob,ncomissaoovercob,ncomissaonormalcob,ntaxacccfcob,
		                                            ncomissaoempresacob,ntotalnetcob,dspessoaconfirmou,ddatareserva,idveiculo,idguia,
		                                            idmoedacob,nvalorprepagtocob,dsordemcompra,DPRAZOCANCELAMENTO,DSPOLICITACANCELAMENTO)
                                            select 
		                                            '{0}',idseqitens, idfornecedor,idservico,idprestador,
		                                            ncotizacao,dsdescricao1,dsdescricao2,dsdescricao3,dsdescricao4,
		                                            dsobsinterna,idmoeda,dstaxabrl,ncambiofornecedor,ncambiocliente,
		                                            npax,nnoites,nquantidade,ntarifamo,ntaxadumo,ntaxaembarquemo,nsegurosmo,
		                                            noutrastaxasmo,nperdesconto,nvalordescontomo,nadiclucromo,nadicdespesamo,
		                                            nadicbrindesmo,nadicbonusmo,npagodiretomo,npagooutrosmo,ntarifanetmo,
		                                            ntotalnetmo,ntarifa,ntaxadu,ntaxaembarque,nseguros,noutrastaxas,
		                                            nvalordesconto,nadiclucro,nadicdespesa,nadicbrindes,nadicbonus,
		                                            npagodireto,npagooutros,ntarifanet,ntotalnet,ndeflator,nbasecomissaomo,
		                                            nbasecomissao,nperover,nperover2,ncomissaoovermo,ncomissaoover,npercomissao,
		                                            ncomissaonormalmo,ncomissaonormal,ncomissaoempresamo,ncomissaoempresa,ndeflatorrepasse,
		                                            nbaserepassemo,nbaserepasse,nperoverrepasse,ncomissaooverrepassemo,	ncomissaooverrepasse,
		                                            npercomissaorepasse,ncomissaorepassemo,ncomissaorepasse,nperpromotor,nformacalculopromotor,	ncomissaopromotormo,
		                                            ncomissaopromotor,ntaxaccempresamo,ntaxaccempresa,npertaxacccf,ntaxacccf,
		                                            dsorigem,dsdestinos,nadt,nchd,ncolo,nnrquartos,ddatain,ddataout,dsdescricaoapartamento,
		                                            dshorain,dsvooin,dsciain,dshoraout,dsvooout,dsciaout,dvencimentofornecedor,dstipoapartamento,
		                                            idbasetarifaria,dsregime,dsnomeprestador,dsdestino1,dsdestino2,dsdestino3,dsdestino4,
		                                            0,nformapagamento,nformalancamento,ncomissaoremarcrepasse,ncomissaoremarcrepassemo,
		                                            ncomissaobonusrepasse,ncomissaobonusrepassemo,ndiferencacambio,ndiferencacambiomo,ncomissaonormalrepasse
		                                            ,ncomissaonormalrepassemo,nperoverrepasse2,ntaxacccfmo,dslocalizadorhotel,idformapagamento,
		                                            tpcontareembolso,ntotalitem,ntotalitemmo,nlucrovenda,netcliente,netclientemo,dsreserva,
		                                            nrav,nravmo,npercomercial,nformacalculocomercial,ncomissaocomercialmo,ncomissaocomercial,
		                                            nmarkup,dsdestinohotel,idcidade,npercomissaoemissor,reserva         ,'{1}'
		                                            ,nflagcomissaoemissorcomercial,nvalordescontoautorizado,dsusuautorizoudesconto,ntaxaantecccempresamo,
		                                            ntaxaantecccempresa,nlucrovendamo,dscidadeprestador,dsservico,0,nperirrf,
		                                            nvalorirrf,nvalorirrfmo	,nnumeroapartamento,dstipopax,nprepagamento,nvalorprepagto,
		                                            idmoedaprepagto,ddataprepagto,npagodiretocob,	ntarifacob,ntarifanetcob,ntaxaducob,
		                                            ntaxaembarquecob,nseguroscob,noutrastaxascob,ncomissaoovercob,ncomissaonormalcob,ntaxacccfcob,
		                                            ncomissaoempresacob,ntotalnetcob,dspessoaconfirmou,	ddatareserva,idveiculo,idguia,
		                                            idmoedacob,nvalorprepagtocob,dsordemcompra,DPRAZOCANCELAMENTO,DSPOLICITACANCELAMENTO
                                            from vendaitens where idvenda = '{2}' ;"
                    , copiaidvenda, copiadata, idVenda);
                // Item supplier status and commission status restart at 0 in the copy, and the
                // item emission date is today.
                strSql.Append(itensVenda);

                /* Query para copiar os Pax da venda. */
                string paxVenda = String.Format(@"INSERT INTO VendaPax
                                                   (idVenda,idSeqItens,idSeqPax,dsNome,
		                                           dsTipoPassagem,dDatain,ddataout,dsBilheteLocInicial,dsBilheteLocFinal,
		                                           dsDocumento,dNascimento,nControleQuarto,dsTelefone,dsEmail,dsLocalizador,
		                                           dsSobrenome,nStatusFornecedor,idFatAgrupada,IDITEM,IdFatAgrupadaComissao,
		                                           nStatusFornecedorComissao,dsAcompanhante,dsTipoPax,dDataVencimento,nimportadorvenda,idPaxReceptivo)
                                        SELECT 
                                                   '{0}',idSeqItens,idSeqPax,dsNome,
		                                           dsTipoPassagem,dDatain,ddataout,dsBilheteLocInicial,dsBilheteLocFinal,
		                                           dsDocumento,dNascimento,nControleQuarto,dsTelefone,dsEmail,dsLocalizador,
		                                           dsSobrenome,0,0,IDITEM,0,
		                                           0,dsAcompanhante,dsTipoPax,dDataVencimento,nimportadorvenda,idPaxReceptivo 
                                        FROM vendapax WHERE idvenda = '{1}';",
                            copiaidvenda, idVenda);
                // Pax copies restart with supplier status, grouped invoice ids and commission
                // status at 0.
                strSql.Append(paxVenda);

                /* Query para copiar os cartões da venda. */
                string cartaoVenda = String.Format(@"INSERT INTO CartoesDaVenda
		                                                (IdVenda, IdOperadora,  nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido, 
		                                                dsTipo, dPrimeiroVcto,  nValorCartaoMO, nValorLiquidoMO, 
		                                                idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia, 
		                                                Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada)
                                                SELECT 
		                                                {0}, IdOperadora, nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido, 
		                                                dsTipo, dPrimeiroVcto,   nValorCartaoMO, nValorLiquidoMO, 
		                                                idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia, 
		                                                Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada  
                                                        FROM CartoesDaVenda where IdVenda = {1};",
                                                    copiaidvenda, idVenda);
                strSql.Append(cartaoVenda);
                if(strSql.Length > 0)
                {
                    // The header, items, pax and cards are sent together as one batch in that
                    // order.
                    obUsuario.executaNaoQuery(strSql.ToString(), false);
                }
            }
            catch(Exception ex)
            {
                obUsuario.cancelaTransacao();
                throw ex;
            }
            return copiaidvenda;
        }

        /// <summary>
        /// Cancels a sale. All checks run before anything is deleted, so a refused cancellation
        /// leaves accounts and entries untouched.
        /// </summary>
        public void cancelarVenda(int idVenda, int idUsuarioLogado, string origem, int idSeqItens, int idPromotor)
        {
            cVendasEmissivo obVendas = new cVendasEmissivo(trasacao);
            cContas obContas = new cContas(trasacao);
            cLancamentos obLancamentos = new cLancamentos(trasacao);
            cVendaItensReceptivo obVendasItensReceptivo = new cVendaItensReceptivo();
            cUsuario obUsuario = new cUsuario(trasacao);
            obUsuario.addWhere("idusuario", idUsuarioLogado);
            obUsuario.Carregar();
            string msgretorno = verificaPagamentosVenda(idVenda, idSeqItens, idPromotor, trasacao);
            // A scheduled item blocks cancellation, and this error is raised before any payment
            // message.
            if(obVendasItensReceptivo.VerificarEscalaNaVenda(idVenda, false) > 0)
            {
                throw new Exception("<b>PROIBIDO CANCELAMENTO! ITEM ESCALADO NA VENDA!</b>");
            }
            if(!String.IsNullOrEmpty(msgretorno))
            {
                throw new Exception(msgretorno);
            }
            // Accounts and accounting entries for the sale are removed before the sale is marked
            // as cancelled.
            obContas.deletacontas(idVenda, 1);
            obLancamentos.deletaLancamento(idVenda, false, 0);
            obVendas.addWhere("idVenda", idVenda);
            obVendas.CarregarObj();
            obVendas.nSituacao = CANCELADA;
            // The change stamp is "dd/MM/yy HH:mm:ss" followed by the user's name in upper case.
            obVendas.dsAlterou = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + obUsuario.getValorAsString("nmusuario").ToUpper();
            obVendas.UpdateObj(idUsuarioLogado, true);
            if(origem == "INTEGRACAO")
            {
                cIntegracao obIntegracao = new cIntegracao(obVendas.trasacao);
                obIntegracao.addWhere("idVenda", idVenda);
                // Writes null into idVenda, so the integration record no longer points at the
                // cancelled sale.
                obIntegracao.addCampo("idVenda", null, true);
                obIntegracao.Update(idUsuarioLogado);
            }
        }

        /// <summary>
        /// Checks the sale data before saving. It throws on the first rule broken.
        /// </summary>
        public void validarDadosVenda(CTX ctx, string sistema = "receptivo")
        {
            if(idCliente == 0) { throw new Exception("#É necessário informar o cliente para a venda."); }
            if(idEmpresa == 0) { throw new Exception("#Selecione uma filial."); }
            
            if (sistema == "receptivo")
            {
                // Empty times are allowed. Non-empty times must parse with the current culture.
                if (dsHoraChegada != "" && !DateTime.TryParse(dsHoraChegada, out _))
                {
                    throw new Exception("#A Hora de Chegada inválida.");
                }

                if (dsHoraSaida != "" && !DateTime.TryParse(dsHoraSaida, out _))
                {
                    throw new Exception("#A Hora de Saida é inválida.");
                }
            }
            else
            {
                // Only non-receptive sales require an emitter.
                if(idEmissor == 0) { throw new Exception("#É necessário informar o emissor para a venda."); }
            }

            // At least one of the five pax counts on the form must be non-zero.
            if((ctx.Form.getInt32("nAdt") == 0) && (ctx.Form.getInt32("nChd") == 0) && (ctx.Form.getInt32("nColo") == 0) &&
                (ctx.Form.getInt32("nMidade") == 0 && (ctx.Form.getInt32("RED")) == 0))
            {
                throw new Exception("#Não foi informado nenhuma quantidade de pax nos dados da Venda.");
            }

            // A sale that has not been saved yet has no items to compare with the package.
            if(idVenda == 0) { return; }
            
            // For a saved sale linked to a package, each item is looked up among the package items
            // by supplier and service.
            if(IdPacote != 0)
            {
                cPacotes obPacotes = new cPacotes(trasacao);
                obPacotes.addWhere("IdPacote", IdPacote);
                obPacotes.Carregar();
                
                cVendaItensEmissivo obVendaItemEmissivo = new cVendaItensEmissivo(trasacao);
                obVendaItemEmissivo.addWhere("idVenda", idVenda);
                foreach (DataRow dr in obVendaItemEmissivo.getTodosRegistros(false).Rows)
                {
                    cPacotesItens obPacoteItens = new cPacotesItens(trasacao);
                    obPacoteItens.addWhere("idPacote", IdPacote);
                    obPacoteItens.addWhere("idFornecedor", dr["IDFORNECEDOR"]);
                    obPacoteItens.addWhere("idServico", dr["IDSERVICO"]);
                    obPacoteItens.Carregar();
                }
            }
        }

        public cPessoas getEmissorVenda()
        {
            cPessoas obEmissor = new cPessoas(trasacao);
            obEmissor.addWhere("idPessoa", idEmissor);
            obEmissor.Carregar();
            return obEmissor;
        }

        /// <summary>
        /// Emissive sales take their own path. Every other system value goes to the receptive
        /// processing.
        /// </summary>
        public void processarPagamentosVenda(int idUsuarioSession, string diretorio)
        {
            if(nSistema == EMISSIVO)
            {
                processarPagamentosVendaEmissivo(idUsuarioSession, diretorio);
            }
            else
            {
                ProcessarPagamentosVendaReceptivo(idUsuarioSession, diretorio);
            }
        }

        /// <summary>
        /// Recomputes the totals, validates that the payments match them, works out the card fees,
        /// sets the situation and saves the sale. Accounts and entries are generated only when the
        /// sale is processed.
        /// </summary>
        public void ProcessarPagamentosVendaReceptivo(int idUsuarioSession, string diretorio)
        {
            bool inserircontas = true;
            decimal vlrpagtocartaoitem = 0;
            cUsuarioPermissoes obPermissao = new cUsuarioPermissoes(trasacao);
            cVendaPax obVendaPax = new cVendaPax(trasacao);
            cCartoesDaVenda objCartoesDaVenda = new cCartoesDaVenda(trasacao);
            obPermissao.carregarPermissoes(idUsuarioSession);
            cParametrosContabeis obParamcont = new cParametrosContabeis(trasacao);
            obParamcont.carregarParametros(idEmpresa);
            nPerAntecVenda = 0;
            // Reports already produced for this sale are removed before the values change.
            removerRelatoriosDaVenda(diretorio);

            //Verificações antes de processar a venda com os dados de pagamentos
            DataTable dtTotalVenda = calcularRentabilidadeVenda(idVenda, false);
            // The totals are read from the first row, so calcularRentabilidadeVenda must return at
            // least one row. These fields are assigned before the item-count check.
            nTotaldaVenda = Convert.ToDecimal(dtTotalVenda.Rows[ 0 ][ "totalvenda" ]);
            nValorRepasse = Convert.ToDecimal(dtTotalVenda.Rows[ 0 ][ "totalrepasse" ]);
            nPagoCartaoCccf = Convert.ToDecimal(dtTotalVenda.Rows[0]["totalpagodireto"]);
            vlrpagtocartaoitem = new cVendaItensReceptivo(trasacao).TotalPagamentoCCCCredito(idVenda);
            // A sale with no items cannot be processed.
            if(Convert.ToInt32(dtTotalVenda.Rows[ 0 ][ "itens" ]) == 0)
            {
                throw new Exception("#Não foi informado item para a venda.");
            }

            DataTable cartaocli = objCartoesDaVenda.ValorTotalPgto(idVenda);
            decimal vlrpagtocartao = Convert.ToDecimal(cartaocli.Rows[ 0 ][ "totalPgtos" ]);
            decimal vlrpagtofornecedor = Convert.ToDecimal(cartaocli.Rows[ 0 ][ "diretoFornecedor" ]);
            // The check against the per-item card distribution applies only when items carry one,
            // and it uses exact decimal equality.
            if(vlrpagtocartaoitem > 0)
            {
                if(vlrpagtocartaoitem != vlrpagtocartao)
                {
                    throw new Exception(
                        string.Format("#A soma dos valores distribuidos de pagamento: {0}  não condizem com o valor total Cartão/deposito:{1}",
                        vlrpagtocartaoitem, vlrpagtocartao));
                }
            }
            // The sale total must equal store credit plus TOTALEXTRA plus the direct-to-supplier
            // amount plus the card/deposit total, compared exactly. For example, 1000 = 200 + 0 +
            // 300 + 500 passes, and a one-cent gap throws. Prefixing "0" turns a DBNull total into
            // 0 and leaves "500.00" worth 500.
            if(nTotaldaVenda != (nPagoCreditoLoja + TOTALEXTRA + vlrpagtofornecedor + Convert.ToDecimal("0" + cartaocli.Rows[ 0 ][ "totalPgtos" ])))
            {
                throw new Exception(string.Format("#A soma dos valores de pagamento não condizem com o valor total da venda: {0}.  Total pago: {1}",
                    nTotaldaVenda, (nPagoCreditoLoja + TOTALEXTRA + Convert.ToDecimal(cartaocli.Rows[ 0 ][ "totalPgtos" ]))));
            }
            // The card-paid field is set only after both payment checks have passed.
            nPagoCartaoLoja = Convert.ToDecimal("0" + cartaocli.Rows[0]["totalPgtos"]);
            // The card direct-to-supplier total must equal the items' total paid direct. A DBNull
            // here never equals the decimal, so it throws.
            if(!cartaocli.Rows[ 0 ][ "diretoFornecedor" ].Equals(nPagoCartaoCccf))
            {
                throw new Exception(
                    string.Format("A soma dos valores do pagamento Direto não condizem com a soma dos pagaemntos ao fornecedor. Pgto Direto: {0}. - Pgto Fornecedor: {1}",
                    nPagoCartaoCccf, cartaocli.Rows[ 0 ][ "totalFornecedor" ]));
            }

            obVendaPax.addWhere("idVenda", idVenda);
            DataTable dtPax = obVendaPax.getTodosRegistros(false);
            cVendaItensEmissivo obVendaItens = new cVendaItensEmissivo(trasacao);
            obVendaItens.addWhere("idVenda", idVenda);
            DataTable dtItens = obVendaItens.getTodosRegistros(false);

            int npax = 0;
            foreach(DataRow dritem in dtItens.Rows)
            {
                npax = 0;
                int npaxitens = Convert.ToInt32("0" + dritem[ "NPAX" ]);
                foreach(DataRow drpax in dtPax.Rows)
                {
                    if(Convert.ToInt32("0" + drpax[ "idSeqItens" ]) == Convert.ToInt32("0" + dritem[ "IDSEQITENS" ]))
                    {
                        npax++;
                    }
                }
                decimal vlrdesconto = Convert.ToDecimal(dritem[ "NVALORDESCONTO" ]);
                decimal vlrdescontoautorizado = Convert.ToDecimal(dritem[ "NVALORDESCONTOAUTORIZADO" ]);
            }
            // The card currency comes from the accounting parameters of the sale's company.
            int codigomoeda = obParamcont.nMoedaCartaoCredito;
            cCartoesDaVenda objCartao = new cCartoesDaVenda(trasacao);
            if(nSistema == EMISSIVO)
            {
                objCartao.recalcularValores(idVenda, codigomoeda, nCambioCartao, idUsuarioSession);
            }
            DataTable dtCartao = objCartao.getDadosCartoesVenda(idVenda, false);
            // The fee totals are rebuilt from scratch on every run, so running again does not add
            // to earlier values.
            nTotalTaxasCCEmpresa = 0;
            nTotalAntecCCEmpresa = 0;
            decimal nVlrcartao = 0;
            decimal nPercTaxaCC = 0;
            decimal nPercTaxaAntecip = 0;
            decimal nTaxaCC = 0;
            foreach(DataRow drCartao in dtCartao.Rows)
            {
                nVlrcartao = Convert.ToDecimal(drCartao[ "nValorCartao" ]);
                nPercTaxaCC = Convert.ToDecimal(drCartao[ "nTaxaCC" ]);
                nPercTaxaAntecip = Convert.ToDecimal(drCartao[ "nTaxaAntecip" ]);
                nTaxaCC = nVlrcartao * nPercTaxaCC / 100;
                // Fees count toward the company totals only when juros is filled in and at most 1.
                // Anticipation is charged on the card value after the card fee. For example, 1000
                // at 3% gives a fee of 30, and 2% anticipation on 970 gives 19.40.
                if(!string.IsNullOrEmpty(drCartao[ "juros" ].ToString()) && (Convert.ToDecimal(drCartao[ "juros" ])) <= 1)
                {
                    nTotalTaxasCCEmpresa = nTotalTaxasCCEmpresa + nTaxaCC;
                    nTotalAntecCCEmpresa = nTotalAntecCCEmpresa + (((nVlrcartao - nTaxaCC) * nPercTaxaAntecip) / 100);
                }
            }

            // Verifica se tem crédito disponivel
            inserircontas = true;
            nSituacao = PROCESSADA;
            // The sale is held for approval only when both authorized credit plus one and the
            // client's balance fall short of store credit minus repasse. For example, credit paid
            // 1500 and repasse 200 need 1300; authorized 1250 (1251 < 1300) and balance 1000 both
            // fall short, so the sale waits. If either one covers 1300, it is processed.
            if((nCreditoAutorizado + 1) < (nPagoCreditoLoja - nValorRepasse) &&
                new cPessoas(trasacao).getValorSaldo(idCliente, idEmpresa) < (nPagoCreditoLoja - nValorRepasse))
            {
                inserircontas = false;
                nSituacao = AGUARDANDO_APROVACAO;
            }
            // Cash and instalment payment handling runs even when the sale is waiting for
            // approval.
            objCartao.PagamentoAvista(idVenda);
            objCartao.PagamentoParcelado(idVenda);

            // With no accounting date, the emission date is used.
            if(string.IsNullOrEmpty(dDataContabil.ToString()))
            {
                dDataContabil = dDataEmissao;
            }
            AllClean();
            UpdateObj(idUsuarioSession, true);
            // Tax, account and entry generation is skipped for sales waiting for approval.
            if(inserircontas)
            {
                cContas objContas = new cContas(trasacao);
                atualizarTaxaCartaoeEmissor(idUsuarioSession, 1, 0, IdPacote, dsOpcaoPacote, dDataEmissao);
                objContas.gerarContasVenda(this, idUsuarioSession, true, 0, "0");
                gerarLancamentos(idUsuarioSession);
                objContas.gerarUpdateUnidadesItens(idVenda);
            }
        }

        public CamposNetFornecedor CalculaCampoNetFornecedor(DataRow drItem)
        {
            CamposNetFornecedor retorno = new CamposNetFornecedor();


            // The company commission is over plus normal commission, minus the CCCF card fee, all
            // in the item currency. For example, 10 + 5 − 2 = 13.
            retorno.NCOMISSAOEMPRESAMO = Convert.ToDecimal(drItem[ "NCOMISSAOOVERMO" ]) + Convert.ToDecimal(drItem[ "NCOMISSAONORMALMO" ]) - Convert.ToDecimal(drItem[ "NTAXACCCFMO" ]);
            // The net total is the fare plus taxes and insurance, minus the company commission,
            // times the quantity, minus the direct payment once. For example, (100 + 10 + 5 − 13)
            // × 2 − 50 = 154. Convert.ToInt32 rounds a fractional quantity to an integer.
            retorno.NTOTALNETMO = (
                Convert.ToDecimal(drItem[ "NTARIFAMO" ]) +
                Convert.ToDecimal(drItem[ "NTAXADUMO" ]) +
                Convert.ToDecimal(drItem[ "NTAXAEMBARQUEMO" ]) +
                Convert.ToDecimal(drItem[ "NSEGUROSMO" ]) +
                Convert.ToDecimal(drItem[ "NOUTRASTAXASMO" ]) -
                retorno.NCOMISSAOEMPRESAMO
                )
                *
                Convert.ToInt32(drItem[ "NQUANTIDADE" ]);
            retorno.NTOTALNETMO = retorno.NTOTALNETMO - Convert.ToDecimal(drItem[ "NPAGODIRETOMO" ]);
            // The net fare is per unit: it is not multiplied by the quantity and has no direct
            // payment taken off. With the numbers above it is 100 − 13 = 87.
            retorno.NTARIFANETMO = Convert.ToDecimal(drItem[ "NTARIFAMO" ]) - retorno.NCOMISSAOEMPRESAMO;
            // When the lancamento form is "0", amounts are converted with the supplier exchange
            // rate and the row's conversion factor. Otherwise the item-currency value is used
            // unchanged.
            if(drItem[ "NFORMALANCAMENTO" ].ToString() == "0")
            {
                retorno.NCOMISSAOEMPRESA = funcoes.calculacambio(drItem[ "DSFATORCONVERSAO" ].ToString(), retorno.NCOMISSAOEMPRESAMO, Convert.ToDecimal(drItem[ "NCAMBIOFORNECEDOR" ]), 3);
                retorno.NTOTALNET = funcoes.calculacambio(drItem[ "DSFATORCONVERSAO" ].ToString(), retorno.NTOTALNETMO, Convert.ToDecimal(drItem[ "NCAMBIOFORNECEDOR" ]), 3);
                retorno.NTARIFANET = funcoes.calculacambio(drItem[ "DSFATORCONVERSAO" ].ToString(), retorno.NTARIFANETMO, Convert.ToDecimal(drItem[ "NCAMBIOFORNECEDOR" ]), 3);
            }
            else
            {
                retorno.NCOMISSAOEMPRESA = retorno.NCOMISSAOEMPRESAMO;
                retorno.NTOTALNET = retorno.NTOTALNETMO;
                retorno.NTARIFANET = retorno.NTARIFANETMO;
            }

            return retorno;
        }


        public CamposNetCliente CalculaCampoNetCliente(DataRow drItem, decimal perextralucro)
        {
            CamposNetCliente retorno = new CamposNetCliente();
            retorno.NRAVMO = Convert.ToDecimal(drItem[ "NRAVMO" ]);
            retorno.NRAV = Convert.ToDecimal(drItem[ "NRAV" ]);

            if(Convert.ToDecimal(drItem[ "NADICEXTRASMO" ]) != 0)
            {
                // perextralucro is used directly as a multiplier, with no division by 100, so 0.2
                // means 20%.
                retorno.NADICEXTRASLUCROMO = Convert.ToDecimal(drItem[ "NADICEXTRASMO" ]) * perextralucro;
                retorno.NRAVMO = 0;
                // With zero quantity, NRAVMO stays 0 instead of dividing by zero. Otherwise it is
                // the extras minus the row's extras profit, per unit, rounded to 2 places. For
                // example, (300 − 60) / 3 = 80.00.
                if(Convert.ToDecimal(drItem[ "NQUANTIDADE" ]) > 0)
                {
                    retorno.NRAVMO = Math.Round((Convert.ToDecimal(drItem[ "NADICEXTRASMO" ]) - Convert.ToDecimal(drItem[ "NADICEXTRASLUCROMO" ])) / 
                        Convert.ToInt32(drItem[ "NQUANTIDADE" ]), 2);
                    if(drItem[ "NFORMALANCAMENTO" ].ToString() == "0")
                    {
                        retorno.NRAV = funcoes.calculacambio(drItem[ "DSFATORCONVERSAO" ].ToString(), retorno.NRAVMO, Convert.ToDecimal(drItem[ "NCAMBIOFORNECEDOR" ]), 3);
                    }
                    else
                    {
                        retorno.NRAV = retorno.NRAVMO;
                    }
                }
            }


            // Repasse commission is normal plus over plus RAV. The card fee is taken off only when
            // that sum is not zero, so an item with no commission stays at 0 instead of going
            // negative. For example, 20 + 10 + 5 − 2 = 33.
            retorno.NCOMISSAOREPASSEMO = Convert.ToDecimal(drItem[ "NCOMISSAONORMALREPASSEMO" ]) + Convert.ToDecimal(drItem[ "NCOMISSAOOVERREPASSEMO" ]) + retorno.NRAVMO;
            if(retorno.NCOMISSAOREPASSEMO != 0)
            {
                retorno.NCOMISSAOREPASSEMO -= Convert.ToDecimal(drItem[ "NTAXACCCFMO" ]);
            }
            if(drItem[ "NFORMALANCAMENTO" ].ToString() == "0")
            {
                retorno.NCOMISSAOREPASSE = funcoes.calculacambio(drItem[ "DSFATORCONVERSAO" ].ToString(), retorno.NCOMISSAOREPASSEMO, Convert.ToDecimal(drItem[ "NCAMBIOFORNECEDOR" ]), 3);
            }
            else
            {
                retorno.NCOMISSAOREPASSE = retorno.NCOMISSAOREPASSEMO;
            }

            return retorno;
        }
    }
}
