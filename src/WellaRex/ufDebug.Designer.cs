namespace WellaRex {
    partial class ufDebug {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.tbDebug = new System.Windows.Forms.TextBox();
            this.laDebug = new System.Windows.Forms.Label();
            this.btClear = new System.Windows.Forms.Button();
            this.btPause = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbDebug
            // 
            this.tbDebug.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbDebug.Location = new System.Drawing.Point(0, 30);
            this.tbDebug.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbDebug.Multiline = true;
            this.tbDebug.Name = "tbDebug";
            this.tbDebug.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbDebug.Size = new System.Drawing.Size(475, 193);
            this.tbDebug.TabIndex = 3;
            // 
            // laDebug
            // 
            this.laDebug.AutoSize = true;
            this.laDebug.Location = new System.Drawing.Point(14, 11);
            this.laDebug.Name = "laDebug";
            this.laDebug.Size = new System.Drawing.Size(38, 15);
            this.laDebug.TabIndex = 0;
            this.laDebug.Text = "label1";
            // 
            // btClear
            // 
            this.btClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btClear.AutoSize = true;
            this.btClear.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btClear.Location = new System.Drawing.Point(432, 3);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(41, 25);
            this.btClear.TabIndex = 2;
            this.btClear.Text = "消去";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // btPause
            // 
            this.btPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btPause.AutoSize = true;
            this.btPause.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btPause.Location = new System.Drawing.Point(385, 3);
            this.btPause.Name = "btPause";
            this.btPause.Size = new System.Drawing.Size(41, 25);
            this.btPause.TabIndex = 1;
            this.btPause.Text = "休止";
            this.btPause.UseVisualStyleBackColor = true;
            this.btPause.Click += new System.EventHandler(this.btPause_Click);
            // 
            // ufDebug
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(476, 224);
            this.Controls.Add(this.btPause);
            this.Controls.Add(this.btClear);
            this.Controls.Add(this.laDebug);
            this.Controls.Add(this.tbDebug);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ufDebug";
            this.Text = "ufDebug";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufDebug_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.TextBox tbDebug;
        internal System.Windows.Forms.Label laDebug;
        private System.Windows.Forms.Button btClear;
        internal System.Windows.Forms.Button btPause;
    }
}
