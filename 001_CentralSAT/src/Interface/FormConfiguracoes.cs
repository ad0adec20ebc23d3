/*
 * Builds a two-column grid with one label and one text box for each line of Parametros.Linhas, so
 * the fields show the values now held in memory rather than rereading the file. Saving joins each
 * key with its trimmed text, overwrites Parametros.Arquivo and reloads the static settings from
 * it. On any error the window stays open.
 */
using CentralSAT.Suporte;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CentralSAT.Interface
{
    /// <summary>
    /// Edits the settings file (Parametros.Arquivo): one field per setting. Saving writes the
    /// file and loads it again.
    /// </summary>
    public class FormConfiguracoes : Form
    {
        /// <summary>
        /// Keeps each key with its text box in the order of Parametros.Linhas, which is also the
        /// order the file is written back in.
        /// </summary>
        private readonly List<KeyValuePair<string, TextBox>> campos = new List<KeyValuePair<string, TextBox>>();

        public FormConfiguracoes()
        {
            Text = "Configurações - Central SAT";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var tabela = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(8) };
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (string linha in Parametros.Linhas())
            {
                int i = linha.IndexOf('=');
                // Every line of Linhas has an '=' after a key that contains none, so the first '='
                // splits key from value, and a value that itself contains '=' is kept whole.
                var txt = new TextBox { Name = "txt" + linha.Substring(0, i), Text = linha.Substring(i + 1), Dock = DockStyle.Fill };
                tabela.Controls.Add(new Label { Text = linha.Substring(0, i), AutoSize = true, Anchor = AnchorStyles.Left });
                tabela.Controls.Add(txt);
                campos.Add(new KeyValuePair<string, TextBox>(linha.Substring(0, i), txt));
            }

            var btnSalvar = new Button { Name = "btnSalvar", Text = "Salvar", Width = 90 };
            var btnCancelar = new Button { Text = "Cancelar", Width = 90, DialogResult = DialogResult.Cancel };
            btnSalvar.Click += btnSalvar_Click;
            var botoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            botoes.Controls.Add(btnCancelar);
            // With the right-to-left flow the first control added sits rightmost: Cancelar on the
            // right, Salvar to its left.
            botoes.Controls.Add(btnSalvar);

            Controls.Add(tabela);
            Controls.Add(botoes);
            CancelButton = btnCancelar;
            // The height fits the rows: 36 for the button strip, 16 for padding and 27 per field;
            // with the 17 lines of Linhas, 36 + 16 + 17 × 27 = 511.
            ClientSize = new Size(480, 36 + 16 + campos.Count * 27);
        }

        private void btnSalvar_Click(object sender, EventArgs e)
        {
            var linhas = new List<string>();
            foreach (var campo in campos)
                linhas.Add(campo.Key + "=" + campo.Value.Text.Trim());
            try
            {
                File.WriteAllLines(Parametros.Arquivo, linhas, Encoding.UTF8);
                // The new instance is dropped; its constructor rereads the file just written into
                // the static fields.
                new Parametros();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível salvar as configurações:\r\n" + ex.Message, "Central SAT", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            MessageBox.Show("Configurações salvas. Reinicie o CentralSAT para aplicá-las em todas as rotinas.", "Central SAT", MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
        }
    }
}
