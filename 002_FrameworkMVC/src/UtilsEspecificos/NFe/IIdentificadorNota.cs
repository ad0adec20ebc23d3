namespace FrameworkMVC.UtilsEspecificos.NFe
{
    /// <summary>
    /// Identifica, para quem chamou o ServiceNFe, a nota em processamento; é repassado sem alteração aos eventos do serviço.
    /// </summary>
    public interface IIdentificadorNota
    {
    }
}
