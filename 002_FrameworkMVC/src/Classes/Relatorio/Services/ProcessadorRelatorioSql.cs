/*
 * Expands a SQL template by replacing markers with rule text and parameter values. Analisar first
 * drops blank lines and lines beginning with ";", then keeps replacing %rule% markers with the
 * text of the matching RegraRelatorio until none remain. After that it replaces [field] markers
 * with parameter values and {field} markers with SQL built by GeradorSqlParametro, again until
 * neither kind is found. Lines prefixed with "#" that hold a marker survive only when the
 * replacement is non-empty, and setting ApenasXsd before Analisar produces a metadata-only query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FrameworkMVC.Classes.Relatorio.ValueObjects;

namespace FrameworkMVC.Classes.Relatorio.Services
{
    public class ProcessadorRelatorioSql
    {
        /// <summary>
        /// Opening and closing rule markers are both "%", so the lazy regex pairs percent signs in
        /// order: in "%A% and %B%" it matches "%A%" and then "%B%".
        /// </summary>
        const string ctComentario = ";";
        const string ctAbreRegra = "%";
        const string ctFechaRegra = "%";
        const string ctAbreCampo = "[";
        const string ctFechaCampo = "]";
        const string ctAbreSqlCampo = "{";
        const string ctFechaSqlCampo = "}";
        const string ctLinhaCondicional = "#";
        const string ctAbreCondicaoRegra = "$SE";
        const string ctFechaCondicaoRegra = ":";

        readonly List<RegraRelatorio> _regras;
        readonly IList<ParametroRelatorio> _listaParametros;
        readonly string _sqlInput;

        /// <summary>
        /// Set after construction and before Analisar: when true, [field] markers become the
        /// literal null, {field} parameters are reduced to a single equality, and the result is
        /// wrapped in SET FMTONLY.
        /// </summary>
        public bool ApenasXsd;

        public ProcessadorRelatorioSql(List<RegraRelatorio> regras, IList<ParametroRelatorio> listaParametros, string sqlInput)
        {
            _regras = regras;
            _listaParametros = listaParametros;
            _sqlInput = sqlInput;

            ApenasXsd = false;
        }

        public string Analisar()
        {
            var sbDestino = new StringBuilder();
            sbDestino.Clear();
            MontaLinhasValidas(_sqlInput, sbDestino);

            AnalisarLinhas(sbDestino);

            string strRetorno = sbDestino.ToString();
            if (ApenasXsd)
            {
                // FMTONLY ON makes SQL Server return only result-set metadata without rows; the
                // trailing OFF restores normal execution.
                strRetorno = "SET FMTONLY ON; " + strRetorno + " SET FMTONLY OFF;";
            }
            return strRetorno;
        }

        void AnalisarLinhas(StringBuilder sbDestino)
        {
            bool flagRefazLoop = true;
            bool flagRefazLoopRegra = true;
            Match matchRegra;
            // Each pass re-reads the whole text, because a rule's expansion may contain new %rule%
            // markers; the loop stops only after a pass finds none.
            while (flagRefazLoopRegra)
            {
                flagRefazLoopRegra = false;
                matchRegra = GetRegexRegra(sbDestino.ToString());
                if (matchRegra.Success)
                {
                    flagRefazLoopRegra = true;
                    MontaRegras(sbDestino, matchRegra);
                }
            }

            Match matchCampoValor, matchCampoSql;
            // Rules are expanded first so fields inside their text are substituted too; both field
            // kinds are tried on each pass and the loop ends only when a pass finds neither.
            while (flagRefazLoop)
            {
                flagRefazLoop = false;
                matchCampoValor = GetRegexCampoValor(sbDestino.ToString());
                if (matchCampoValor.Success)
                {
                    flagRefazLoop = true;
                    MontaCampos(sbDestino, matchCampoValor, true, ParametroRelatorio.CampoTipoEnum.Campo);
                }

                matchCampoSql = GetRegexCampoSql(sbDestino.ToString());
                if (matchCampoSql.Success)
                {
                    flagRefazLoop = true;
                    MontaCampos(sbDestino, matchCampoSql, false, ParametroRelatorio.CampoTipoEnum.Sql);
                }
            }

            var strNovoSql = new StringBuilder();
            var arraySql = sbDestino.ToString().Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            for (int position = 0; position < arraySql.Count(); position++)
            {
                var linhaASerAuditada = arraySql[position].TrimStart(' ');
                if (!String.IsNullOrEmpty(linhaASerAuditada) && !linhaASerAuditada.StartsWith(ctComentario))
                {
                    strNovoSql.AppendLine(arraySql[position]);
                }

            }
        }

        Match GetRegexRegra(string strPesquisa)
        {
            // The delimiter is backslash-escaped because "[" and "{" are regex metacharacters; "."
            // does not match a line break, so a marker must open and close on one line.
            var strExpression = string.Format(@"\{0}(.*?)\{1}", ctAbreRegra, ctFechaRegra);
            return Regex.Match(strPesquisa, strExpression, RegexOptions.IgnoreCase);
        }

        Match GetRegexCampoValor(string strPesquisa)
        {
            var strExpression = string.Format(@"\{0}(.*?)\{1}", ctAbreCampo, ctFechaCampo);
            return Regex.Match(strPesquisa, strExpression, RegexOptions.IgnoreCase);
        }

        Match GetRegexCampoSql(string strPesquisa)
        {
            var strExpression = string.Format(@"\{0}(.*?)\{1}", ctAbreSqlCampo, ctFechaSqlCampo);
            return Regex.Match(strPesquisa, strExpression, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Only spaces are trimmed before testing, so a tab-indented ";" line is kept; kept lines
        /// are re-emitted with AppendLine, which ends each with Environment.NewLine. Null or empty
        /// input appends nothing.
        /// </summary>
        void MontaLinhasValidas(string strOriginal, StringBuilder sbDestino)
        {
            if (string.IsNullOrEmpty(strOriginal)) return;
            string[] arraySql = strOriginal.Split(new[]{"\r\n","\n","\r"}, StringSplitOptions.None);
            
            for(int position=0; position < arraySql.Count(); position++)
            {
                var linhaASerAuditada = arraySql[position].TrimStart(' ');
                if (!String.IsNullOrEmpty(linhaASerAuditada) && !linhaASerAuditada.StartsWith(ctComentario))
                {
                    sbDestino.AppendLine(arraySql[position]);
                }
                
            }
        }

        /// <summary>
        /// Walks this match and its successors in the text as it stood when matched.
        /// StringBuilder.Replace swaps every occurrence of the marker text, so a repeated marker is
        /// filled on its first match and later identical matches find nothing left.
        /// </summary>
        void MontaCampos(StringBuilder sbDestino, Match matchCampos, bool flagRetornaValor, ParametroRelatorio.CampoTipoEnum campoTipo)
        {
            for (var match = matchCampos; match.Success; match = match.NextMatch())
            {
                var nomeCampo = match.Groups[0].Value.Trim();
                nomeCampo = nomeCampo.Replace(ctAbreCampo, "").Replace(ctFechaCampo, "");
                nomeCampo = nomeCampo.Replace(ctAbreSqlCampo, "").Replace(ctFechaSqlCampo, "");

                //verifica se não tem indice
                var indice = string.Empty;
                // A colon after the first character starts an index, of which only one character
                // is kept: "[DATA:1]" gives name "DATA" and index "1", and "[DATA:12]" also gives
                // index "1".
                var posicaoDoisPontos = nomeCampo.IndexOf(":");
                if (posicaoDoisPontos > 0)
                {
                    indice = nomeCampo.Substring(posicaoDoisPontos + 1, 1);
                    nomeCampo = nomeCampo.Substring(0, posicaoDoisPontos);
                }

                // Matches the trimmed IdParametro, ignoring case under the invariant culture;
                // FirstOrDefault yields null when no parameter has that id.
                var parametroRelatorio = _listaParametros.FirstOrDefault(x => x.IdParametro.Trim().Equals(nomeCampo, StringComparison.InvariantCultureIgnoreCase));
                if (flagRetornaValor)
                {
                    string strValor;
                    if (ApenasXsd) strValor = "null";
                    else
                    {                        
                        if (!string.IsNullOrEmpty(indice))
                        {
                            strValor = parametroRelatorio.GetValorParametroListaBetweenSql(indice);
                        }
                        else
                        {
                            strValor = parametroRelatorio.GetValorParametroUnicoSql();
                        }

                        if (campoTipo == ParametroRelatorio.CampoTipoEnum.Sql) strValor = "'" + strValor + "'";
                    }
                        
                    // Must run before the Replace, because TratarLinhaCondicional finds
                    // conditional lines by the marker text that the Replace removes.
                    TratarLinhaCondicional(sbDestino, match.Groups[0].Value, strValor); 
                    sbDestino.Replace(match.Groups[0].Value, strValor);                        
                }
                else
                {
                    if (ApenasXsd)
                    {
                        // Overwrites ListaValores on the parameter object taken from the caller's
                        // list, so that object still holds a single Igual entry after Analisar
                        // returns.
                        parametroRelatorio.ListaValores = new List<ParametroRelatorio.CampoValores>();
                        parametroRelatorio.ListaValores.Add(new ParametroRelatorio.CampoValores { TipoComparacao = ParametroRelatorio.TipoComparacaoEnum.Igual });
                    }
                    var strValor = new GeradorSqlParametro(parametroRelatorio).GeraStringSql(); 
                    TratarLinhaCondicional(sbDestino, match.Groups[0].Value, strValor);
                    

                    sbDestino.Replace(match.Groups[0].Value, strValor);                    
                }
            }
        }

        /// <summary>
        /// Splits on "\n" and turns each "\r" into a space. A line that starts with "#" after
        /// leading spaces and contains the marker is dropped when novoValor is null or empty, or
        /// else kept with every "#" removed, so "  # AND X = [X]" becomes "   AND X = [X]" before
        /// the caller substitutes. The builder is rewritten in place so the caller's reference sees
        /// the result.
        /// </summary>
        void TratarLinhaCondicional(StringBuilder sbOrigem, string valorAnterior, string novoValor)
        {
            var sbFinal = new StringBuilder();
            var strOriginal = sbOrigem.ToString();
            var listaLinhas = strOriginal.Split('\n').ToArray();
            foreach (var linha in listaLinhas)
            {
                var strLinhaSemNovaLinha = linha.Replace('\r',' ');
                var linhaTrimStart = linha.TrimStart(' ');
                if (linhaTrimStart.StartsWith(ctLinhaCondicional) && linhaTrimStart.Contains(valorAnterior))
                {
                    if (String.IsNullOrEmpty(novoValor))
                    {

                    }
                    else
                    {
                        sbFinal.AppendLine(strLinhaSemNovaLinha.Replace(ctLinhaCondicional, string.Empty));
                    }
                }
                else
                {
                    sbFinal.AppendLine(strLinhaSemNovaLinha);
                }
            }
            sbOrigem.Clear();
            sbOrigem.Append(sbFinal);
        }

        void MontaRegras(StringBuilder sbDestino, Match matchRegras)
        {
            var sbRegraMontada = new StringBuilder();
            for (var match = matchRegras; match.Success; match = match.NextMatch())
            {
                sbRegraMontada.Clear();
                string nomeRegra = match.Groups[0].Value.Replace(ctAbreRegra, "").Replace(ctFechaRegra, "");
                RegraRelatorio regraRelatorio = LocalizaRegraHierarquicamente(nomeRegra);
                // The rule writes its expansion into the buffer using the report parameters;
                // MontaLinhasValidas then drops its blank and ";" lines before the text replaces
                // every occurrence of the marker.
                regraRelatorio.SetResultado(sbRegraMontada, _listaParametros);
                string strRegraMontada = sbRegraMontada.ToString();
                sbRegraMontada.Clear();
                MontaLinhasValidas(strRegraMontada, sbRegraMontada);
                sbDestino.Replace(match.Groups[0].Value, sbRegraMontada.ToString());
            }
        }

        /// <summary>
        /// Asks each top-level rule in list order to locate the name and returns the first non-null
        /// result; if none does, including when the list is empty, an Exception naming the rule is
        /// thrown.
        /// </summary>
        RegraRelatorio LocalizaRegraHierarquicamente(string nomeRegra)
        {
            foreach (var regraRelatorio in _regras)
            {
                var regraProcurada = regraRelatorio.LocalizaRegra(nomeRegra);
                if (regraProcurada != null) return regraProcurada;
            }
            throw new Exception(@"Não foi localizada nenhuma regra com o nome: " + nomeRegra);
        }


    }
}
