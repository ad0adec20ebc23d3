using CentralSAT.Objetos;
using CentralSAT.SAT;
using CentralSAT.Suporte;
using Xunit;

namespace CentralSAT.Tests
{
    // GerenteSAT.VerificaStatusSAT, the health check of the SAT with the settings of the database.
    public class VerificaStatusSATTests
    {
        [Fact]
        public void VerificaOStatusDoSAT()
        {
            IntegracaoSATTests.Recarrega();
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            Assert.True(GerenteSAT.VerificaStatusSAT(gestor));
            // A wrong activation code: the SAT refuses its operational status and the check fails.
            Parametros.ConfiguracaoSAT.NumeroAtivacao = "87654321";
            Assert.False(Dialogos.Fechando(() => GerenteSAT.VerificaStatusSAT(gestor)));
            gestor.finalizar();
        }
    }
}
