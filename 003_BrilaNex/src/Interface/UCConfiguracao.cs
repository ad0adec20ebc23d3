/*
 * Settings screen hosted in FormBrilaNex: it shows the embedded SAT panel and leads either back
 * home or to the per-user printer screen, each time by asking the parent form to swap screens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrilaNex.Interface
{
    /// <summary>
    /// Settings screen: the SAT network panel and the way to the printer of each user.
    /// </summary>
    public class UCConfiguracao : UserControl
    {
        private Panel panel1;
        private Button btnVoltar;
        private PictureBox pictureBox1;
        private Label lbTitulo;
        private UCConfiguracaoSAT ucConfiguracaoSAT;
        private Button btnImpressoraUsuario;

        public UCConfiguracao()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Goes back through MostraPrincipal, which builds a fresh home screen and so reloads its
        /// coupon list.
        /// </summary>
        private void btnVoltar_Click(object sender, EventArgs e)
        {
            ((FormBrilaNex)this.Parent).MostraPrincipal();
        }

        private void btnImpressoraUsuario_Click(object sender, EventArgs e)
        {
            ((FormBrilaNex)this.Parent).MostraTela(new UCImpressoraUsuario());
        }

        private void InitializeComponent()
        {
            panel1 = new Panel();
            btnVoltar = new Button();
            pictureBox1 = new PictureBox();
            lbTitulo = new Label();
            ucConfiguracaoSAT = new UCConfiguracaoSAT();
            btnImpressoraUsuario = new Button();
            // 
            // panel1
            // 
            panel1.BackColor = Color.RoyalBlue;
            panel1.Controls.Add(btnVoltar);
            panel1.Controls.Add(pictureBox1);
            panel1.Controls.Add(lbTitulo);
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(740, 46);
            // 
            // btnVoltar
            // 
            btnVoltar.FlatAppearance.BorderSize = 0;
            btnVoltar.FlatStyle = FlatStyle.Flat;
            btnVoltar.Image = Properties.Resources.arrow_left_green1;
            btnVoltar.Location = new Point(694, 7);
            btnVoltar.Name = "btnVoltar";
            btnVoltar.Size = new Size(40, 33);
            btnVoltar.UseVisualStyleBackColor = true;
            btnVoltar.Click += new EventHandler(btnVoltar_Click);
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.printer_add;
            pictureBox1.Location = new Point(9, 4);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(34, 38);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // lbTitulo
            // 
            lbTitulo.AutoSize = true;
            lbTitulo.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lbTitulo.ForeColor = Color.White;
            lbTitulo.Location = new Point(42, 11);
            lbTitulo.Name = "lbTitulo";
            lbTitulo.Text = "Configurações";
            // 
            // ucConfiguracaoSAT
            // 
            ucConfiguracaoSAT.Location = new Point(3, 50);
            ucConfiguracaoSAT.Name = "ucConfiguracaoSAT";
            // 
            // btnImpressoraUsuario
            // 
            btnImpressoraUsuario.BackColor = SystemColors.GradientActiveCaption;
            btnImpressoraUsuario.Location = new Point(470, 60);
            btnImpressoraUsuario.Name = "btnImpressoraUsuario";
            btnImpressoraUsuario.Size = new Size(200, 40);
            btnImpressoraUsuario.Text = "Impressora por Usuário";
            btnImpressoraUsuario.UseVisualStyleBackColor = false;
            btnImpressoraUsuario.Click += new EventHandler(btnImpressoraUsuario_Click);
            // 
            // UCConfiguracao
            // 
            Controls.Add(btnImpressoraUsuario);
            Controls.Add(ucConfiguracaoSAT);
            Controls.Add(panel1);
            Name = "UCConfiguracao";
            Size = new Size(740, 412);
        }
    }
}
