namespace ZENService.Resources
{
    partial class LLPWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.buttonUpdateUI = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBoxSlowConnections = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labelConnectionType = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelConnectionInfo = new System.Windows.Forms.Label();
            this.labelConnectionConnected = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(6, 104);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(120, 23);
            this.buttonConnect.TabIndex = 0;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.OnClickedConnectButton);
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.Location = new System.Drawing.Point(134, 104);
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size(120, 23);
            this.buttonDisconnect.TabIndex = 1;
            this.buttonDisconnect.Text = "Disconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.OnClickedDisconnectButton);
            // 
            // buttonUpdateUI
            // 
            this.buttonUpdateUI.Location = new System.Drawing.Point(12, 12);
            this.buttonUpdateUI.Name = "buttonUpdateUI";
            this.buttonUpdateUI.Size = new System.Drawing.Size(260, 23);
            this.buttonUpdateUI.TabIndex = 2;
            this.buttonUpdateUI.Text = "Update UI";
            this.buttonUpdateUI.UseVisualStyleBackColor = true;
            this.buttonUpdateUI.Click += new System.EventHandler(this.OnClickedUpdateUiButton);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelConnectionConnected);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.labelConnectionInfo);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.labelConnectionType);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.comboBoxSlowConnections);
            this.groupBox1.Controls.Add(this.buttonConnect);
            this.groupBox1.Controls.Add(this.buttonDisconnect);
            this.groupBox1.Location = new System.Drawing.Point(12, 41);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(260, 133);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connections";
            // 
            // comboBoxSlowConnections
            // 
            this.comboBoxSlowConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSlowConnections.FormattingEnabled = true;
            this.comboBoxSlowConnections.Location = new System.Drawing.Point(75, 19);
            this.comboBoxSlowConnections.Name = "comboBoxSlowConnections";
            this.comboBoxSlowConnections.Size = new System.Drawing.Size(179, 21);
            this.comboBoxSlowConnections.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 44);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Type:";
            // 
            // labelConnectionType
            // 
            this.labelConnectionType.AutoSize = true;
            this.labelConnectionType.Location = new System.Drawing.Point(72, 44);
            this.labelConnectionType.Name = "labelConnectionType";
            this.labelConnectionType.Size = new System.Drawing.Size(51, 13);
            this.labelConnectionType.TabIndex = 6;
            this.labelConnectionType.Text = "unknown";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(28, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Info:";
            // 
            // labelConnectionInfo
            // 
            this.labelConnectionInfo.AutoSize = true;
            this.labelConnectionInfo.Location = new System.Drawing.Point(72, 60);
            this.labelConnectionInfo.Name = "labelConnectionInfo";
            this.labelConnectionInfo.Size = new System.Drawing.Size(51, 13);
            this.labelConnectionInfo.TabIndex = 8;
            this.labelConnectionInfo.Text = "unknown";
            // 
            // labelConnectionConnected
            // 
            this.labelConnectionConnected.AutoSize = true;
            this.labelConnectionConnected.Location = new System.Drawing.Point(72, 77);
            this.labelConnectionConnected.Name = "labelConnectionConnected";
            this.labelConnectionConnected.Size = new System.Drawing.Size(51, 13);
            this.labelConnectionConnected.TabIndex = 10;
            this.labelConnectionConnected.Text = "unknown";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 77);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(62, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Connected:";
            // 
            // LLPWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.buttonUpdateUI);
            this.Controls.Add(this.groupBox1);
            this.Name = "LLPWindow";
            this.Text = "LLPWindow";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
