namespace WellaRex
{
    partial class ufSysState
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnCpu = new System.Windows.Forms.Panel();
            this.laCpuTitle = new System.Windows.Forms.Label();
            this.pnIo = new System.Windows.Forms.Panel();
            this.laIoTitle = new System.Windows.Forms.Label();
            this.pnDisk = new System.Windows.Forms.Panel();
            this.laDiskTitle = new System.Windows.Forms.Label();
            this.pnNet = new System.Windows.Forms.Panel();
            this.laNetTitle = new System.Windows.Forms.Label();
            this.pnPhys = new System.Windows.Forms.Panel();
            this.laPhysTitle = new System.Windows.Forms.Label();
            this.pnCommit = new System.Windows.Forms.Panel();
            this.laCommitTitle = new System.Windows.Forms.Label();
            this.laCpu = new System.Windows.Forms.Label();
            this.laPhys = new System.Windows.Forms.Label();
            this.laCommit = new System.Windows.Forms.Label();
            this.laIo = new System.Windows.Forms.Label();
            this.laDisk = new System.Windows.Forms.Label();
            this.laNet = new System.Windows.Forms.Label();
            this.ttGeneral = new System.Windows.Forms.ToolTip(this.components);
            this.laSysInfo = new System.Windows.Forms.Label();
            this.laSysInfoS = new System.Windows.Forms.Panel();
            this.pnCpu.SuspendLayout();
            this.pnIo.SuspendLayout();
            this.pnDisk.SuspendLayout();
            this.pnNet.SuspendLayout();
            this.pnPhys.SuspendLayout();
            this.pnCommit.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnCpu
            // 
            this.pnCpu.Controls.Add(this.laCpuTitle);
            this.pnCpu.Location = new System.Drawing.Point(4, 4);
            this.pnCpu.Margin = new System.Windows.Forms.Padding(2);
            this.pnCpu.Name = "pnCpu";
            this.pnCpu.Size = new System.Drawing.Size(102, 72);
            this.pnCpu.TabIndex = 6;
            this.pnCpu.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnCpu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.pnCpu.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laCpuTitle
            // 
            this.laCpuTitle.AutoSize = true;
            this.laCpuTitle.Location = new System.Drawing.Point(3, 3);
            this.laCpuTitle.Name = "laCpuTitle";
            this.laCpuTitle.Size = new System.Drawing.Size(29, 15);
            this.laCpuTitle.TabIndex = 0;
            this.laCpuTitle.Text = "CPU";
            this.laCpuTitle.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laCpuTitle.DoubleClick += new System.EventHandler(this.laTitleDoubleClick);
            this.laCpuTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laCpuTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // pnIo
            // 
            this.pnIo.Controls.Add(this.laIoTitle);
            this.pnIo.Location = new System.Drawing.Point(322, 4);
            this.pnIo.Margin = new System.Windows.Forms.Padding(2);
            this.pnIo.Name = "pnIo";
            this.pnIo.Size = new System.Drawing.Size(102, 72);
            this.pnIo.TabIndex = 7;
            this.pnIo.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnIo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.pnIo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laIoTitle
            // 
            this.laIoTitle.AutoSize = true;
            this.laIoTitle.Location = new System.Drawing.Point(3, 3);
            this.laIoTitle.Name = "laIoTitle";
            this.laIoTitle.Size = new System.Drawing.Size(43, 15);
            this.laIoTitle.TabIndex = 15;
            this.laIoTitle.Text = "入出力";
            this.laIoTitle.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laIoTitle.DoubleClick += new System.EventHandler(this.laTitleDoubleClick);
            this.laIoTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laIoTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // pnDisk
            // 
            this.pnDisk.Controls.Add(this.laDiskTitle);
            this.pnDisk.Location = new System.Drawing.Point(428, 4);
            this.pnDisk.Margin = new System.Windows.Forms.Padding(2);
            this.pnDisk.Name = "pnDisk";
            this.pnDisk.Size = new System.Drawing.Size(102, 72);
            this.pnDisk.TabIndex = 8;
            this.pnDisk.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnDisk.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.pnDisk.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laDiskTitle
            // 
            this.laDiskTitle.AutoSize = true;
            this.laDiskTitle.Location = new System.Drawing.Point(3, 3);
            this.laDiskTitle.Name = "laDiskTitle";
            this.laDiskTitle.Size = new System.Drawing.Size(41, 15);
            this.laDiskTitle.TabIndex = 15;
            this.laDiskTitle.Text = "ディスク";
            this.laDiskTitle.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laDiskTitle.DoubleClick += new System.EventHandler(this.laTitleDoubleClick);
            this.laDiskTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laDiskTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // pnNet
            // 
            this.pnNet.Controls.Add(this.laNetTitle);
            this.pnNet.Location = new System.Drawing.Point(534, 4);
            this.pnNet.Margin = new System.Windows.Forms.Padding(2);
            this.pnNet.Name = "pnNet";
            this.pnNet.Size = new System.Drawing.Size(102, 72);
            this.pnNet.TabIndex = 7;
            this.pnNet.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnNet.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.pnNet.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laNetTitle
            // 
            this.laNetTitle.AutoSize = true;
            this.laNetTitle.Location = new System.Drawing.Point(3, 3);
            this.laNetTitle.Name = "laNetTitle";
            this.laNetTitle.Size = new System.Drawing.Size(33, 15);
            this.laNetTitle.TabIndex = 15;
            this.laNetTitle.Text = "ネット";
            this.laNetTitle.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laNetTitle.DoubleClick += new System.EventHandler(this.laTitleDoubleClick);
            this.laNetTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laNetTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // pnPhys
            // 
            this.pnPhys.Controls.Add(this.laPhysTitle);
            this.pnPhys.Location = new System.Drawing.Point(110, 4);
            this.pnPhys.Margin = new System.Windows.Forms.Padding(2);
            this.pnPhys.Name = "pnPhys";
            this.pnPhys.Size = new System.Drawing.Size(102, 72);
            this.pnPhys.TabIndex = 7;
            this.pnPhys.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnPhys.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.pnPhys.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laPhysTitle
            // 
            this.laPhysTitle.AutoSize = true;
            this.laPhysTitle.Location = new System.Drawing.Point(3, 3);
            this.laPhysTitle.Name = "laPhysTitle";
            this.laPhysTitle.Size = new System.Drawing.Size(40, 15);
            this.laPhysTitle.TabIndex = 1;
            this.laPhysTitle.Text = "メモリー";
            this.laPhysTitle.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laPhysTitle.DoubleClick += new System.EventHandler(this.laTitleDoubleClick);
            this.laPhysTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laPhysTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // pnCommit
            // 
            this.pnCommit.Controls.Add(this.laCommitTitle);
            this.pnCommit.Location = new System.Drawing.Point(216, 4);
            this.pnCommit.Margin = new System.Windows.Forms.Padding(2);
            this.pnCommit.Name = "pnCommit";
            this.pnCommit.Size = new System.Drawing.Size(102, 72);
            this.pnCommit.TabIndex = 9;
            this.pnCommit.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnCommit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.pnCommit.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laCommitTitle
            // 
            this.laCommitTitle.AutoSize = true;
            this.laCommitTitle.Location = new System.Drawing.Point(3, 3);
            this.laCommitTitle.Name = "laCommitTitle";
            this.laCommitTitle.Size = new System.Drawing.Size(38, 15);
            this.laCommitTitle.TabIndex = 15;
            this.laCommitTitle.Text = "コミット";
            this.laCommitTitle.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laCommitTitle.DoubleClick += new System.EventHandler(this.laTitleDoubleClick);
            this.laCommitTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laCommitTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laCpu
            // 
            this.laCpu.Location = new System.Drawing.Point(4, 78);
            this.laCpu.Name = "laCpu";
            this.laCpu.Size = new System.Drawing.Size(102, 45);
            this.laCpu.TabIndex = 10;
            this.laCpu.Text = "88.8 %\r\nU  88.8 %\r\nK  88.8 %\r\n";
            this.laCpu.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laCpu.DoubleClick += new System.EventHandler(this.laTextDoubleClick);
            this.laCpu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laCpu.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laPhys
            // 
            this.laPhys.Location = new System.Drawing.Point(110, 78);
            this.laPhys.Name = "laPhys";
            this.laPhys.Size = new System.Drawing.Size(102, 45);
            this.laPhys.TabIndex = 11;
            this.laPhys.Text = "88.8 %";
            this.laPhys.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laPhys.DoubleClick += new System.EventHandler(this.laTextDoubleClick);
            this.laPhys.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laPhys.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laCommit
            // 
            this.laCommit.Location = new System.Drawing.Point(216, 78);
            this.laCommit.Name = "laCommit";
            this.laCommit.Size = new System.Drawing.Size(102, 45);
            this.laCommit.TabIndex = 12;
            this.laCommit.Text = "88.8 %";
            this.laCommit.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laCommit.DoubleClick += new System.EventHandler(this.laTextDoubleClick);
            this.laCommit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laCommit.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laIo
            // 
            this.laIo.Location = new System.Drawing.Point(322, 78);
            this.laIo.Name = "laIo";
            this.laIo.Size = new System.Drawing.Size(102, 45);
            this.laIo.TabIndex = 13;
            this.laIo.Text = "88.88 MB/s\r\n入 88.88 MB/s\r\n出 88.88 MB/s\r\n";
            this.laIo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laIo.DoubleClick += new System.EventHandler(this.laTextDoubleClick);
            this.laIo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laIo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laDisk
            // 
            this.laDisk.Location = new System.Drawing.Point(428, 78);
            this.laDisk.Name = "laDisk";
            this.laDisk.Size = new System.Drawing.Size(102, 45);
            this.laDisk.TabIndex = 14;
            this.laDisk.Text = "88.88 MB/s\r\n読 88.88 MB/s\r\n書 88.88 MB/s\r\n";
            this.laDisk.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laDisk.DoubleClick += new System.EventHandler(this.laTextDoubleClick);
            this.laDisk.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laDisk.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laNet
            // 
            this.laNet.Location = new System.Drawing.Point(534, 78);
            this.laNet.Name = "laNet";
            this.laNet.Size = new System.Drawing.Size(102, 45);
            this.laNet.TabIndex = 15;
            this.laNet.Text = "88.88 MB/s\r\n送 88.88 MB/s\r\n受 88.88 MB/s\r\n";
            this.laNet.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.laNet.DoubleClick += new System.EventHandler(this.laTextDoubleClick);
            this.laNet.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laNet.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // ttGeneral
            // 
            this.ttGeneral.AutoPopDelay = 10000;
            this.ttGeneral.InitialDelay = 500;
            this.ttGeneral.ReshowDelay = 100;
            this.ttGeneral.ShowAlways = true;
            // 
            // laSysInfo
            // 
            this.laSysInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.laSysInfo.AutoEllipsis = true;
            this.laSysInfo.Location = new System.Drawing.Point(4, 131);
            this.laSysInfo.Margin = new System.Windows.Forms.Padding(3);
            this.laSysInfo.Name = "laSysInfo";
            this.laSysInfo.Size = new System.Drawing.Size(632, 17);
            this.laSysInfo.TabIndex = 16;
            this.laSysInfo.DoubleClick += new System.EventHandler(this.laTextDoubleClick);
            this.laSysInfo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.laSysInfo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // laSysInfoS
            // 
            this.laSysInfoS.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.laSysInfoS.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.laSysInfoS.Location = new System.Drawing.Point(4, 129);
            this.laSysInfoS.Name = "laSysInfoS";
            this.laSysInfoS.Size = new System.Drawing.Size(632, 1);
            this.laSysInfoS.TabIndex = 17;
            // 
            // ufSysState
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(641, 149);
            this.Controls.Add(this.pnCommit);
            this.Controls.Add(this.pnPhys);
            this.Controls.Add(this.pnNet);
            this.Controls.Add(this.pnDisk);
            this.Controls.Add(this.pnIo);
            this.Controls.Add(this.pnCpu);
            this.Controls.Add(this.laSysInfoS);
            this.Controls.Add(this.laSysInfo);
            this.Controls.Add(this.laNet);
            this.Controls.Add(this.laDisk);
            this.Controls.Add(this.laIo);
            this.Controls.Add(this.laCommit);
            this.Controls.Add(this.laPhys);
            this.Controls.Add(this.laCpu);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ufSysState";
            this.Text = csSysStateTitle;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufSysStateFormClosing);
            this.Load += new System.EventHandler(this.ufSysStateLoad);
            this.Shown += new System.EventHandler(this.ufSysStateShown);
            this.ClientSizeChanged += new System.EventHandler(this.ufSysStateClientSizeChanged);
            this.DoubleClick += new System.EventHandler(this.ufSysStateDoubleClick);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ufSysStateKeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            this.pnCpu.ResumeLayout(false);
            this.pnCpu.PerformLayout();
            this.pnIo.ResumeLayout(false);
            this.pnIo.PerformLayout();
            this.pnDisk.ResumeLayout(false);
            this.pnDisk.PerformLayout();
            this.pnNet.ResumeLayout(false);
            this.pnNet.PerformLayout();
            this.pnPhys.ResumeLayout(false);
            this.pnPhys.PerformLayout();
            this.pnCommit.ResumeLayout(false);
            this.pnCommit.PerformLayout();
            this.ResumeLayout(false);

        }

        internal System.Windows.Forms.Panel pnCpu;
        internal System.Windows.Forms.Panel pnIo;
        internal System.Windows.Forms.Panel pnDisk;
        internal System.Windows.Forms.Panel pnNet;
        internal System.Windows.Forms.Panel pnPhys;
        internal System.Windows.Forms.Panel pnCommit;
        internal System.Windows.Forms.Label laCpu;
        internal System.Windows.Forms.Label laPhys;
        internal System.Windows.Forms.Label laCommit;
        internal System.Windows.Forms.Label laIo;
        internal System.Windows.Forms.Label laDisk;
        internal System.Windows.Forms.Label laNet;
        internal System.Windows.Forms.ToolTip ttGeneral;
        internal System.Windows.Forms.Label laSysInfo;
        internal System.Windows.Forms.Panel laSysInfoS;
        internal System.Windows.Forms.Label laCpuTitle;
        internal System.Windows.Forms.Label laIoTitle;
        internal System.Windows.Forms.Label laDiskTitle;
        internal System.Windows.Forms.Label laNetTitle;
        internal System.Windows.Forms.Label laPhysTitle;
        internal System.Windows.Forms.Label laCommitTitle;
    }
}
