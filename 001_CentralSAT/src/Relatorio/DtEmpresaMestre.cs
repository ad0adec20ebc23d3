/*
 * Declares an internal class with only an empty public constructor, holding no fields or behavior.
 */
using System.Data.SqlClient;
using System.Drawing.Printing;
using CentralSAT.Suporte;
using DevExpress.XtraReports.UI;
using CentralSAT.Relatorio;
using System.Windows.Forms;

namespace CentralSAT.Relatorio
{
    class DtEmpresaMestre
    {

        public DtEmpresaMestre()
        {

        }
    }
}
