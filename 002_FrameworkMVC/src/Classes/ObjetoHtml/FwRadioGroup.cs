/*
 * Builds the markup for a radio button group from a dictionary, writing one input per entry in
 * enumeration order. The key becomes the value attribute and the entry's value becomes the
 * caption. Only the first input is marked checked. The finished text becomes this instance's
 * template, and every input shares @id as both name and id.
 */
using System.Collections.Generic;
using System.Text;

namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwRadioGroup : ObjetoHtml
    {
        /// <summary>
        /// An empty dictionary skips the loop and leaves the template HTML as an empty string.
        /// </summary>
        public FwRadioGroup(string id, Dictionary<string, string> valores, TipoRadioGroup tipoRadioGroup)
        {
            StringBuilder tags = new StringBuilder();
            // flagPrimeiro is true only on the first pass, because it is cleared at the end of
            // every iteration.
            bool flagPrimeiro = true;
            foreach (KeyValuePair<string, string> opcao in valores)
            {

                // In horizontal layout, every option ends with two non-breaking spaces, so the
                // options sit side by side.
                if (tipoRadioGroup == TipoRadioGroup.Horizontal)
                {
                    if(flagPrimeiro)
                        tags.AppendLine("<input type='radio' name='@id' id='@id' value='" + opcao.Key + "' checked>" + opcao.Value + "&nbsp;&nbsp;");
                    else
                        tags.AppendLine("<input type='radio' name='@id' id='@id' value='" + opcao.Key + "'>" + opcao.Value + "&nbsp;&nbsp;");
                }
                else
                {
                    // In vertical layout, every option after the first is preceded by <br />. For
                    // entries A and B this gives A's checked input, then a line break and B's
                    // input, with no break before A.
                    if(flagPrimeiro)
                        tags.AppendLine("<input type='radio' name='@id' id='@id' value='" + opcao.Key + "' checked>" + opcao.Value);
                    else
                        tags.AppendLine("<br /><input type='radio' name='@id' id='@id' value='" + opcao.Key + "'>" + opcao.Value);
                }
                // Cleared after each option so that checked and the vertical break logic treat
                // only the first entry specially.
                flagPrimeiro = false;
            }
            // The template is created after the loop because its Html is the finished markup for
            // the whole group.
            this.TipoObjetoHtml = new TipoObjetoHtml
                                  {
                                      Id = "RadioGroup",
                                      Descricao = "RadioGroup",
                                      Html = tags.ToString(),
                                      TagHtml = "radio",
                                      FlagObjetoSistema = false,
                                      FlagSuportaCampos = false
                                  };
            this.IdObjeto = id;
            this.IdHtml = id;
        }
    }
}
