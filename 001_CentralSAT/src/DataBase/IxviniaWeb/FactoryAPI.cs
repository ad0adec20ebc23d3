/*
 * Talks to the IxviniaWeb HTTP API in two separate ways. executaConsulta<T> posts any object as
 * JSON to a fixed SAT route under Parametros.EnderecoAPI, blocks until the reply arrives and
 * returns it deserialised as the same type. It also shows error dialogs for some HTTP statuses.
 * executaConsulta0 posts form-encoded fields collected earlier through AddParametros, adds the
 * access token itself, keeps the reply body as text for getResposta and clears the collected
 * fields when it ends.
 */
using CentralSAT.Interface;
using CentralSAT.Suporte;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Windows.Forms;

namespace CentralSAT.DataBase.IxviniaWeb
{
    public class FactoryAPI
    {
        /// <summary>
        /// outgoingQueryString and param hold the fields for the next executaConsulta0 call;
        /// postData is their encoded form and is rebuilt on every AddParametros.
        /// </summary>
        private NameValueCollection outgoingQueryString;
        private Dictionary<string, string> param;
        private string postData;
        private string Resposta;
        private LogFile log;
        /// <summary>
        /// Set by executaConsulta0: false at the start of each call, true if the call ended in an
        /// exception.
        /// </summary>
        public bool falhou = false;
        public FactoryAPI(LogFile log)
        {
            param = new Dictionary<string, string>();
            this.log = log;
            this.falhou = false;
            outgoingQueryString = HttpUtility.ParseQueryString(string.Empty);
        }

        public T executaConsulta<T>(string metodo, T Envio)
        {
            try
            {
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                // For example, with metodo GetConfiguracao the post goes to EnderecoAPI +
                // /Api/Fiscal/api/fiscal/sat/GetConfiguracao.
                string rota = Parametros.EnderecoAPI + "/Api/Fiscal/api/fiscal/sat/" + metodo;
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                System.Net.Http.HttpContent content = CreateHttpRequestMessage(Envio);
                // Result blocks the calling thread until the reply arrives.
                var response = client.PostAsync(rota, content).Result;
                if (response.IsSuccessStatusCode)
                {
                    Envio = response.Content.ReadAsAsync<T>().Result;
                    response.EnsureSuccessStatusCode();
                    return Envio;
                }
                else
                {
                    // On 404 and 407 the failure is flagged in Parametros, a dialog is shown and
                    // the configuration form is opened. The request object is then returned
                    // unchanged, so the caller sees its own Retorno.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        Parametros.FalhaConexaoWebApi = true;
                        Parametros.MensagemFalhaConexaoWebApi = "O endereço de acesso ao Ixvinia Web pode não estar certo!" +
                            "\r\nVerifique: " + Parametros.EnderecoAPI +
                            "\r\n\r\nApós alterar o endereço no arquivo de parametros, reinicie o CentralSAT";
                        if (MessageBox.Show(Parametros.MensagemFalhaConexaoWebApi, "Atenção - Ixvinia WEB", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                        {
                            TelaPrincipal.Mostra(() => new FormConfiguracoes().ShowDialog());
                        }
                    }
                    else
                        if (response.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        Parametros.FalhaConexaoWebApi = true;
                        Parametros.MensagemFalhaConexaoWebApi = "Você não possui autorização para acessar o IXVINIA Web" +
                            "\r\n\r\nVerifique o Token de acesso e atualize nas configuraçãos do IXVINIA WEB" +
                            "\r\n\r\nToken: " + Parametros.TokenAcessoSAT +
                            "\r\n\r\nApós Cadastrar o Token correto no Ixvinia WEB, reinicie o CentralSAT";
                        if (MessageBox.Show(Parametros.MensagemFalhaConexaoWebApi, "Atenção - Ixvinia WEB", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                        {
                            TelaPrincipal.Mostra(() => new FormConfiguracoes().ShowDialog());
                        }
                    }
                    else
                        if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    {

                        // On 500 the body is read as T and its Retorno.Mensagem is shown; this
                        // member is bound at run time, so T must have it. EnsureSuccessStatusCode
                        // then throws, and that reaches the catch below.
                        Envio = response.Content.ReadAsAsync<T>().Result;
                        dynamic dynamicObj = Envio;
                        MessageBox.Show(dynamicObj.Retorno.Mensagem, "Atenção - Ixvinia WEB", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        response.EnsureSuccessStatusCode();
                    }
                    // Other non-success statuses also return the request object as it was sent,
                    // without a dialog.
                    return Envio;
                }
            }
            catch (Exception e)
            {
                this.log.write("Falha [FactoryAPI.executaConsulta]", e);
                // Callers see only this generic message; the underlying exception goes to the log.
                throw new Exception("Falha na comunicação com o serviço IxviniaWeb API, verifique se o serviço esta ativo e se o endereço de conexão esta correto");
            }
        }


        private System.Net.Http.HttpContent CreateHttpRequestMessage<T>(T data)
        {

            System.Net.Http.Headers.MediaTypeHeaderValue contentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            System.Net.Http.Formatting.JsonMediaTypeFormatter formatoJSON = new System.Net.Http.Formatting.JsonMediaTypeFormatter();
            return new System.Net.Http.ObjectContent<T>(data, formatoJSON, contentType);
        }

        public bool executaConsulta0(string metodo)
        {
            falhou = false;
            bool ret = false;
            try
            {
                WebResponse webResponse = null;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Parametros.EnderecoAPI + metodo);
                request.Method = "POST";
                // The token is added last. If a caller already added a Token field, the dictionary
                // Add throws, and that sets falhou.
                AddParametros("Token", Parametros.TokenAcessoSAT);
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                webResponse = request.GetResponse();

                MemoryStream memStr = new MemoryStream();
                if (webResponse != null)
                {
                    Stream resStream = webResponse.GetResponseStream();
                    int unidmax = 1024;
                    byte[] local = new byte[unidmax];
                    int run = 0;
                    int total = 0;
                    // Reads in chunks of up to 1024 bytes into the start of the buffer and appends
                    // each chunk to memStr; a read that throws counts as end of data.
                    while (unidmax > 0)
                    {
                        int Length2;
                        try
                        {
                            Length2 = resStream.Read(local, run, unidmax);
                        }
                        catch (Exception)
                        {
                            Length2 = 0;
                        }

                        if (Length2 <= 0)
                            break;
                        total += Length2;
                        memStr.Write(local, 0, Length2);
                    }

                    // Copies exactly total bytes into a stream of that capacity, so the decoded
                    // text carries no trailing bytes from memStr's larger buffer.
                    MemoryStream dadosFinais = new MemoryStream(total);
                    dadosFinais.Write(memStr.GetBuffer(), 0, total);
                    byte[] retorno = dadosFinais.GetBuffer();
                    Resposta = System.Text.Encoding.UTF8.GetString(retorno);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                this.falhou = true;
                log.write("FALHA [FactoryAPI.executaConsulta]: ", ex);
            }
            // Runs on success and failure alike, so fields never carry over into the next call;
            // postData itself is rebuilt only by the next AddParametros.
            limpaParametros();
            return ret;
        }

        public void AddParametros(string chave, string valor)
        {
            // Each call re-encodes the whole collection, e.g. adding a=1 then b=2 gives postData
            // a=1&b=2.
            outgoingQueryString.Add(chave, valor);
            postData = outgoingQueryString.ToString();
            param.Add(chave, valor);
        }

        public void limpaParametros()
        {
            outgoingQueryString.Clear();
            param.Clear();
        }

        public string getResposta()
        {
            // Not cleared when a call fails, so check the result of executaConsulta0 or falhou
            // before reading it.
            return Resposta;
        }
    }
}
