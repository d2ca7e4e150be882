using Newtonsoft.Json;
using Seguranca;
using System;
using System.Web;

namespace API.Model
{
    /// <summary>
    /// Properties missing from the request keep their defaults: zero for the counts and
    /// DateTime.MinValue for DataServico.
    /// </summary>
    public class ParametrosDadosVenda
    {


        public int idVenda { get; set; }
        public int idServico { get; set; }
        public int idTipoTransfer { get; set; }
        public DateTime DataServico { get; set; }
        public int nADT { get; set; }
        public int nCHD { get; set; }
        public int nINF { get; set; }
        public int nSEN { get; set; }
        public int nRED { get; set; }
        public int FREE { get; set; }
        public ParametrosDadosVenda()
        {

        }

    }



}
