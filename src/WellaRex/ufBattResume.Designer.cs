namespace WellaRex {
    partial class ufBattResume {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.laMessage = new System.Windows.Forms.Label();
            this.pbIcon = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btOK = new System.Windows.Forms.Button();
            this.laDate = new System.Windows.Forms.Label();
            this.laRemain = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // laMessage
            // 
            this.laMessage.AutoSize = true;
            this.laMessage.Location = new System.Drawing.Point(69, 44);
            this.laMessage.Name = "laMessage";
            this.laMessage.Size = new System.Drawing.Size(67, 30);
            this.laMessage.TabIndex = 0;
            this.laMessage.Text = "laMessage\r\nA";
            this.laMessage.DoubleClick += new System.EventHandler(this.ufBattResume_DoubleClick);
            // 
            // pbIcon
            // 
            this.pbIcon.BackColor = System.Drawing.Color.Transparent;
            this.pbIcon.InitialImage = null;
            this.pbIcon.Location = new System.Drawing.Point(21, 20);
            this.pbIcon.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(32, 32);
            this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbIcon.TabIndex = 8;
            this.pbIcon.TabStop = false;
            this.pbIcon.DoubleClick += new System.EventHandler(this.ufBattResume_DoubleClick);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 113);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(341, 48);
            this.panel1.TabIndex = 9;
            this.panel1.DoubleClick += new System.EventHandler(this.ufBattResume_DoubleClick);
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.Location = new System.Drawing.Point(260, 12);
            this.btOK.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(69, 25);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // laDate
            // 
            this.laDate.AutoSize = true;
            this.laDate.Location = new System.Drawing.Point(69, 20);
            this.laDate.Name = "laDate";
            this.laDate.Size = new System.Drawing.Size(45, 15);
            this.laDate.TabIndex = 10;
            this.laDate.Text = "laDate";
            this.laDate.DoubleClick += new System.EventHandler(this.ufBattResume_DoubleClick);
            // 
            // laRemain
            // 
            this.laRemain.AutoSize = true;
            this.laRemain.Location = new System.Drawing.Point(69, 86);
            this.laRemain.Name = "laRemain";
            this.laRemain.Size = new System.Drawing.Size(61, 15);
            this.laRemain.TabIndex = 11;
            this.laRemain.Text = "laRemain";
            this.laRemain.DoubleClick += new System.EventHandler(this.ufBattResume_DoubleClick);
            // 
            // ufBattResume
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.LightGreen;
            this.ClientSize = new System.Drawing.Size(341, 161);
            this.Controls.Add(this.laRemain);
            this.Controls.Add(this.laDate);
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.laMessage);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ufBattResume";
            this.Text = "ufBatteryResume";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufBattResume_FormClosing);
            this.Shown += new System.EventHandler(this.ufBattResume_Shown);
            this.DoubleClick += new System.EventHandler(this.ufBattResume_DoubleClick);
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.PictureBox pbIcon;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btOK;
        internal System.Windows.Forms.Label laDate;
        internal System.Windows.Forms.Label laMessage;
        internal System.Windows.Forms.Label laRemain;
    }
}
