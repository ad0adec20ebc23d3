/*
 * Expands conditional rule blocks inside a report text and renders a rule as a clickable list
 * item. SetResultado copies plain lines to the output and collects each block from a line opening
 * with "$SE " to one opening with "$FIMSE". TratarRegra flattens that block and resolves it, using
 * the regex helpers to cut out conditions and actions. AnalisarCondicao evaluates each condition
 * against the single-valued parameters. The first branch whose condition holds supplies the text
 * that replaces the whole block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExpressionEvaluator;
using System.Text.RegularExpressions;
using System.Web;

namespace FrameworkMVC.Classes.Relatorio.ValueObjects {
    public class RegraRelatorio {
        //Constantes
        private const string ctAbreRegra = "$SE ";
        private const string ctInicioCondicaoSenaoSe = "SENAOSE";
        private const string ctInicioCondicaoSenao = "$SENAO:";
        private const string ctInicioAcaoRegra = ":";
        private const string ctFimAcaoRegra = "$";
        private const string ctFechaRegra = "$FIMSE";
        //---
        private string idRegra;
        private string descricao;

        public string IdRegra { get => idRegra; set => idRegra = value; }
        public string Descricao { get => descricao; set => descricao = value; }

        /// <summary>
        /// Builds one &lt;li&gt; whose click calls getManutencaoRegra with the rule id; only
        /// IdRegra is used, Descricao is not rendered.
        /// </summary>
        public static string RenderizaRegra(RegraRelatorio regraRelatorio) {
            StringBuilder strDescricao = new StringBuilder();
            string idRegraHtml = HttpUtility.HtmlEncode(regraRelatorio.IdRegra);
            // The id sits inside a JavaScript string inside an HTML attribute, so it is
            // JavaScript-escaped first and HTML-encoded last, matching the order in which the
            // browser decodes them.
            string idRegraScript = HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(regraRelatorio.IdRegra));
            strDescricao.AppendLine("<li class='regraCondicao' onclick='getManutencaoRegra(\"" + idRegraScript + "\");event.stopImmediatePropagation();' rel='" + idRegraHtml + "' style='cursor: pointer; padding-top: 3px;'><img src='../../img/icons/basic/edit.png' style='float: left;'/>&nbsp;&nbsp;<span rel='" + idRegraHtml + "'>" + idRegraHtml + "</span></li>");
            return strDescricao.ToString();
        }
        /******************************************/
        /* Processamento da regra */
        /******************************************/
        public RegraRelatorio LocalizaRegra(string nomeRegra) {
            // The match trims both sides and ignores case under the current culture, so " Regra1 "
            // finds "REGRA1"; a mismatch yields null, and a null IdRegra or nomeRegra throws
            // NullReferenceException.
            if (IdRegra.Trim().Equals(nomeRegra.Trim(), StringComparison.CurrentCultureIgnoreCase))
                return this;
            else
                return null;
        }
        //Analisa a condição
        private bool AnalisarCondicao(IList<ParametroRelatorio> listaParametros, string condicao) {
            bool retorno;
            try {
                CompiledExpression<bool> exp = new CompiledExpression<bool>(condicao);
                // Only parameters flagged as single-valued are registered, each under its
                // IdParametro with its single value.
                foreach (ParametroRelatorio param in listaParametros.Where(x => x.FlagValorUnico)) {
                    exp.RegisterType(param.IdParametro, param.GetValorParametroUnico());
                }
                exp.Parse();
                exp.Compile();
                retorno = exp.Eval();
            }
            catch (Exception) {
                retorno = false;
            }

            return retorno;
        }

        public void SetResultado(StringBuilder sbDestino, IList<ParametroRelatorio> listaParametros) {
            // Both Windows and Unix line endings are split, so each source line is examined once;
            // empty lines are kept.
            string[] arrayDesc = Descricao.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            bool regraEncontrada = false;
            StringBuilder regraEncontradaStr = new StringBuilder();

            for (int i = 0; i < arrayDesc.Count(); i++) {
                // Leading spaces are trimmed only to detect markers; the untrimmed line is what
                // gets copied or collected.
                string linha = arrayDesc[i].TrimStart(' ');

                // This line and every following line up to "$FIMSE" are collected instead of
                // written; a block never closed by "$FIMSE" is not written at all.
                if (linha.StartsWith(ctAbreRegra)) {
                    regraEncontrada = true;
                    regraEncontradaStr.AppendLine(arrayDesc[i]);
                }
                else if (linha.StartsWith(ctFechaRegra)) {
                    regraEncontradaStr.AppendLine(arrayDesc[i]);
                    regraEncontrada = false;
                    // The whole block, opening and closing lines included, becomes one output line
                    // holding the chosen action, or an empty line when no branch applies.
                    sbDestino.AppendLine(TratarRegra(regraEncontradaStr, listaParametros));
                    regraEncontradaStr.Clear();
                }
                else {
                    if (!regraEncontrada)
                        sbDestino.AppendLine(arrayDesc[i]);
                    else
                        regraEncontradaStr.AppendLine(arrayDesc[i]);
                }

            }

        }

        private string TratarRegra(StringBuilder regraEncontrada, IList<ParametroRelatorio> listaParametros) {
            // Tabs and line feeds are removed so each branch marker and its text can be matched on
            // a single line.
            string regraSemQuebras = regraEncontrada.ToString().Replace("\t", "").Replace("\n", "").Replace("\r\n", "");
            Match regexBlocoSe = GetRegexBlocoSe(regraSemQuebras);
            Match regexBlocoSenaoSe = GetRegexBlocoSenaoSe(regraSemQuebras);
            Match regexBlocoSenao = GetRegexBlocoSenao(regraSemQuebras);
            Match regexCondicaoBlocoSe;
            Match regexCondicaoBlocoSenaoSe;
            string condicao;
            bool resultado;

            // Branches are tried in the order SE, SENAOSE, SENAO; a false or failing condition, or
            // a missing action, drops through to the next kind.
            if (regexBlocoSe.Success) {
                regexCondicaoBlocoSe = GetRegexCondicaoSe(regexBlocoSe.Groups[0].Value);
                if (regexCondicaoBlocoSe.Success) {
                    // For "$SE A > 1:alto$" the condition match is "$SE A > 1:", which leaves "A >
                    // 1"; the lazy match stops at the first colon, so a condition cannot contain
                    // ":".
                    condicao = regexCondicaoBlocoSe.Groups[0].Value.Replace(ctAbreRegra, "").Replace(ctInicioAcaoRegra, "");
                    resultado = this.AnalisarCondicao(listaParametros, condicao);
                    if (resultado) {
                        Match regexAcao = GetRegexAcao(regexBlocoSe.Groups[0].Value);
                        if (regexAcao.Success) {
                            // Every ":" and "$" inside the captured action is removed, so ":alto$"
                            // becomes "alto".
                            return regexAcao.Groups[0].Value.Replace(ctInicioAcaoRegra, "").Replace(ctFimAcaoRegra, "");
                        }
                    }
                }
            }

            if (regexBlocoSenaoSe.Success) {
                Match regexCondicaoBlocoSenao = GetRegexCondicaoSenaoSeAcao(regexBlocoSenaoSe.Groups[0].Value);
                if (regexCondicaoBlocoSenao.Success) {
                    // Each outer match is one SENAOSE condition-and-action segment ending at the
                    // next "$", visited left to right; the first segment whose condition holds
                    // returns its action.
                    while (regexCondicaoBlocoSenao.Success) {
                        regexCondicaoBlocoSenaoSe = GetRegexCondicaoSenaoSe(regexCondicaoBlocoSenao.Groups[0].Value);
                        if (regexCondicaoBlocoSenaoSe.Success) {
                            while (regexCondicaoBlocoSenaoSe.Success) {
                                condicao = regexCondicaoBlocoSenaoSe.Groups[0].Value.Replace(ctInicioCondicaoSenaoSe, "").Replace(ctInicioAcaoRegra, "");
                                resultado = this.AnalisarCondicao(listaParametros, condicao);
                                if (resultado) {
                                    // The action comes from the whole segment, whose first colon
                                    // ends the condition.
                                    Match regexAcaoCondicaoBlocoSenaoSe = GetRegexAcao(regexCondicaoBlocoSenao.Groups[0].Value);
                                    if (regexAcaoCondicaoBlocoSenaoSe.Success) {
                                        return regexAcaoCondicaoBlocoSenaoSe.Groups[0].Value.Replace(ctInicioAcaoRegra, "").Replace(ctFimAcaoRegra, "");
                                    }
                                }
                                regexCondicaoBlocoSenaoSe = regexCondicaoBlocoSenaoSe.NextMatch();
                            }
                        }
                        regexCondicaoBlocoSenao = regexCondicaoBlocoSenao.NextMatch();
                    }
                }
            }

            if (regexBlocoSenao.Success) {
                // The SENAO action is the text after the colon of "$SENAO:" up to the next "$".
                Match regexRamoSenao = GetRegexAcao(regexBlocoSenao.Groups[0].Value);
                if (regexRamoSenao.Success) {
                    return regexRamoSenao.Groups[0].Value.Replace(ctInicioAcaoRegra, "").Replace(ctFimAcaoRegra, "");
                }
            }

            // No branch applied, so the block yields an empty string.
            return "";
        }
        /* Seleciona o Bloco único de condição para SE */
        private Match GetRegexBlocoSe(string strPesquisa) {
            // Each helper lazily matches from the first start marker to the nearest end marker
            // after it, ignoring case.
            string pattern = string.Format(@"\{0}(.*?)\{1}", ctAbreRegra, ctFimAcaoRegra);
            return Regex.Match(strPesquisa, pattern, RegexOptions.IgnoreCase);
        }

        /* Seleciona o bloco da Regra para o bloco SENAOSE */
        private Match GetRegexBlocoSenaoSe(string strPesquisa) {
            string pattern = string.Format(@"\{0}(.*?)\{1}", ctInicioCondicaoSenaoSe, ctFechaRegra);
            return Regex.Match(strPesquisa, pattern, RegexOptions.IgnoreCase);
        }

        /* Seleciona o bloco da Regra para o bloco SENAO */
        private Match GetRegexBlocoSenao(string strPesquisa) {
            string pattern = string.Format(@"\{0}(.*?)\{1}", ctInicioCondicaoSenao, ctFechaRegra);
            return Regex.Match(strPesquisa, pattern, RegexOptions.IgnoreCase);
        }

        /* Seleciona a expressão da condição SE */
        private Match GetRegexCondicaoSe(string strPesquisa) {
            string pattern = string.Format(@"\{0}(.*?)\{1}", ctAbreRegra, ctInicioAcaoRegra);
            return Regex.Match(strPesquisa, pattern, RegexOptions.IgnoreCase);
        }
        /* Seleciona a expressão da condição SENAOSE */
        private Match GetRegexCondicaoSenaoSeAcao(string strPesquisa) {
            string pattern = string.Format(@"\{0}(.*?)\{1}", ctInicioCondicaoSenaoSe, ctFimAcaoRegra);
            return Regex.Match(strPesquisa, pattern, RegexOptions.IgnoreCase);
        }

        /* Seleciona parte da expressão da condição SENAOSE */
        private Match GetRegexCondicaoSenaoSe(string strPesquisa) {
            string pattern = string.Format(@"\{0}(.*?)\{1}", ctInicioCondicaoSenaoSe, ctInicioAcaoRegra);
            return Regex.Match(strPesquisa, pattern, RegexOptions.IgnoreCase);
        }

        /* Seleciona a ação da condição*/
        private Match GetRegexAcao(string strPesquisa) {
            // The action runs from the first colon to the nearest "$", so action text ends at its
            // first "$".
            string pattern = string.Format(@"\{0}(.*?)\{1}", ctInicioAcaoRegra, ctFimAcaoRegra);
            return Regex.Match(strPesquisa, pattern, RegexOptions.IgnoreCase);
        }
    }
}
