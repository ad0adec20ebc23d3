namespace BrilaNex.Objetos
{
    /// <summary>
    /// Network settings of the SAT device, written as the &lt;config&gt; XML of
    /// ConfigurarInterfaceDeRede; fields left null are not sent.
    /// </summary>
    public class ObConfiguracaoRedeSAT
    {
        public string tipoInter = "ETHE";
        public string tipoLan;
        public string lanIP;
        public string lanMask;
        public string lanGW;
        public string lanDNS1;
        public string lanDNS2;
        public string proxy;
        public string proxy_ip;
        public string proxy_porta;
        public string proxy_user;
        public string proxy_senha;
    }
}
