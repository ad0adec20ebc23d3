/*
 * Applies versioned SQL update scripts to a database, taking them either from an uploaded zip
 * archive or from an HTTP directory listing, and reports progress through static counters and a
 * message list passed to a completion event. ProcessarScripts resets that state, gathers .sql
 * paths in a Temp folder under the application base directory via GetScripts, and feeds each path
 * in sorted order to ExecutarScript. ExecutarScript works out a version from the file name and
 * runs the script only if it fits the rule chosen in the constructor. The first failure ends the
 * run with a single error message. The FTP helpers list and download from the configured FTP
 * address; the processing path here uses only the HTTP helpers.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using FrameworkMVC.Code;
using FrameworkMVC.Repositorio;
using NHibernate;

namespace FrameworkMVC.Services
{
    public class ServiceAtualizacao
    {
        /// <summary>
        /// Subscribers receive the same list instance the service keeps, which is cleared at the
        /// start of the next run.
        /// </summary>
        public delegate void Atualizacao(List<string> mensagens);
        public event Atualizacao OnAtualizacaoCompleted;
        /// <summary>
        /// Both counters are static, so every instance and request shares them. QuantidadeScripts
        /// is set once the script list is gathered. QuantidadeExecutado grows after every script
        /// that returns without throwing, including scripts the version rule skipped.
        /// </summary>
        public static int QuantidadeScripts;
        public static int QuantidadeExecutado;
        /// <summary>
        /// Messages may contain HTML bold tags around script names, so they are meant for HTML
        /// display.
        /// </summary>
        private readonly List<string> _mensagensProcessamento;

        /// <summary>
        /// True selects ValidarScriptBancoCliente and false selects ValidarScriptFramework for
        /// every script in a run.
        /// </summary>
        private readonly bool _atualizarBancoCliente;

        // servidores de atualização (HTTP e FTP): Web.config, appSettings EnderecoAtualizacaoHttp e EnderecoAtualizacaoFtp
        private static string EnderecoHttp => ConfigurationManager.AppSettings["EnderecoAtualizacaoHttp"] ?? "https://files.example/updates/";
        /// <summary>
        /// Both addresses are read on every access and fall back to the built-in defaults when the
        /// key is missing; callers append paths straight onto them, so the values need a trailing
        /// slash.
        /// </summary>
        private static string EnderecoFtp => ConfigurationManager.AppSettings["EnderecoAtualizacaoFtp"] ?? "ftp://ftp.example/updates/";

        public ServiceAtualizacao(bool atualizarBancoCliente)
        {
            _mensagensProcessamento = new List<string>();
            _atualizarBancoCliente = atualizarBancoCliente;
        }

        /// <summary>
        /// The default constructor uses the framework version rule.
        /// </summary>
        public ServiceAtualizacao() : this(false)
        {
        }

        /// <summary>
        /// The counters and messages are reset before the try, so a failure while extracting leaves
        /// QuantidadeScripts at 0. Scripts run in plain string order of their full paths, not
        /// numeric version order, so folder names in the archive also affect the order.
        /// </summary>
        public void ProcessarScripts(HttpPostedFileBase file)
        {
            QuantidadeExecutado = 0;
            QuantidadeScripts = 0;
            _mensagensProcessamento.Clear();
            try
            {
                var scriptsFiles = GetScripts(file);
                QuantidadeScripts = scriptsFiles.Count();
                foreach (var scriptFile in scriptsFiles.OrderBy(x => x))
                {
                    ExecutarScript(scriptFile);
                    QuantidadeExecutado++;
                }

                // Reached only if every script passed, so a run yields either this message or an
                // error message, never both.
                var mensagemSucesso = string.Format("Aplicação atualizada com sucesso!");
                _mensagensProcessamento.Add(mensagemSucesso);
            }
            catch (Exception ex)
            {
                // ExecutarScript and GetScripts wrap their errors with context such as the script
                // name, so ex.Message already says which step failed.
                var mensagemErro = string.Format("Ocorreram problemas ao atualizar a aplicação: {0}", ex.Message);
                _mensagensProcessamento.Add(mensagemErro);
            }
            // Raised on success and on failure alike, after the last message is added.
            if(OnAtualizacaoCompleted != null)
            OnAtualizacaoCompleted(_mensagensProcessamento);
        }
        
        /// <summary>
        /// Same flow as the upload overload, except that GetScripts() downloads the scripts over
        /// HTTP.
        /// </summary>
        public void ProcessarScripts()
        {
            QuantidadeExecutado = 0;
            QuantidadeScripts = 0;
            _mensagensProcessamento.Clear();
            try
            {
                var scriptsFiles = GetScripts();
                QuantidadeScripts = scriptsFiles.Count();
                foreach (var scriptFile in scriptsFiles.OrderBy(x => x))
                {
                    ExecutarScript(scriptFile);
                    QuantidadeExecutado++;
                }

                var mensagemSucesso = string.Format("Aplicação atualizada com sucesso!");
                _mensagensProcessamento.Add(mensagemSucesso);
            }
            catch (Exception ex)
            {
                var mensagemErro = string.Format("Ocorreram problemas ao atualizar a aplicação: {0}", ex.Message);
                _mensagensProcessamento.Add(mensagemErro);
            }
            if (OnAtualizacaoCompleted != null)
                OnAtualizacaoCompleted(_mensagensProcessamento);
        }

        /// <summary>
        /// Validation runs before the try, so exceptions from the version lookups reach
        /// ProcessarScripts without the script-name wrapper.
        /// </summary>
        private void ExecutarScript(string fileName)
        {
            var scriptFile = new FileInfo(fileName);

            bool executarScript;
            if (_atualizarBancoCliente)
            {
                executarScript = ValidarScriptBancoCliente(scriptFile);
            }
            else
            {
                executarScript = ValidarScriptFramework(scriptFile);
            }

            try
            {
                if (executarScript)
                {
                    var mensagemInicializacao = string.Format("Script <b>{0}</b> - Execução iniciada.", scriptFile.Name);
                    _mensagensProcessamento.Add(mensagemInicializacao);

                    // The script always runs on ConfiguracaoVersaoSistema.Conexao, while the
                    // framework rule reads the database version through the NHibernate connection
                    // string.
                    var executorScript = new ExecutorScript(ConfiguracaoVersaoSistema.Conexao, fileName);
                    executorScript.Executar();

                    var mensagemExecutado = string.Format("Script <b>{0}</b> - Executado com sucesso", scriptFile.Name);
                    _mensagensProcessamento.Add(mensagemExecutado);
                }
            }
            catch (Exception ex)
            {
                var msgErro = string.Format("Script <b>{0}</b> - Erro ao executar script: {1}", scriptFile.Name, ex.Message);
                // Rethrowing stops the loop in ProcessarScripts, so later scripts in sorted order
                // are not attempted.
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Turns a name like "v1.2.3.sql" into a number by stripping every "v" and ".sql",
        /// splitting on dots and zero-padding the minor and patch parts to three digits: "1", "2",
        /// "3" gives 1002003. Names without exactly three parts are joined unpadded, e.g. "1.2"
        /// gives 12.
        /// </summary>
        private bool ValidarScriptFramework(FileInfo fileScript)
        {
            var partesScript = fileScript.Name.ToLower().Replace("v", "").Replace(".sql", "").Split('.');
            var nomeScript = partesScript.Length == 3
                ? String.Format("{0}{1}{2}", partesScript[0], partesScript[1].PadLeft(3, '0'), partesScript[2].PadLeft(3, '0'))
                : String.Join("", partesScript);

            var scriptDecimal = new decimal(0);
            // Names that do not parse as a number return false and are skipped, not treated as
            // errors.
            if (decimal.TryParse(nomeScript, out scriptDecimal))
            {
                // versão atual da aplicação
                var versaoAplicacao = String.Format("{0}{1}{2}", ConfiguracaoVersaoSistema.Versao, Convert.ToString(ConfiguracaoVersaoSistema.SubVersao).PadLeft(3, '0'), Convert.ToString(ConfiguracaoVersaoSistema.Patch).PadLeft(3, '0'));
                // Built the same way as the script number, e.g. version 1, subversion 2, patch 5
                // gives 1002005.
                var versaoDecimalAplicacao = decimal.Parse(versaoAplicacao);

                // versão atual do banco de dados
                var versaoBancoDados = ConfiguracaoVersaoSistema.GetVersao(NHibernateHelper.GetConnectionStringHibernate());
                // Read again for every script rather than once per run. Worked example: database
                // 1002002 and application 1002005 accept scripts 1002003 through 1002005.
                var versao = String.Format("{0}{1}{2}", versaoBancoDados.Versao, Convert.ToString(versaoBancoDados.SubVersao).PadLeft(3, '0'), Convert.ToString(versaoBancoDados.Patch).PadLeft(3, '0'));
                var versaoDecimalBancoDados = decimal.Parse(versao);

                // o script vai ser aplicado se for de uma versão inferior a versão atual da aplicação e superior a versão atual do banco de dados
                if (scriptDecimal > versaoDecimalBancoDados && scriptDecimal <= versaoDecimalAplicacao)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The client rule turns "v3.4.sql" into "3,4", so parsing depends on a current culture
        /// whose decimal separator is a comma.
        /// </summary>
        private bool ValidarScriptBancoCliente(FileInfo fileScript)
        {
            var nomeScript = fileScript.Name.ToLower().Replace("v", "").Replace(".sql", "").Replace(".", ",");

            var scriptDecimal = new decimal(0);
            if (decimal.TryParse(nomeScript, out scriptDecimal))
            {
                var versaoBanco = ConfiguracaoVersaoSistema.GetVersaoCliente(ConfiguracaoVersaoSistema.Conexao);

                // With database version 3,4 the candidates are 3,4, the next subversion 3,5, and
                // the next major version 4,4.
                var versao = String.Format("{0},{1}", versaoBanco.Versao, versaoBanco.SubVersao);
                var versaoMaisUm = String.Format("{0},{1}", versaoBanco.Versao, versaoBanco.SubVersao+1);
                var versaoMaisUmVersao = String.Format("{0},{1}", versaoBanco.Versao+1, versaoBanco.SubVersao);

                var versaoBancoDecimal = decimal.Parse(versao);
                var versaoBancoMaisUmDecimal = decimal.Parse(versaoMaisUm);
                var versaoBancoMaisUmVersaoDecimal = decimal.Parse(versaoMaisUmVersao);

                // A script must be newer than the database and equal to one of the two successors:
                // with database 3,4, only 3,5 or 4,4 run, and 4,0 or 3,6 are skipped.
                if (versaoBancoDecimal < scriptDecimal && (versaoBancoMaisUmDecimal == scriptDecimal || versaoBancoMaisUmVersaoDecimal == scriptDecimal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unpacks the uploaded archive into Temp and returns every .sql path found under it.
        /// </summary>
        private IEnumerable<string> GetScripts(HttpPostedFileBase file)
        {
            try
            {
                var diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                if (!Directory.Exists(diretorio))
                    Directory.CreateDirectory(diretorio);

                // Clears leftovers from an earlier run so they do not get mixed into this one.
                ApagarArquivosDiretorio(diretorio);

                // Path.GetFileName keeps only the file name part of the client-supplied name
                // before saving inside Temp.
                var pathArquivoDestino = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", Path.GetFileName(file.FileName));
                file.SaveAs(pathArquivoDestino);

                ExtractionZipFile.ExtractZipFile(pathArquivoDestino, diretorio);
                // The archive is removed after extraction, so only its contents remain in Temp.
                File.Delete(pathArquivoDestino);

                // The search is recursive, so scripts in any folder of the archive are found.
                var names = Directory.GetFiles(diretorio, "*.sql", SearchOption.AllDirectories);
                return names;

            }
            catch (Exception ex)
            {
                var msgErro = string.Format("Erro ao extrair arquivo de scripts: {0}", ex.Message);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Reads the link list at EnderecoHttp, treats each entry as a folder, reads that folder's
        /// list and downloads every entry into Temp.
        /// </summary>
        private IEnumerable<string> GetScripts()
        {
            try
            {
                var diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                if (!Directory.Exists(diretorio))
                    Directory.CreateDirectory(diretorio);

                ApagarArquivosDiretorio(diretorio);

                var url = EnderecoHttp;

                var listaDiretorios = GetDirectoryListingRegexForUrl(url);

                foreach (var dir in listaDiretorios)
                {
                    // The link text is appended to the base address unchanged.
                    var listaArquivos = GetDirectoryListingRegexForUrl(url + dir);

                    foreach (var arquivo in listaArquivos)
                    {
                        // DownloadHttp saves under Temp with only the file name, so identically
                        // named files from two folders end up at one path, and the later download
                        // replaces the earlier one.
                        DownloadHttp(url + dir, arquivo);
                    }
                }

                // Every listed entry is downloaded, but only .sql files are returned.
                var names = Directory.GetFiles(diretorio, "*.sql", SearchOption.AllDirectories);
                return names;

            }
            catch (Exception ex)
            {
                var msgErro = string.Format("Erro ao fazer download de arquivos de scripts: {0}. Método GetScripts()", ex.Message);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Deletes .sql files at any depth, then every subfolder with its contents; other files
        /// directly inside the folder stay.
        /// </summary>
        private void ApagarArquivosDiretorio(string diretorio)
        {
            var files = Directory.GetFiles(diretorio, "*.sql", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                File.Delete(file);
            }

            var directories = Directory.GetDirectories(diretorio);
            foreach (var dir in directories)
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Runs ProcessarScripts on the calling thread and returns only when it is done; results
        /// also arrive through OnAtualizacaoCompleted.
        /// </summary>
        public void AtualizarSistemaAsync(HttpPostedFileBase file)
        {
            ProcessarScripts(file);
        }

        public void AtualizarSistemaAsync()
        {
            ProcessarScripts();
        }





        /// <summary>
        /// Sends an FTP name list (NLST) for the root address and keeps names other than "." and
        /// "..". Names containing ".sql" anywhere are dropped, so mostly folder names remain,
        /// joined with newlines and then split into an array.
        /// </summary>
        public string[] GetDirList()
        {
            var sbuildResult = new StringBuilder();

            // Get Reponse Object
            WebResponse objResponse = null;
            StreamReader objReader = null;
            try
            {
                // Request
                var objRequest = (FtpWebRequest)WebRequest.Create(new Uri(EnderecoFtp));
                objRequest.UseBinary = true;
                objRequest.Credentials = new NetworkCredential("update@example.com", "<password>");

                objRequest.Method = "NLST";
                objRequest.Proxy = null;
                objRequest.KeepAlive = false;
                // Active mode: the server opens the data connection back to this machine.
                objRequest.UsePassive = false;

                // Get Response
                objResponse = objRequest.GetResponse();

                objReader = new StreamReader(objResponse.GetResponseStream());

                var fileName = objReader.ReadLine();
                while (fileName != null)
                {
                    if ((fileName != ".") && (fileName != "..") && (!fileName.Contains(".sql")))
                    {                        
                        sbuildResult.Append(fileName);
                        sbuildResult.Append("\n");
                    }
                    fileName = objReader.ReadLine();
                }

                // Drops the trailing newline so Split yields no empty last entry. With an empty
                // listing LastIndexOf gives -1, Remove throws, and the catch turns that into an
                // ApplicationException.
                sbuildResult.Remove(sbuildResult.ToString().LastIndexOf('\n'), 1);
                return (sbuildResult.ToString().Split('\n'));
            }
            catch (Exception ex)
            {
                // Close
                if (objReader != null) { objReader.Close(); }
                if (objResponse != null) { objResponse.Close(); }
                throw new ApplicationException("Erro ao executar comando: GetDirList(). Erro: " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches an HTML page and returns the text of each link, files and folders alike. Because
        /// '.' excludes newlines the pattern matches within a single line, and the "Parent
        /// Directory" link that some server listings add is left out.
        /// </summary>
        public List<string> GetDirectoryListingRegexForUrl(string url)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            var directories = new List<string>();
            using (var response = (HttpWebResponse)req.GetResponse())
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var responseString = reader.ReadToEnd();
                    var regex = new Regex("<a href=\".*\">(?<name>.*)</a>");
                    var matches = regex.Matches(responseString);
                    if (matches.Count > 0)
                    {
                        foreach (Match match in matches)
                        {
                            if (match.Success)
                            {
                                var fileOrDir = match.Groups["name"].ToString();
                                fileOrDir = fileOrDir.Trim();
                                if (fileOrDir != "Parent Directory")
                                    directories.Add(fileOrDir);
                            }
                        }
                    }
                }
            }

            return directories;

        }

        /// <summary>
        /// Saves url + arquivo as Temp/arquivo and then pauses one second, so a download run takes
        /// at least one second per entry.
        /// </summary>
        public void DownloadHttp(string url, string arquivo)
        {
            try
            {
                var wc = new WebClient();

                string diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", arquivo);

                wc.DownloadFile(url + arquivo, diretorio);

                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                throw new System.ApplicationException("Erro ao Fazer Download de arquivos para Atualização: DownloadHttp(). Erro: " + ex.Message);
            }
        }

        /// <summary>
        /// Like GetDirList but for one subfolder, keeping only names containing ".sql". On any
        /// failure, including an empty listing, it returns null instead of throwing.
        /// </summary>
        public string[] GetFileList(string dir)
        {
            var sbuildResult = new StringBuilder();

            // Get Reponse Object
            WebResponse objResponse = null;
            StreamReader objReader = null;

            try
            {
                // Request
                var objRequest = (FtpWebRequest)WebRequest.Create(new Uri(EnderecoFtp + dir + "/"));
                objRequest.UseBinary = true;
                objRequest.Credentials = new NetworkCredential("update@example.com", "<password>");
                objRequest.Method = "NLST";
                objRequest.Proxy = null;                
                objRequest.KeepAlive = false;
                objRequest.UsePassive = false;
                
                // Get Response
                objResponse = objRequest.GetResponse();

                objReader = new StreamReader(objResponse.GetResponseStream());

                var fileName = objReader.ReadLine();
                while (fileName != null)
                {
                    if (fileName.Contains(".sql"))
                    {
                        sbuildResult.Append(fileName);
                        sbuildResult.Append("\n");
                    }
                    fileName = objReader.ReadLine();
                }


                sbuildResult.Remove(sbuildResult.ToString().LastIndexOf('\n'), 1);

                return (sbuildResult.ToString().Split('\n'));
            }
            catch (Exception)
            {
                if (objReader != null) objReader.Close();
                if (objResponse != null) objResponse.Close();
                return null;
            }
        }

        /// <summary>
        /// Downloads EnderecoFtp + dir + "/" + file into Temp under the bare file name, overwriting
        /// any existing copy.
        /// </summary>
        public void Download(string dir, string file)
        {
            try
            {
                string uri = EnderecoFtp + file;

                var u = new Uri(uri);

                // The scheme check uses EnderecoFtp + file without the folder. If the configured
                // address is not ftp, the method returns silently without downloading.
                if (u.Scheme != Uri.UriSchemeFtp)
                {
                    return;
                }

                // Get the object used to communicate with the server.
                FtpWebRequest request =
                    (FtpWebRequest)WebRequest.Create(new Uri(EnderecoFtp + dir + "/" + file));
                request.Credentials = new NetworkCredential("update@example.com", "<password>");
                request.KeepAlive = false;
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UseBinary = true;
                request.Proxy = null;
                request.UsePassive = false;

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();

                string diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                if (!Directory.Exists(diretorio))
                    Directory.CreateDirectory(diretorio);

                FileStream outputStream = new FileStream(diretorio + @"\" + file, FileMode.Create);

                // Copies in 2048-byte chunks until Read returns 0, which marks the end of the
                // response stream.
                byte[] buffer = new byte[2048];
                int size = responseStream.Read(buffer, 0, 2048);
                while (size > 0)
                {
                    outputStream.Write(buffer, 0, size);
                    size = responseStream.Read(buffer, 0, 2048);
                }

                outputStream.Close();
                response.Close();
            }
            catch (WebException ex)
            {
                // Both handlers keep only the original message in the new ApplicationException.
                throw new ApplicationException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }
        
    }

}
