/*
 * Holds one general configuration value, a server string, as a settable property.
 */
namespace FrameworkMVC.Classes
{
    public class ConfiguracaoGeral
    {
        public virtual string ServerIxvinia { get; set; }
    }
}
