using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// What an integrator's code (a supplier, an airline, a card brand, "emissornaolocalizado"...)
    /// stands for in the back office, from its active row in table Integrador.
    /// </summary>
    public static class Integrador
    {
        /// <summary>
        /// The record of a code: Onasys (the back office's id), Id (the row's person, else Onasys),
        /// Nome, Unidade, IdUsuario and MoedaCobranca of that person, Agrupamento and TipoAgrupamento (payment grouping), and
        /// Nacional / InterNacional (the service ids). What the code's row does not give is taken
        /// from padrao (the default record of that kind of service). A code without an active row
        /// gives padrao itself (empty when there is none); then log writes the code to the error
        /// log and item gets a note asking for the code to be registered.
        /// </summary>
        public static Dictionary<string, dynamic> PegarDadoIntegrador(string chave, Dictionary<string, object> padrao = null, bool log = false, VendaItensEmissivo item = null)
        {
            List<Dictionary<string, object>> linhas;
            using (cIntegrador integrador = new cIntegrador())
            {
                linhas = integrador.BuscarDadosDoIntegrador(chave, true);
            }

            Dictionary<string, object> registroPadrao = padrao == null ? null : Montar(padrao, null);
            if (!linhas.Any())
            {
                if (log)
                    Utils.GravarErro("Integrador não localizado: " + chave);
                if (item != null)
                    item.DSOBSINTERNA = "Cadastrar no integrador o fornecedor: " + chave;
                return registroPadrao ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }

            return Montar(linhas[0], registroPadrao);
        }

        /// <summary>
        /// The record of the person idPessoa (e.g. a hotel supplier found by its own code) under the
        /// code chave: Nacional / InterNacional as PegarDadoIntegrador(chave, padrao) gives them, and
        /// the person's own Nome, Unidade, IdUsuario and MoedaCobranca.
        /// </summary>
        public static Dictionary<string, dynamic> PegarDadoIntegrador(string chave, int idPessoa, Dictionary<string, object> padrao)
        {
            return Montar(new Dictionary<string, object> { { "Id", idPessoa } }, PegarDadoIntegrador(chave, padrao));
        }

        /// <summary>A column of a row by name, any case; null when absent or empty.</summary>
        private static object Valor(Dictionary<string, object> linha, string campo)
        {
            if (linha == null)
                return null;
            var par = linha.FirstOrDefault(c => string.Equals(c.Key, campo, StringComparison.OrdinalIgnoreCase));
            return par.Value == null || par.Value == DBNull.Value || (par.Value is string s && s == "") ? null : par.Value;
        }

        /// <summary>The record of a row of Integrador, completed by padrao and by the person it names.</summary>
        private static Dictionary<string, object> Montar(Dictionary<string, object> linha, Dictionary<string, object> padrao)
        {
            var registro = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (padrao != null)
                foreach (var c in padrao)
                    registro[c.Key] = c.Value;

            // Id is the person of the row (column pessoa), else its onasys.
            object onasys = Valor(linha, "onasys") ?? Valor(linha, "Id");
            int id = Convert.ToInt32(Valor(linha, "pessoa") ?? onasys ?? 0);
            registro["Id"] = id;
            registro["Onasys"] = Convert.ToInt32(onasys ?? 0);
            registro["Agrupamento"] = Convert.ToInt32(Valor(linha, "agrupamento") ?? 0);
            registro["TipoAgrupamento"] = Convert.ToString(Valor(linha, "tipoagrupamento") ?? "");

            foreach (string campo in new[] { "Nacional", "InterNacional" })
            {
                object servico = Valor(linha, campo);
                if (servico != null)
                    registro[campo] = Convert.ToInt32(servico);
                else if (!registro.ContainsKey(campo))
                    registro[campo] = 0;
            }

            // The person that the id stands for: its name, unit, billing currency and user.
            using (cGeradorSql pessoas = new cGeradorSql("pessoas"))
            {
                DataTable dt = pessoas.executaQuerySql(@"SELECT p.dsRazao AS Nome, p.idunidade AS Unidade, p.idmoedacobranca AS MoedaCobranca,
                                                                (SELECT TOP 1 u.idusuario FROM usuarios u WHERE u.idpessoa = p.idPessoa) AS IdUsuario
                                                         FROM pessoas p WHERE p.idPessoa = @id", true, new SqlParameter("@id", id));
                DataRow pessoa = dt.Rows.Count > 0 ? dt.Rows[0] : null;
                object Campo(string nome) => pessoa == null || pessoa[nome] == DBNull.Value ? null : pessoa[nome];

                registro["Nome"] = Convert.ToString(Campo("Nome") ?? Valor(linha, "emissor") ?? Valor(linha, "Nome") ?? Valor(linha, "dsChave") ?? "");
                registro["Unidade"] = Convert.ToInt32(Valor(linha, "unidade") ?? Campo("Unidade") ?? 0);
                registro["IdUsuario"] = Convert.ToInt32(Campo("IdUsuario") ?? Valor(linha, "IdUsuario") ?? 0);
                // Without a billing currency of its own, the person is billed in the default one (1).
                registro["MoedaCobranca"] = Convert.ToInt32(Campo("MoedaCobranca") ?? Valor(linha, "MoedaCobranca") ?? 1);
                // The exchange operator of the billing values: "*" in the default currency, "/" in another.
                registro["OperadorCobranca"] = Convert.ToInt32(registro["MoedaCobranca"]) <= 1 ? "*" : "/";
            }
            return registro;
        }
    }
}
