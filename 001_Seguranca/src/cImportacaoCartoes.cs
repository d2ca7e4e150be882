using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Reads imported card, invoice and supplier files for matching against the sales accounts.
    /// </summary>
    public class cImportacaoCartoes : cGeradorSql
    {
        public cImportacaoCartoes() : base("importacaoCartoes", null, "" )
        {

        }

        public cImportacaoCartoes(SqlTransaction ttransacao)
            : base("importacaoCartoes")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable carregarImportacao(int idusuarioSession)
        {
            // idusuarioSession is an int, so only digits reach the query.
            var query = "SELECT * FROM importacaoCartoes WHERE idUsuario = " + idusuarioSession;

            return this.executaQuerySql(query);
        }

        public List<Dictionary<string, string>> carregaImportacaoCartao(string nmarquivo, string idOperadora, string leyoutEmpresa, string formaconferircc)
        {

            var query = "";

            // leyoutEmpresa must not be null. Upper-casing makes the layout comparisons below
            // case-insensitive.
            leyoutEmpresa = leyoutEmpresa.ToUpper();

            nmarquivo = valorTextoSql(nmarquivo);
            idOperadora = valorNumeroSql(idOperadora);

            query += @" select * from ( ";

            if (leyoutEmpresa == "FUNPAY")
            {
                // FUNPAY never uses the join branch, so it only returns the plain file rows.
                formaconferircc = "semjoin";

            }

            if (leyoutEmpresa == "SICOOB")
            {


                query += @" select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , 
				ISNULL(cast(replace(substring(descricao, CHARINDEX('-', descricao) + 1, (CHARINDEX('/', descricao) - CHARINDEX('-', descricao))), '/', '') as int), 0) as nrparcelaarquivo,
				ISNULL(idImportacao, 0) idImportacao,
				ISNULL(imp.dssacado, '') nrAutorizacao,
				ISNULL(descricao, '') descricao,
				ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento,
				ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento, 
				ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
				ISNULL(imp.nImportadorVenda, '') nrCartao,
				ISNULL(valor, 0) vlBruto,
				0 vltitulo,
				0 nValorParcela,
				0 diferença,
				ISNULL(NumParcela, 0) NumParcela,
				0 idsequenciaparcela,
				0 nrpacela,
				0 nrparcelas,
				ISNULL(Bandeira, '') Bandeira,
				0 idConta,
				nrDocumento documento,
				0 vlDiferenca,
				0 idParcelaConta,				
imp.SeuNumero, imp.NossoNumero,
imp.dssacado, dsSacado dsnome,  cv.dscpfcnpj,
cv.idvenda, cv.idlancamento as idCartoesdaVenda, vlMora , ISNULL(imp.nomepax, '') dsnomepax, imp.loc
from importacaoCartoes imp
--left outer join CartoesDaVenda cv on 
--cv.localizador=substring(imp.seunumero,1,6)
join CartoesDaVenda cv on substring(cv.dsnome,1,40) = imp.dssacado and cv.localizador = imp.nimportadorvenda
join vendames m on m.idvenda = cv.idvenda and m.nsituacao <> 3
where nmarquivo = '" + nmarquivo + @"' and imp.nrFatura is null
union all ";

                // UNION ALL then lists every unbilled row of the file again with zero ids, so a
                // matched row appears twice: once with sale data and once without.
                query += @" select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , 
				ISNULL(cast(replace(substring(descricao, CHARINDEX('-', descricao) + 1, (CHARINDEX('/', descricao) - CHARINDEX('-', descricao))), '/', '') as int), 0) as nrparcelaarquivo,
				ISNULL(idImportacao, 0) idImportacao,
				ISNULL(imp.dssacado, '') nrAutorizacao,
				ISNULL(descricao, '') descricao,
				ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento,
				ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento,
				ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
				ISNULL(imp.nImportadorVenda, '') nrCartao,
				ISNULL(valor, 0) vlBruto,
				0 vltitulo,
				0 nValorParcela,
				0 diferença,
				ISNULL(NumParcela, 0) NumParcela,
				0 idsequenciaparcela,
				0 nrpacela,
				0 nrparcelas,
				ISNULL(Bandeira, '') Bandeira,
				0 idConta,
				nrDocumento documento,
				0 vlDiferenca,
				0 idParcelaConta,				
imp.SeuNumero, imp.NossoNumero, imp.dssacado, dsSacado dsnome, imp.nrdocumento dscpfcnpj, 0 idvenda, 0 idCartoesdaVenda, isnull(vlMora,0) vlMora,  ISNULL(imp.nomepax, '') dsnomepax, imp.loc 
from importacaoCartoes imp
where nmarquivo = '" + nmarquivo + "' and imp.nrFatura is null ";

                // The SICOOB text is closed here, while the other layouts close the derived table
                // together with their last filter.
                query += ") cart ";

            }
            else
            {
                // With "join", rows matched to open accounts come first and every file row follows
                // through UNION ALL. Any other value returns only the plain rows.
                if (formaconferircc == "join")
                {
                    // Net value is gross minus fees, with missing fees counted as 0. For example,
                    // 150.00 - 3.75 = 146.25.
                    query += @" select ISNULL(cast((vlbruto-coalesce(vltaxas,0))as numeric(15,2)), 0)  as vlLiquido , 
					ISNULL(cast (replace(substring(descricao,CHARINDEX('-',descricao)+1,(CHARINDEX('/',descricao) -CHARINDEX('-',descricao) )),'/','') as int), 0) as nrparcelaarquivo,
					ISNULL(idImportacao, 0) idImportacao, ";

                    if (leyoutEmpresa == "CIELO")
                    {

                        // Left-pads the authorization to six characters, so "1234" becomes
                        // "001234".
                        query += @" REPLICATE('0', 6 - LEN(nrAutorizacao)) + RTrim(nrAutorizacao) nrAutorizacao, ";
                    }
                    else
                    {

                        query += @" ISNULL(nrAutorizacao, '') nrAutorizacao, ";
                    }

                    query += @" ISNULL(descricao, '') descricao,
					ISNULL(CONVERT(DATETIME, importacaoCartoes.dtPagamento, 103), null) dtPagamento,
					ISNULL(CONVERT(DATETIME, importacaoCartoes.dtVencimento, 103), null) dtVencimento,
					ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
					ISNULL(nrCartao, '') nrCartao,
					ISNULL(vlBruto, 0) vlBruto,
					c.vltitulo,
					cvv.nValorParcela,
					vlBruto -  cvv.nValorParcela diferença,
					ISNULL(NumParcela, 0) NumParcela,
					c.idsequenciaparcela,
					c.idsequenciaparcela as nrpacela,
					c.nrparcelas,
					ISNULL(Bandeira, '') Bandeira,
					c.idConta,
					nrDocumento documento,
	(vlBruto -  cvv.nValorParcela ) vlDiferenca,
	c.idparcela as idParcelaConta,
	importacaoCartoes.SeuNumero, importacaoCartoes.NossoNumero,
	cvv.idlancamento as idCartoesdaVenda, '' dssacado,'' dsnome,'' dscpfcnpj, 0 vlMora, ISNULL(nomepax, '') dsnomepax, loc 
	from importacaoCartoes   ";

                    if (leyoutEmpresa == "CIELO")
                    {
                        // Both sides are padded the same way, so codes that differ only in leading
                        // zeros still match.
                        query += @" join contas c on 
					REPLICATE('0', 6 - LEN(c.dsnfautorizacao)) + RTrim(c.dsnfautorizacao) =
					REPLICATE('0', 6 - LEN(importacaoCartoes.nrAutorizacao)) + RTrim(importacaoCartoes.nrAutorizacao) ";

                    }
                    else
                    {
                        query += @" join contas c on c.dsnfautorizacao  = importacaoCartoes.nrAutorizacao ";
                    }

                    // Accounts must belong to this operator, have naberfech = 0 and match the
                    // file's instalment number through idsequenciaparcela.
                    query += @" and   NumParcela =  c.idsequenciaparcela and c.idcreddev = " + idOperadora + @" and c.naberfech = 0 
					INNER JOIN CartoesDaVendaVencimento cvv on cvv.idVencimentoCartao = c.idVencimentoParcela
					join vendames m on m.idvenda = c.idvenda and m.nsituacao <> 3
					where nmarquivo = '" + nmarquivo + @"' and importacaoCartoes.nrFatura is null  ";

                    // For OUTROS the file rows are also limited to this operator.
                    if (leyoutEmpresa == "OUTROS")
                    {
                        query += @" and importacaoCartoes.idOperadora = " + idOperadora + " ";

                    }

                    query += @" union all ";

                }

                query += @" select ISNULL(cast((vlbruto-coalesce(vltaxas,0))as numeric(15, 2)), 0)  as vlLiquido , 
				ISNULL(cast(replace(substring(descricao, CHARINDEX('-', descricao) + 1, (CHARINDEX('/', descricao) - CHARINDEX('-', descricao))), '/', '') as int), 0) as nrparcelaarquivo,
				ISNULL(idImportacao, 0) idImportacao, ";


                if (leyoutEmpresa == "CIELO")
                {

                    query += @" REPLICATE('0', 6 - LEN(nrAutorizacao)) + RTrim(nrAutorizacao) nrAutorizacao, ";
                }
                else
                {

                    query += @" ISNULL(nrAutorizacao, '') nrAutorizacao, ";
                }

                query += @" ISNULL(descricao, '') descricao,
				ISNULL(CONVERT(DATETIME, importacaoCartoes.dtPagamento, 103), null) dtPagamento,
				ISNULL(CONVERT(DATETIME, importacaoCartoes.dtVencimento, 103), null) dtVencimento,
				ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
				ISNULL(nrCartao, '') nrCartao,
				ISNULL(vlBruto, 0) vlBruto,
				0 vltitulo,
				0 nValorParcela,
				0 diferença,
				ISNULL(NumParcela, 0) NumParcela,
				0 idsequenciaparcela,
				0 nrpacela,
				0 nrparcelas,
				ISNULL(Bandeira, '') Bandeira,
				0 idConta,
				nrDocumento documento,
				0 vlDiferenca,
				0 idParcelaConta,
				importacaoCartoes.SeuNumero, importacaoCartoes.NossoNumero,
                0 as idCartoesdaVenda,'' dssacado, nomepax dsnome, '' dscpfcnpj, 0 vlMora, ISNULL(nomepax, '') dsnomepax, loc 
				from importacaoCartoes  where nmarquivo = '" + nmarquivo + "' ";

                if (leyoutEmpresa == "OUTROS")
                {
                    query += @" and importacaoCartoes.idOperadora = " + idOperadora + " ";

                }

                // This filter and the closing parenthesis must stay after the OUTROS filter,
                // because the derived table ends here.
                query += @" and importacaoCartoes.nrFatura is null) cart ";

            }

            return this.executaQuerySqlList(query);
        }

        public List<Dictionary<string, string>> carregaImportacaoFaturas(string nmarquivo, string idOperadora, string leyoutEmpresa, string formaconferircc)
        {

            nmarquivo = valorTextoSql(nmarquivo);
            // The layout is compared as given, without the upper-casing used by the other loaders.
            leyoutEmpresa = valorTextoSql(leyoutEmpresa);

            var query = @" select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , 
				1 as nrparcelaarquivo,
				ISNULL(idImportacao, 0) idImportacao,
				ISNULL(imp.dssacado, '') nrAutorizacao,
				ISNULL(descricao, '') descricao,
				ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento,
				ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento,
				ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
				ISNULL(imp.seunumero, '') nrCartao,
				ISNULL(vlbruto, 0) vlBruto,
				sum(ct.vltitulo) vltitulo,
				0 nValorParcela,
				0 diferença,
				ISNULL(NumParcela, 0) NumParcela,
				0 idsequenciaparcela,
				0 nrpacela,
				0 nrparcelas,
				ISNULL(Bandeira, '') Bandeira,
				0 idConta,
				nrDocumento documento,
				0 vlDiferenca,
				0 idParcelaConta,				
imp.SeuNumero, imp.NossoNumero, imp.dssacado, dsSacado dsnome, '' dscpfcnpj, 0 idvenda, 0 idCartoesdaVenda, vlMora 
from importacaoCartoes imp join contas ct on ct.nrfatura = substring(imp.nossoNumero,0,6)
where nmarquivo = '" + nmarquivo + @"' and layoutArquivo = '" + leyoutEmpresa + @"' 
group by valor,idImportacao,dssacado,descricao,imp.dtPagamento,imp.dtVencimento,
 imp.dtVenda, imp.seuNumero ,imp.vlBruto, imp.NumParcela, imp.bandeira,
 imp.nrDocumento, imp.vlmora, imp.NossoNumero";

            // Plain UNION drops rows that are identical in every column, so a matched row whose
            // summed vltitulo is 0 merges with its unmatched copy.
            query += @" union select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , 
				1 as nrparcelaarquivo,
				ISNULL(idImportacao, 0) idImportacao,
				ISNULL(imp.dssacado, '') nrAutorizacao,
				ISNULL(descricao, '') descricao,
				ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento,
				ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento,
				ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
				ISNULL(imp.seunumero, '') nrCartao,
				ISNULL(vlbruto, 0) vlBruto,
				0 vltitulo,
				0 nValorParcela,
				0 diferença,
				ISNULL(NumParcela, 0) NumParcela,
				0 idsequenciaparcela,
				0 nrpacela,
				0 nrparcelas,
				ISNULL(Bandeira, '') Bandeira,
				0 idConta,
				nrDocumento documento,
				0 vlDiferenca,
				0 idParcelaConta,		
imp.SeuNumero, imp.NossoNumero,
 imp.dssacado, dsSacado dsnome, '' dscpfcnpj, 0 idvenda, 0 idCartoesdaVenda,
vlMora from importacaoCartoes imp
where nmarquivo = '" + nmarquivo + "' and layoutArquivo = '" + leyoutEmpresa + "' ";

            return this.executaQuerySqlList(query);

        }



        public List<Dictionary<string, string>> carregaImportacaoFornecedorRecep(string nmarquivo, string idOperadora, string leyoutEmpresa)

        {

            // leyoutEmpresa must not be null, or ToUpper throws.
            leyoutEmpresa = leyoutEmpresa.ToUpper();

            nmarquivo = valorTextoSql(nmarquivo);
            idOperadora = valorNumeroSql(idOperadora);

            // Matches the file locator to sale items by DSRESERVA, against open FATPAGARITEM
            // accounts of the operator. vlDiferenca is gross minus item net, for example 500 - 480
            // = 20.
            var query = @"
					select * from (
					select 
						importacaoCartoes.Localizador,
						ISNULL(cast((vlbruto-coalesce(vltaxas,0))as numeric(15,2)), 0)  as vlLiquido , 
						ISNULL(idImportacao, 0) idImportacao, 
						ISNULL(CONVERT(DATETIME, importacaoCartoes.dtPagamento, 103), null) dtPagamento,
						ISNULL(CONVERT(DATETIME, importacaoCartoes.dtVencimento, 103), null) dtVencimento,
						ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
						ISNULL(vlBruto, 0) vlBruto,
						c.vltitulo,
						vi.NTOTALNET TotalItem,
						c.idConta,
						(vlBruto -  vi.NTOTALNET) vlDiferenca,
						c.idparcela as idParcelaConta
						from importacaoCartoes  

						join vendaitens vi on vi.DSRESERVA = importacaoCartoes.Localizador
						join contas c on vi.idvenda = c.idvenda and c.idcreddev = " + idOperadora + @" and c.naberfech = 0 and dsoperacao = 'FATPAGARITEM'
						join vendames m on m.idvenda = c.idvenda and m.nsituacao <> 3
						where nmarquivo = '" + nmarquivo + @"' and importacaoCartoes.nrFatura is null 
						and importacaoCartoes.idOperadora = " + idOperadora + @" ";

            query += @" union all ";

            // Every unbilled file row of this operator is listed again with zero totals, so
            // matched rows appear twice.
            query += @"  select 
	importacaoCartoes.Localizador,
	ISNULL(cast((vlbruto-coalesce(vltaxas,0))as numeric(15,2)), 0)  as vlLiquido , 
	ISNULL(idImportacao, 0) idImportacao, 
	ISNULL(CONVERT(DATETIME, importacaoCartoes.dtPagamento, 103), null) dtPagamento,
	ISNULL(CONVERT(DATETIME, importacaoCartoes.dtVencimento, 103), null) dtVencimento,
	ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda,
	ISNULL(vlBruto, 0) vlBruto,
	0 vltitulo,
	0 TotalItem,
	0 idConta,
	0 vlDiferenca,
	0 idParcelaConta
	from importacaoCartoes  where nmarquivo = '" + nmarquivo + @"'
	and importacaoCartoes.idOperadora = " + idOperadora + @"
	and importacaoCartoes.nrFatura is null) cart ";

            return this.executaQuerySqlList(query);
        }

        private static string valorTextoSql(string valor)
        {
            // Null stays null here, and concatenating it into the query gives an empty string.
            return valor == null ? null : valor.Replace("'", "''");
        }

        private static string valorNumeroSql(string valor)
        {
            var texto = (valor ?? "").Trim();
            var negativo = texto.StartsWith("-");
            // Only digits and dots survive, so "1.234,56" becomes "1.23456", and a minus counts
            // only at the start: "12-3" becomes "123".
            var numero = new string(texto.Where(c => char.IsDigit(c) || c == '.').ToArray());
            return negativo ? "-" + numero : numero;
        }
    }
}
