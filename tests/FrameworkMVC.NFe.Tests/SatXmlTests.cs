using System;
using System.Configuration;
using System.IO;
using CentralSAT.Objetos;
using FrameworkMVC.Controllers;
using Xunit;

namespace FrameworkMVC.NFe.Tests
{
    public class SatXmlTests
    {
        /// <summary>
        /// Acesso/XmlSat grava o CF-e onde a configuração ArquivoXmlSat indica, e o arquivo passa no schema do CF-e do CentralSAT.
        /// </summary>
        [Fact]
        public void XmlSatGravaCFeValidoNoSchema()
        {
            var arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ArquivoXmlSat"]);
            File.Delete(arquivo);

            new AcessoController().XmlSat();

            var verificador = new VerificadorXML();
            Assert.False(verificador.VerificarXMLEnvio(File.ReadAllText(arquivo)), verificador.MsgFalhaValidacao);
        }
    }
}
