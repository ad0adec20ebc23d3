/*
 * Keeps every setting in static fields, so any code reads them without an instance. Constructing
 * Parametros rereads the file into those fields, and Linhas writes them back out as lines in the
 * same format. Fields missing from the file keep their defaults or their last loaded values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CentralSAT.Suporte
{
    /// <summary>
    /// Settings of the program. The constructor loads them from the file Parametros.ini beside
    /// the program (one "Chave=Valor" per line); FormConfiguracoes edits that file.
    /// </summary>
    public class Parametros
    {
        /// <summary>
        /// Resolved against the program's base directory rather than the current directory, so the
        /// file is found wherever the process is started from.
        /// </summary>
        public static string Arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Parametros.ini");

        // Loaded from the database (SatConfiguracoes 'SAT') by ObGestor.inicializar.
        public static dynamic ConfiguracaoSAT;

        public static int TipoSistema = 1;
        public static int TipoBanco = (int)DataBaseEnum.TipoBancoDados.MSSQL;
        public static string EnderecoBanco = "127.0.0.1";
        public static string InicialBanco = "";
        public static string UsuarioBanco = "";
        public static string SenhaBanco = "";
        public static int MaxTentativasBanco = 3;
        public static string EnderecoAPI = "";
        public static string TokenAcessoSAT = "";
        public static int IdEmpresa = 1;
        public static string EnderecoLog = "CentralSAT.log";
        public static string ModeloImpressao = "";
        public static bool IsDesenvolvimento;
        public static bool DetalheCondPagamento;
        public static bool DetalheCliente;
        public static bool ForcaAdicaoIPI;
        public static string ObservacaoFixa = "";

        // Runtime only.
        public static bool FalhaConexaoWebApi;
        /// <summary>
        /// Neither runtime field appears in Linhas, so saving the settings never writes them to the
        /// file.
        /// </summary>
        public static string MensagemFalhaConexaoWebApi = "";

        public Parametros()
        {
            if (!File.Exists(Arquivo))
                return;
            // Lines are applied in order, so a key that appears twice takes its last value.
            foreach (string linha in File.ReadAllLines(Arquivo, Encoding.UTF8))
            {
                int i = linha.IndexOf('=');
                // Skips lines with no '=' or that start with one (i <= 0), and lines whose first
                // non-blank character is '#'.
                if (i <= 0 || linha.TrimStart().StartsWith("#"))
                    continue;
                string valor = linha.Substring(i + 1).Trim();
                // Keys are compared exactly after trimming, case-sensitive; unknown keys fall
                // through the switch and are ignored.
                switch (linha.Substring(0, i).Trim())
                {
                    // A number or boolean that Convert cannot read throws FormatException out of
                    // the constructor, and settings from earlier lines stay changed.
                    // Convert.ToBoolean accepts "True" or "false" in any case.
                    case "TipoSistema": TipoSistema = Convert.ToInt32(valor); break;
                    case "TipoBanco": TipoBanco = Convert.ToInt32(valor); break;
                    case "EnderecoBanco": EnderecoBanco = valor; break;
                    case "InicialBanco": InicialBanco = valor; break;
                    case "UsuarioBanco": UsuarioBanco = valor; break;
                    case "SenhaBanco": SenhaBanco = valor; break;
                    case "MaxTentativasBanco": MaxTentativasBanco = Convert.ToInt32(valor); break;
                    case "EnderecoAPI": EnderecoAPI = valor; break;
                    case "TokenAcessoSAT": TokenAcessoSAT = valor; break;
                    case "IdEmpresa": IdEmpresa = Convert.ToInt32(valor); break;
                    case "EnderecoLog": EnderecoLog = valor; break;
                    case "ModeloImpressao": ModeloImpressao = valor; break;
                    case "IsDesenvolvimento": IsDesenvolvimento = Convert.ToBoolean(valor); break;
                    case "DetalheCondPagamento": DetalheCondPagamento = Convert.ToBoolean(valor); break;
                    case "DetalheCliente": DetalheCliente = Convert.ToBoolean(valor); break;
                    case "ForcaAdicaoIPI": ForcaAdicaoIPI = Convert.ToBoolean(valor); break;
                    case "ObservacaoFixa": ObservacaoFixa = valor; break;
                }
            }
        }

        public static bool isWebApi()
        {
            // TipoSistema 2 selects the web API mode; any other value, including the default 1,
            // does not.
            return TipoSistema == 2;
        }

        /// <summary>
        /// The settings as the lines of the file.
        /// </summary>
        public static List<string> Linhas()
        {
            // Booleans come out as "True"/"False" and numbers through ToString, and the
            // constructor reads both back, so saving and then reloading keeps the values.
            return new List<string>
            {
                "TipoSistema=" + TipoSistema,
                "TipoBanco=" + TipoBanco,
                "EnderecoBanco=" + EnderecoBanco,
                "InicialBanco=" + InicialBanco,
                "UsuarioBanco=" + UsuarioBanco,
                "SenhaBanco=" + SenhaBanco,
                "MaxTentativasBanco=" + MaxTentativasBanco,
                "EnderecoAPI=" + EnderecoAPI,
                "TokenAcessoSAT=" + TokenAcessoSAT,
                "IdEmpresa=" + IdEmpresa,
                "EnderecoLog=" + EnderecoLog,
                "ModeloImpressao=" + ModeloImpressao,
                "IsDesenvolvimento=" + IsDesenvolvimento,
                "DetalheCondPagamento=" + DetalheCondPagamento,
                "DetalheCliente=" + DetalheCliente,
                "ForcaAdicaoIPI=" + ForcaAdicaoIPI,
                "ObservacaoFixa=" + ObservacaoFixa
            };
        }
    }
}
