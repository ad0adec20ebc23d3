namespace BrilaNex.Interface
{
    partial class UCConfiguracaoSAT
    {
        /// <summary> 
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Designer de Componentes

        /// <summary> 
        /// Método necessário para suporte ao Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.cbInterface = new System.Windows.Forms.ComboBox();
            this.LbInterface = new System.Windows.Forms.Label();
            this.lbenderecoIP = new System.Windows.Forms.Label();
            this.mtxtIP = new System.Windows.Forms.MaskedTextBox();
            this.mtxtMascaraRede = new System.Windows.Forms.MaskedTextBox();
            this.lbMascaraRede = new System.Windows.Forms.Label();
            this.mtxtGateway = new System.Windows.Forms.MaskedTextBox();
            this.mtxtDNSPrimario = new System.Windows.Forms.MaskedTextBox();
            this.mtxtDNSSecundario = new System.Windows.Forms.MaskedTextBox();
            this.lbGateway = new System.Windows.Forms.Label();
            this.lbDnsPrimario = new System.Windows.Forms.Label();
            this.lbDnsSecundario = new System.Windows.Forms.Label();
            this.lbProxy = new System.Windows.Forms.Label();
            this.cbProxy = new System.Windows.Forms.ComboBox();
            this.mtxtIpProxy = new System.Windows.Forms.MaskedTextBox();
            this.lbIpProxy = new System.Windows.Forms.Label();
            this.mtxtPortaProxy = new System.Windows.Forms.MaskedTextBox();
            this.lbPortaProxy = new System.Windows.Forms.Label();
            this.txtUsuarioProxy = new System.Windows.Forms.TextBox();
            this.txtSenhaProxy = new System.Windows.Forms.TextBox();
            this.lbUsuarioProxy = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnEnviar = new System.Windows.Forms.Button();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.LbStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(298, 25);
            this.label1.TabIndex = 0;
            this.label1.Text = "Configuração de Rede SAT";
            // 
            // cbInterface
            // 
            this.cbInterface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbInterface.FormattingEnabled = true;
            this.cbInterface.Items.AddRange(new object[] {
            "DHCP",
            "IP FIXO"});
            this.cbInterface.Location = new System.Drawing.Point(103, 49);
            this.cbInterface.Name = "cbInterface";
            this.cbInterface.Size = new System.Drawing.Size(88, 21);
            this.cbInterface.TabIndex = 1;
            this.cbInterface.SelectedIndexChanged += new System.EventHandler(this.cbInterface_SelectedIndexChanged);
            // 
            // LbInterface
            // 
            this.LbInterface.AutoSize = true;
            this.LbInterface.Location = new System.Drawing.Point(45, 52);
            this.LbInterface.Name = "LbInterface";
            this.LbInterface.Size = new System.Drawing.Size(52, 13);
            this.LbInterface.TabIndex = 2;
            this.LbInterface.Text = "Interface:";
            // 
            // lbenderecoIP
            // 
            this.lbenderecoIP.AutoSize = true;
            this.lbenderecoIP.Location = new System.Drawing.Point(77, 84);
            this.lbenderecoIP.Name = "lbenderecoIP";
            this.lbenderecoIP.Size = new System.Drawing.Size(20, 13);
            this.lbenderecoIP.TabIndex = 3;
            this.lbenderecoIP.Text = "IP:";
            // 
            // mtxtIP
            // 
            this.mtxtIP.Location = new System.Drawing.Point(103, 81);
            this.mtxtIP.Mask = "000.000.000.999";
            this.mtxtIP.Name = "mtxtIP";
            this.mtxtIP.Size = new System.Drawing.Size(88, 20);
            this.mtxtIP.TabIndex = 7;
            // 
            // mtxtMascaraRede
            // 
            this.mtxtMascaraRede.Location = new System.Drawing.Point(103, 107);
            this.mtxtMascaraRede.Mask = "000.000.000.000";
            this.mtxtMascaraRede.Name = "mtxtMascaraRede";
            this.mtxtMascaraRede.Size = new System.Drawing.Size(88, 20);
            this.mtxtMascaraRede.TabIndex = 9;
            // 
            // lbMascaraRede
            // 
            this.lbMascaraRede.AutoSize = true;
            this.lbMascaraRede.Location = new System.Drawing.Point(17, 110);
            this.lbMascaraRede.Name = "lbMascaraRede";
            this.lbMascaraRede.Size = new System.Drawing.Size(80, 13);
            this.lbMascaraRede.TabIndex = 8;
            this.lbMascaraRede.Text = "Máscara Rede:";
            // 
            // mtxtGateway
            // 
            this.mtxtGateway.Location = new System.Drawing.Point(103, 133);
            this.mtxtGateway.Mask = "000.000.000.000";
            this.mtxtGateway.Name = "mtxtGateway";
            this.mtxtGateway.Size = new System.Drawing.Size(88, 20);
            this.mtxtGateway.TabIndex = 10;
            // 
            // mtxtDNSPrimario
            // 
            this.mtxtDNSPrimario.Location = new System.Drawing.Point(103, 159);
            this.mtxtDNSPrimario.Mask = "000.000.000.000";
            this.mtxtDNSPrimario.Name = "mtxtDNSPrimario";
            this.mtxtDNSPrimario.Size = new System.Drawing.Size(88, 20);
            this.mtxtDNSPrimario.TabIndex = 11;
            // 
            // mtxtDNSSecundario
            // 
            this.mtxtDNSSecundario.Location = new System.Drawing.Point(103, 185);
            this.mtxtDNSSecundario.Mask = "000.000.000.000";
            this.mtxtDNSSecundario.Name = "mtxtDNSSecundario";
            this.mtxtDNSSecundario.Size = new System.Drawing.Size(88, 20);
            this.mtxtDNSSecundario.TabIndex = 12;
            // 
            // lbGateway
            // 
            this.lbGateway.AutoSize = true;
            this.lbGateway.Location = new System.Drawing.Point(45, 136);
            this.lbGateway.Name = "lbGateway";
            this.lbGateway.Size = new System.Drawing.Size(52, 13);
            this.lbGateway.TabIndex = 13;
            this.lbGateway.Text = "Gateway:";
            // 
            // lbDnsPrimario
            // 
            this.lbDnsPrimario.AutoSize = true;
            this.lbDnsPrimario.Location = new System.Drawing.Point(24, 162);
            this.lbDnsPrimario.Name = "lbDnsPrimario";
            this.lbDnsPrimario.Size = new System.Drawing.Size(73, 13);
            this.lbDnsPrimario.TabIndex = 14;
            this.lbDnsPrimario.Text = "DNS Primário:";
            // 
            // lbDnsSecundario
            // 
            this.lbDnsSecundario.AutoSize = true;
            this.lbDnsSecundario.Location = new System.Drawing.Point(10, 188);
            this.lbDnsSecundario.Name = "lbDnsSecundario";
            this.lbDnsSecundario.Size = new System.Drawing.Size(87, 13);
            this.lbDnsSecundario.TabIndex = 15;
            this.lbDnsSecundario.Text = "DNS Secundário";
            // 
            // lbProxy
            // 
            this.lbProxy.AutoSize = true;
            this.lbProxy.Location = new System.Drawing.Point(225, 52);
            this.lbProxy.Name = "lbProxy";
            this.lbProxy.Size = new System.Drawing.Size(36, 13);
            this.lbProxy.TabIndex = 17;
            this.lbProxy.Text = "Proxy:";
            // 
            // cbProxy
            // 
            this.cbProxy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbProxy.FormattingEnabled = true;
            this.cbProxy.Items.AddRange(new object[] {
            "NENHUM",
            "COM CONFIGURAÇÃO",
            "TRANSPARENTE"});
            this.cbProxy.Location = new System.Drawing.Point(267, 49);
            this.cbProxy.Name = "cbProxy";
            this.cbProxy.Size = new System.Drawing.Size(142, 21);
            this.cbProxy.TabIndex = 16;
            this.cbProxy.SelectedIndexChanged += new System.EventHandler(this.cbProxy_SelectedIndexChanged);
            // 
            // mtxtIpProxy
            // 
            this.mtxtIpProxy.Location = new System.Drawing.Point(321, 81);
            this.mtxtIpProxy.Mask = "000.000.000.000";
            this.mtxtIpProxy.Name = "mtxtIpProxy";
            this.mtxtIpProxy.Size = new System.Drawing.Size(88, 20);
            this.mtxtIpProxy.TabIndex = 19;
            // 
            // lbIpProxy
            // 
            this.lbIpProxy.AutoSize = true;
            this.lbIpProxy.Location = new System.Drawing.Point(251, 84);
            this.lbIpProxy.Name = "lbIpProxy";
            this.lbIpProxy.Size = new System.Drawing.Size(64, 13);
            this.lbIpProxy.TabIndex = 18;
            this.lbIpProxy.Text = "IP do Proxy:";
            // 
            // mtxtPortaProxy
            // 
            this.mtxtPortaProxy.Location = new System.Drawing.Point(321, 107);
            this.mtxtPortaProxy.Mask = "00000";
            this.mtxtPortaProxy.Name = "mtxtPortaProxy";
            this.mtxtPortaProxy.Size = new System.Drawing.Size(88, 20);
            this.mtxtPortaProxy.TabIndex = 21;
            // 
            // lbPortaProxy
            // 
            this.lbPortaProxy.AutoSize = true;
            this.lbPortaProxy.Location = new System.Drawing.Point(236, 110);
            this.lbPortaProxy.Name = "lbPortaProxy";
            this.lbPortaProxy.Size = new System.Drawing.Size(79, 13);
            this.lbPortaProxy.TabIndex = 20;
            this.lbPortaProxy.Text = "Porta do Proxy:";
            // 
            // txtUsuarioProxy
            // 
            this.txtUsuarioProxy.Location = new System.Drawing.Point(321, 133);
            this.txtUsuarioProxy.Name = "txtUsuarioProxy";
            this.txtUsuarioProxy.Size = new System.Drawing.Size(88, 20);
            this.txtUsuarioProxy.TabIndex = 22;
            // 
            // txtSenhaProxy
            // 
            this.txtSenhaProxy.Location = new System.Drawing.Point(321, 159);
            this.txtSenhaProxy.Name = "txtSenhaProxy";
            this.txtSenhaProxy.Size = new System.Drawing.Size(88, 20);
            this.txtSenhaProxy.TabIndex = 23;
            // 
            // lbUsuarioProxy
            // 
            this.lbUsuarioProxy.AutoSize = true;
            this.lbUsuarioProxy.Location = new System.Drawing.Point(225, 136);
            this.lbUsuarioProxy.Name = "lbUsuarioProxy";
            this.lbUsuarioProxy.Size = new System.Drawing.Size(90, 13);
            this.lbUsuarioProxy.TabIndex = 24;
            this.lbUsuarioProxy.Text = "Usuário do Proxy:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(230, 162);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "Senha do Proxy:";
            // 
            // btnEnviar
            // 
            this.btnEnviar.Location = new System.Drawing.Point(228, 188);
            this.btnEnviar.Name = "btnEnviar";
            this.btnEnviar.Size = new System.Drawing.Size(181, 23);
            this.btnEnviar.TabIndex = 26;
            this.btnEnviar.Text = "Enviar Configuração";
            this.btnEnviar.UseVisualStyleBackColor = true;
            this.btnEnviar.Click += new System.EventHandler(this.btnEnviar_Click);
            // 
            // txtStatus
            // 
            this.txtStatus.Location = new System.Drawing.Point(13, 237);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(396, 111);
            this.txtStatus.TabIndex = 27;
            // 
            // LbStatus
            // 
            this.LbStatus.AutoSize = true;
            this.LbStatus.Location = new System.Drawing.Point(10, 221);
            this.LbStatus.Name = "LbStatus";
            this.LbStatus.Size = new System.Drawing.Size(70, 13);
            this.LbStatus.TabIndex = 28;
            this.LbStatus.Text = "Status Envio:";
            // 
            // UCConfiguracaoSAT
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LbStatus);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.btnEnviar);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbUsuarioProxy);
            this.Controls.Add(this.txtSenhaProxy);
            this.Controls.Add(this.txtUsuarioProxy);
            this.Controls.Add(this.mtxtPortaProxy);
            this.Controls.Add(this.lbPortaProxy);
            this.Controls.Add(this.mtxtIpProxy);
            this.Controls.Add(this.lbIpProxy);
            this.Controls.Add(this.lbProxy);
            this.Controls.Add(this.cbProxy);
            this.Controls.Add(this.lbDnsSecundario);
            this.Controls.Add(this.lbDnsPrimario);
            this.Controls.Add(this.lbGateway);
            this.Controls.Add(this.mtxtDNSSecundario);
            this.Controls.Add(this.mtxtDNSPrimario);
            this.Controls.Add(this.mtxtGateway);
            this.Controls.Add(this.mtxtMascaraRede);
            this.Controls.Add(this.lbMascaraRede);
            this.Controls.Add(this.mtxtIP);
            this.Controls.Add(this.lbenderecoIP);
            this.Controls.Add(this.LbInterface);
            this.Controls.Add(this.cbInterface);
            this.Controls.Add(this.label1);
            this.Margin = new System.Windows.Forms.Padding(5);
            this.MaximumSize = new System.Drawing.Size(425, 358);
            this.MinimumSize = new System.Drawing.Size(425, 358);
            this.Name = "UCConfiguracaoSAT";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(425, 358);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbInterface;
        private System.Windows.Forms.Label LbInterface;
        private System.Windows.Forms.Label lbenderecoIP;
        private System.Windows.Forms.MaskedTextBox mtxtIP;
        private System.Windows.Forms.MaskedTextBox mtxtMascaraRede;
        private System.Windows.Forms.Label lbMascaraRede;
        private System.Windows.Forms.MaskedTextBox mtxtGateway;
        private System.Windows.Forms.MaskedTextBox mtxtDNSPrimario;
        private System.Windows.Forms.MaskedTextBox mtxtDNSSecundario;
        private System.Windows.Forms.Label lbGateway;
        private System.Windows.Forms.Label lbDnsPrimario;
        private System.Windows.Forms.Label lbDnsSecundario;
        private System.Windows.Forms.Label lbProxy;
        private System.Windows.Forms.ComboBox cbProxy;
        private System.Windows.Forms.MaskedTextBox mtxtIpProxy;
        private System.Windows.Forms.Label lbIpProxy;
        private System.Windows.Forms.MaskedTextBox mtxtPortaProxy;
        private System.Windows.Forms.Label lbPortaProxy;
        private System.Windows.Forms.TextBox txtUsuarioProxy;
        private System.Windows.Forms.TextBox txtSenhaProxy;
        private System.Windows.Forms.Label lbUsuarioProxy;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnEnviar;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.Label LbStatus;
    }
}
