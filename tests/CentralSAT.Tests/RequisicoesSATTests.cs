/*
 * Drives each ERP operation through the database and one pass of the worker. Processa first
 * handles a sale; then each loop step inserts a pending row, runs Program.PassoSAT once, and reads
 * back the status, return code and session number. The steps must keep this order, because
 * operation 7 asks about the session left by the step before it and 13 reuses the sale's request.
 */
using System;
using BrilaNex;
using CentralSAT.Suporte;
using Xunit;

namespace CentralSAT.Tests
{
    // operations 3 and 5-13 requested as the ERP requests them, a SatTransacoes row each (Status 0), carried
    // out by a pass of ThreadSAT and recorded in the row.
    public class RequisicoesSATTests
    {
        public RequisicoesSATTests()
        {
            // Recarrega runs before every test, because xUnit builds a new instance of the class
            // for each test.
            IntegracaoSATTests.Recarrega();
        }

        [Fact]
        public void ExecutaAsOperacoesPedidasPeloErp()
        {
            IntegracaoSATTests.Inicia();
            IntegracaoSATTests.Processa();
            // The end-to-end test (13) sends a sale's CF-e; the session query (7) asks about the request before it.
            object cfe = IntegracaoSATTests.Consulta("SELECT XmlRequisicao FROM SatTransacoes WHERE Operacao = 1").Rows[0][0];
            int sessao = 0;
            // Each pair is an operation number and the return code its row must hold after the
            // pass.
            foreach (var op in new[] { (3, "10000"), (5, "04003"), (6, "13000"), (7, "11000"), (8, "16000"), (9, "17000"), (10, "14000"), (11, "15000"), (12, "18000"), (13, "09000") })
            {
                // Operation 12 gets a code-change request, 13 gets the sale's CF-e, and every
                // other operation gets a NULL request.
                object xml = op.Item1 == 12 ? "<NovoCodigo>12345678</NovoCodigo><ConfNovoCodigo>12345678</ConfNovoCodigo><Opcao>1</Opcao>" : op.Item1 == 13 ? cfe : DBNull.Value;
                // Only operation 7 carries a session number: the one read back from operation 6,
                // which ran just before it.
                IntegracaoSATTests.Consulta("INSERT INTO SatTransacoes (XmlRequisicao, Operacao, Status, NumeroSessao, IdEmpresa, DataHoraCadastro) VALUES (@p0, @p1, 0, @p2, @p3, GETDATE())",
                    xml, op.Item1, op.Item1 == 7 ? sessao : 0, Parametros.IdEmpresa);
                Dialogos.Fechando(() => { Program.PassoSAT(); return 0; });
                var r = IntegracaoSATTests.Consulta("SELECT Status, CodigoRetorno, MensagemRetorno, NumeroSessao, XmlResposta FROM SatTransacoes WHERE Operacao = @p0", op.Item1).Rows[0];
                // With op.Item1 in both arrays, a failing assert names the operation; every
                // handled row must reach Status 2.
                Assert.Equal(new object[] { op.Item1, 2, op.Item2 }, new[] { op.Item1, r["Status"], r["CodigoRetorno"] });
                if (op.Item1 == 7)
                    Assert.Equal("Sessao " + sessao + " respondida com 13000", r["MensagemRetorno"]);
                if (op.Item1 == 11)
                    Assert.Contains("ConsultarNumeroSessao 11000", (string)r["XmlResposta"]);
                if (op.Item1 == 13)
                    Assert.Contains("<nserieSAT>900004019</nserieSAT>", (string)r["XmlResposta"]);
                // Kept for the next step; only operation 7 reads it.
                sessao = (int)r["NumeroSessao"];
            }
        }
    }
}
