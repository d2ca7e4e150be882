using System;
using System.Linq;

namespace Seguranca
{
    /// <summary>Static helpers shared by the data classes and the API.</summary>
    public static class funcoes
    {
        /// <summary>
        /// Checks the digits of a CPF (11) or CNPJ (14) found in the text; throws when there is
        /// neither or a check digit is wrong.
        /// </summary>
        public static void ValidaDocumento(string documento)
        {
            int[] d = (documento ?? "").Where(char.IsDigit).Select(c => c - '0').ToArray();
            int[] pesos;
            if (d.Length == 11)
                pesos = new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            else if (d.Length == 14)
                pesos = new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            else
                throw new ArgumentException("Documento inválido");
            for (int digito = d.Length - 2; digito < d.Length; digito++)
            {
                int soma = 0;
                for (int i = 0; i < digito; i++)
                    soma += d[i] * pesos[pesos.Length - digito + i];
                int resto = soma % 11;
                if (d[digito] != (resto < 2 ? 0 : 11 - resto))
                    throw new ArgumentException("Documento inválido");
            }
        }
    }
}
