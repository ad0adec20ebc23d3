using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CentralSAT.Suporte
{
    /// <summary>
    /// Appends timestamped lines to a log file. Several instances, on several threads, may write
    /// to the same file: each write goes to the current end of the file under a lock per path.
    /// </summary>
    public class LogFile
    {
        private static readonly Dictionary<string, object> travas = new Dictionary<string, object>();
        private readonly string caminho;
        private readonly object trava;
        private FileStream arquivo;

        public LogFile(string caminho)
        {
            this.caminho = Path.GetFullPath(caminho);
            lock (travas)
            {
                if (!travas.TryGetValue(this.caminho, out trava))
                    travas[this.caminho] = trava = new object();
            }
        }

        public void write(string mensagem)
        {
            lock (trava)
            {
                if (arquivo == null)
                {
                    string pasta = Path.GetDirectoryName(caminho);
                    if (!Directory.Exists(pasta))
                        Directory.CreateDirectory(pasta);
                    arquivo = new FileStream(caminho, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                }
                byte[] linha = Encoding.UTF8.GetBytes(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + mensagem + Environment.NewLine);
                arquivo.Seek(0, SeekOrigin.End);
                arquivo.Write(linha, 0, linha.Length);
                arquivo.Flush();
            }
        }

        public void write(string mensagem, Exception ex)
        {
            write(mensagem + " " + ex);
        }

        public void fechar()
        {
            lock (trava)
            {
                if (arquivo != null)
                    arquivo.Dispose();
                arquivo = null;
            }
        }

        /// <summary>
        /// Empties the file for every instance that writes to it.
        /// </summary>
        public void limparLog()
        {
            lock (trava)
            {
                if (File.Exists(caminho))
                    using (var f = new FileStream(caminho, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                        f.SetLength(0);
            }
        }
    }
}
