/*
 * Holds a report model's code, description and date; it has no base class or database access.
 */
using System;
using System.Web;

namespace Seguranca
{
    public class cRelatorios
    {
        public Int32 CodModelo { get; set; }
        public String DesModelo { get; set; }
        public DateTime DatModelo { get; set; }

        public cRelatorios()
        {

        }
    }
}
