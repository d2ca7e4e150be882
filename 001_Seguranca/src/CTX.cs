using System.Collections.Specialized;

namespace Seguranca
{
    /// <summary>The context of a request that a class checks: the form's fields (Form).</summary>
    public class CTX
    {
        public CTX(NameValueCollection campos)
        {
            Form = new Formulario(campos);
        }

        public Formulario Form { get; private set; }

        /// <summary>The submitted form: its fields by name.</summary>
        public class Formulario
        {
            private readonly NameValueCollection campos;

            public Formulario(NameValueCollection campos)
            {
                this.campos = campos ?? new NameValueCollection();
            }

            /// <summary>The field as a whole number; 0 when it is missing or not a number.</summary>
            public int getInt32(string nome)
            {
                int valor;
                return int.TryParse(campos[nome], out valor) ? valor : 0;
            }
        }
    }
}
