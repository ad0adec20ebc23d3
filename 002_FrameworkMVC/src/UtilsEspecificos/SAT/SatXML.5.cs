namespace FrameworkMVC.UtilsEspecificos.SAT
{
    /// <summary>
    /// Classe que criarar os XMLs compativeis para especificação do sistema SAT - E-COF 
    /// </summary>
    public partial class SatXML
    {


    }
}
