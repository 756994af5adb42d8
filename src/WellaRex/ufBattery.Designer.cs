namespace WellaRex {
    partial class ufBattery {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.pbIcon = new System.Windows.Forms.PictureBox();
            this.laDate = new System.Windows.Forms.Label();
            this.laDetected = new System.Windows.Forms.Label();
            this.btOK = new System.Windows.Forms.Button();
            this.laStatus = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cxNotHide = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbIcon
            // 
            this.pbIcon.BackColor = System.Drawing.Color.Transparent;
            this.pbIcon.InitialImage = null;
            this.pbIcon.Location = new System.Drawing.Point(21, 21);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(32, 32);
            this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbIcon.TabIndex = 4;
            this.pbIcon.TabStop = false;
            this.pbIcon.DoubleClick += new System.EventHandler(this.ufBattery_DoubleClick);
            // 
            // laDate
            // 
            this.laDate.AutoSize = true;
            this.laDate.Location = new System.Drawing.Point(69, 20);
            this.laDate.Name = "laDate";
            this.laDate.Size = new System.Drawing.Size(45, 15);
            this.laDate.TabIndex = 5;
            this.laDate.Text = "laDate";
            this.laDate.DoubleClick += new System.EventHandler(this.ufBattery_DoubleClick);
            // 
            // laDetected
            // 
            this.laDetected.AutoSize = true;
            this.laDetected.Location = new System.Drawing.Point(69, 41);
            this.laDetected.Name = "laDetected";
            this.laDetected.Size = new System.Drawing.Size(70, 15);
            this.laDetected.TabIndex = 5;
            this.laDetected.Text = "laDetected";
            this.laDetected.DoubleClick += new System.EventHandler(this.ufBattery_DoubleClick);
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.Location = new System.Drawing.Point(252, 12);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(69, 25);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // laStatus
            // 
            this.laStatus.AutoSize = true;
            this.laStatus.Location = new System.Drawing.Point(69, 69);
            this.laStatus.Name = "laStatus";
            this.laStatus.Size = new System.Drawing.Size(55, 15);
            this.laStatus.TabIndex = 5;
            this.laStatus.Text = "laStatus";
            this.laStatus.DoubleClick += new System.EventHandler(this.ufBattery_DoubleClick);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.cxNotHide);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 97);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(333, 48);
            this.panel1.TabIndex = 7;
            this.panel1.DoubleClick += new System.EventHandler(this.ufBattery_DoubleClick);
            // 
            // cxNotHide
            // 
            this.cxNotHide.AutoSize = true;
            this.cxNotHide.Location = new System.Drawing.Point(40, 14);
            this.cxNotHide.Name = "cxNotHide";
            this.cxNotHide.Size = new System.Drawing.Size(152, 19);
            this.cxNotHide.TabIndex = 0;
            this.cxNotHide.Text = "残量が回復しても閉じない";
            this.cxNotHide.UseVisualStyleBackColor = true;
            // 
            // ufBattery
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.LightGreen;
            this.ClientSize = new System.Drawing.Size(333, 145);
            this.Controls.Add(this.laStatus);
            this.Controls.Add(this.laDetected);
            this.Controls.Add(this.laDate);
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ufBattery";
            this.ShowInTaskbar = false;
            this.Text = "WellaRex";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufBattery_FormClosing);
            this.Load += new System.EventHandler(this.ufBattery_Load);
            this.Shown += new System.EventHandler(this.ufBattery_Shown);
            this.DoubleClick += new System.EventHandler(this.ufBattery_DoubleClick);
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btOK;
        internal System.Windows.Forms.Label laDate;
        internal System.Windows.Forms.Label laStatus;
        private System.Windows.Forms.Panel panel1;
        internal System.Windows.Forms.PictureBox pbIcon;
        internal System.Windows.Forms.CheckBox cxNotHide;
        internal System.Windows.Forms.Label laDetected;
    }
}
