/*
 * Unit tests that call the support helpers directly with fixed inputs and compare the results with
 * literal expected values, with no database or SAT involved. The log test works in a uniquely
 * named temp file and deletes it afterwards. The Parametros test swaps the static settings path
 * and, in finally, restores and reloads it, so later tests in the same process see the settings
 * they started with.
 */
using CentralSAT;
using CentralSAT.Suporte;
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CentralSAT.Tests
{
    public class SuporteTests
    {
        [Fact]
        public void DecodeJSON_DaValoresClrQueAsChamadasDinamicasUsam()
        {
            // IsType demands exactly int, so a decoder that returned 2 as long or double would
            // fail here.
            dynamic sat = Funcoes.DecodeJSON("{\"NumeroAtivacao\":\"12345678\",\"SistemaComunicador\":2,\"AlertaExecucao\":true,\"UF\":35}");
            Assert.IsType<int>(sat.SistemaComunicador);
            Assert.True(sat.AlertaExecucao);
            Assert.Equal("12345678", sat.NumeroAtivacao);
            // An empty string decodes to null rather than throwing.
            Assert.Null(Funcoes.DecodeJSON(""));
            // Round trip: encoding an ObEmitenteSistema and decoding the result must leave
            // CNPJ_CLI readable as a dynamic member.
            dynamic volta = Funcoes.DecodeJSON(Funcoes.EncodeJSON(new CentralSAT.Objetos.ObEmitenteSistema { CNPJ_CLI = "11222333000181" }));
            Assert.Equal("11222333000181", volta.CNPJ_CLI);
        }

        [Fact]
        public void GetValue_ConverteNulosTextosEValoresDoBanco()
        {
            Assert.Equal("", DBNull.Value.GetValueString());
            Assert.Equal(0, ((object)null).GetValueInt());
            // Text that cannot be parsed gives 0 instead of an exception, the same as null.
            Assert.Equal(0, "abc".GetValueInt());
            Assert.Equal(12345678, "12345678".GetValueInt());
            Assert.Equal(13.45m, "13.45".GetValueDecimal());
            // Both separators are read as the decimal point: "13.45" gives 13.45 and "1234,50"
            // gives 1234.5, so the comma is not taken as a thousands separator.
            Assert.Equal(1234.5m, "1234,50".GetValueDecimal());
        }

        [Fact]
        public void Formatacoes_DoCupom()
        {
            // "1,345" comes back as "1,35": rounded to two decimals, with a comma.
            Assert.Equal("1,35", Funcoes.formataDinheiro("1,345"));
            // A yyyyMMdd date and an HHmmss time are joined into dd/MM/yyyy HH:mm:ss.
            Assert.Equal("31/01/2026 14:05:09", Funcoes.formataDataHoraSat("20260131", "140509"));
            Assert.Equal("123.456.789-09", Funcoes.FormataCpfCnpj("12345678909"));
            // The same formatter applies the CPF mask to the 11-digit value and the CNPJ mask to
            // the 14-digit one.
            Assert.Equal("11.222.333/0001-81", Funcoes.FormataCpfCnpj("11222333000181"));
            Assert.Equal("ACAO CORACAO", Funcoes.RemoveAcentos("AÇÃO CORAÇÃO"));
            Assert.Equal("OM351352352A", Funcoes.RetirarCaracteresEspeciais("OM351/352/352A"));
            // Both bounds are inclusive: any six-digit number passes.
            Assert.InRange(Funcoes.RandomNumber(), 100000, 999999);
        }

        [Fact]
        public void Cortes_AvancaOCursorEDaVazioQuandoNaoAcha()
        {
            // Two MP groups; ExtraiDado2 moves a cursor forward through this text, so the order of
            // the calls matters.
            var corta = new Cortes("<MP><cMP>01</cMP><vMP>10.00</vMP></MP><MP><cMP>03</cMP><vMP>5.00</vMP></MP>");
            Assert.Equal("01", corta.ExtraiDado2("<cMP>", "</cMP>", false));
            Assert.Equal("10.00", corta.ExtraiDado2("<vMP>", "</vMP>", false));
            // Searching from past the first vMP, the next cMP found is the second group's 03.
            Assert.Equal("03", corta.ExtraiDado2("<cMP>", "</cMP>"));
            // A missing tag gives an empty string and keeps the position, since the next call
            // still finds 5.00.
            Assert.Equal("", corta.ExtraiDado2("<nada>", "</nada>", false));
            Assert.Equal("5.00", corta.ExtraiDado2("<vMP>", "</vMP>", false));
            // No cMP remains past the cursor, so the result is empty.
            Assert.Equal("", corta.ExtraiDado2("<cMP>", "</cMP>", false));
        }

        [Fact]
        public void ConvertToXml_MantemAOrdemEAninhaOsExpandos()
        {
            dynamic imposto = new ExpandoObject();
            imposto.Orig = 0;
            imposto.CST = "00";
            dynamic det = new ExpandoObject();
            det.cProd = "1";
            // A null member is left out of the XML, as the expected string shows.
            det.xLgr = null;
            det.vUnCom = 10.5m;
            // A nested expando becomes a child element named after its member, and members keep
            // their assignment order.
            det.ICMS00 = imposto;
            var xml = DynamicHelper.ConvertToXml(det, "prod");
            Assert.Equal("<prod><cProd>1</cProd><vUnCom>10.5</vUnCom><ICMS00><Orig>0</Orig><CST>00</CST></ICMS00></prod>", xml.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
        }

        [Fact]
        public void LogFile_VariasInstanciasEmThreadsEscrevemNoMesmoArquivo()
        {
            string caminho = Path.Combine(Path.GetTempPath(), "logtest-" + Guid.NewGuid() + ".log");
            // Four parallel iterations each open their own LogFile on the same path and write 50
            // lines, so all 200 lines must reach the file without overwriting each other.
            Parallel.For(0, 4, t =>
            {
                var log = new LogFile(caminho);
                for (int i = 0; i < 50; i++)
                    log.write("thread " + t + " linha " + i);
                log.fechar();
            });
            // Only the written lines are counted, so any other lines the logger adds do not change
            // the total.
            Assert.Equal(200, File.ReadAllLines(caminho).Count(l => l.Contains(" linha ")));
            // limparLog empties the file but leaves it in place, which is why its length is
            // checked before the delete.
            new LogFile(caminho).limparLog();
            Assert.Equal(0, new FileInfo(caminho).Length);
            File.Delete(caminho);
        }

        [Fact]
        public void Parametros_CarregaOArquivoAoLadoDoPrograma()
        {
            string anterior = Parametros.Arquivo;
            // A fresh temp file replaces the settings path for this test; finally puts the
            // previous value back.
            Parametros.Arquivo = Path.GetTempFileName();
            try
            {
                // With TipoSistema=2 the loader must report web API mode, and the "#" line must
                // not break the load.
                File.WriteAllLines(Parametros.Arquivo, new[] { "TipoSistema=2", "TipoBanco=1", "EnderecoBanco=127.0.0.1", "IdEmpresa=7", "DetalheCliente=True", "# comentario" });
                // The constructor loads Parametros.Arquivo into static members; the instance
                // itself is discarded.
                new Parametros();
                Assert.True(Parametros.isWebApi());
                Assert.Equal(1, Parametros.TipoBanco);
                Assert.Equal(7, Parametros.IdEmpresa);
                Assert.True(Parametros.DetalheCliente);
                Assert.Contains("EnderecoBanco=127.0.0.1", Parametros.Linhas());
            }
            finally
            {
                File.Delete(Parametros.Arquivo);
                Parametros.Arquivo = anterior;
                // Reloading from the restored path puts the static settings back for the tests
                // that follow.
                new Parametros();
            }
        }
    }
}
