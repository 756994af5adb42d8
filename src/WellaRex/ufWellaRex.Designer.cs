namespace WellaRex
{
    partial class ufWellaRex
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle16 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle17 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle18 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle19 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle20 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle21 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle22 = new System.Windows.Forms.DataGridViewCellStyle();
            this.laStatus = new System.Windows.Forms.Label();
            this.tmUpdateView = new System.Windows.Forms.Timer(this.components);
            this.tmWaitExecute = new System.Windows.Forms.Timer(this.components);
            this.tpInformation = new System.Windows.Forms.TabPage();
            this.rtHelp = new System.Windows.Forms.RichTextBox();
            this.ctMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dummyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.laScrollTop = new System.Windows.Forms.Label();
            this.laAbout = new System.Windows.Forms.Label();
            this.btHelp = new System.Windows.Forms.Button();
            this.tpSchedule = new System.Windows.Forms.TabPage();
            this.grDialog = new System.Windows.Forms.GroupBox();
            this.laTimeout = new System.Windows.Forms.Label();
            this.nudTimeOut = new System.Windows.Forms.NumericUpDown();
            this.cxNoDialog = new System.Windows.Forms.CheckBox();
            this.btSchedule = new System.Windows.Forms.Button();
            this.grSchedule = new System.Windows.Forms.GroupBox();
            this.laFromNow = new System.Windows.Forms.Label();
            this.laAfter = new System.Windows.Forms.Label();
            this.nudAfter = new System.Windows.Forms.NumericUpDown();
            this.btSecond = new System.Windows.Forms.Button();
            this.btMinute = new System.Windows.Forms.Button();
            this.btHour = new System.Windows.Forms.Button();
            this.dpSchedule = new System.Windows.Forms.DateTimePicker();
            this.laIni = new System.Windows.Forms.Label();
            this.cxSchedCond = new System.Windows.Forms.CheckBox();
            this.tpSettings = new System.Windows.Forms.TabPage();
            this.cxAllProcess = new System.Windows.Forms.CheckBox();
            this.cxCloseAfter = new System.Windows.Forms.CheckBox();
            this.laIniSave0 = new System.Windows.Forms.Label();
            this.cxNotBattery = new System.Windows.Forms.CheckBox();
            this.cxIgnoreNotShare = new System.Windows.Forms.CheckBox();
            this.cxIgnoreSave = new System.Windows.Forms.CheckBox();
            this.tbCommand = new System.Windows.Forms.TextBox();
            this.cxTopMost = new System.Windows.Forms.CheckBox();
            this.cxNetwork = new System.Windows.Forms.CheckBox();
            this.cxForceHung = new System.Windows.Forms.CheckBox();
            this.cxForce = new System.Windows.Forms.CheckBox();
            this.grMode = new System.Windows.Forms.GroupBox();
            this.rbPowerOff = new System.Windows.Forms.RadioButton();
            this.rbStandby = new System.Windows.Forms.RadioButton();
            this.rbHibernate = new System.Windows.Forms.RadioButton();
            this.rbShutdown = new System.Windows.Forms.RadioButton();
            this.rbReboot = new System.Windows.Forms.RadioButton();
            this.rbLogoff = new System.Windows.Forms.RadioButton();
            this.laBattery = new System.Windows.Forms.Label();
            this.laInterval = new System.Windows.Forms.Label();
            this.nudUpdateView = new System.Windows.Forms.NumericUpDown();
            this.laWaitTime = new System.Windows.Forms.Label();
            this.nudBattery = new System.Windows.Forms.NumericUpDown();
            this.nudWaitTime = new System.Windows.Forms.NumericUpDown();
            this.laCommand = new System.Windows.Forms.Label();
            this.tpIgnore = new System.Windows.Forms.TabPage();
            this.cmIgnoreValid = new System.Windows.Forms.ComboBox();
            this.lvIgnore = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colDateEntry = new System.Windows.Forms.ColumnHeader();
            this.colPathIgnore = new System.Windows.Forms.ColumnHeader();
            this.laIgnore = new System.Windows.Forms.Label();
            this.btRemove = new System.Windows.Forms.Button();
            this.tpWait = new System.Windows.Forms.TabPage();
            this.dgActive = new Library.DataGridViewA();
            this.coDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCompany = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coFile = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCertify = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coSession = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coPid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCmdLine = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coPriority = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuCycle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuUser = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuKernel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuCycleDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuUserDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuKernelDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpuTatalDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coCpu = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coPrivate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coPrivatePeak = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coVirtual = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coVirtualMax = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coWsPrivate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coWs = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coWsMax = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coContextSwitch = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coContextSwitchesDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coPageFault = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coHardFault = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoReadCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoWriteCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoOtherCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoRead = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoWrite = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoOther = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoReadDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoWriteDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoOtherDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coIoTotalDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskReadCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskWriteCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskFlashCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskRead = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskWrite = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskReadDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskWriteDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coDiskTotalDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coNetReceive = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coNetSend = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coNetTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coNetReceiveDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coNetSendDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coNetTotalDelta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coThreads = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coHandles = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coPpid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pbWatchProc = new System.Windows.Forms.PictureBox();
            this.cxStrFrame = new System.Windows.Forms.CheckBox();
            this.cxExtend = new System.Windows.Forms.CheckBox();
            this.cxShowEach = new System.Windows.Forms.CheckBox();
            this.btWatchProc = new System.Windows.Forms.Button();
            this.btExecute = new System.Windows.Forms.Button();
            this.btCheck = new System.Windows.Forms.Button();
            this.btIgnore = new System.Windows.Forms.Button();
            this.laIndicator = new System.Windows.Forms.Label();
            this.laStatus2 = new System.Windows.Forms.Label();
            this.laWait = new System.Windows.Forms.Label();
            this.laReset = new System.Windows.Forms.Label();
            this.tabWellaRex = new System.Windows.Forms.TabControl();
            this.niWellaRex = new System.Windows.Forms.NotifyIcon(this.components);
            this.ttGeneral = new System.Windows.Forms.ToolTip(this.components);
            this.cxTimer = new System.Windows.Forms.CheckBox();
            this.pnCpu = new System.Windows.Forms.Panel();
            this.pnRight = new System.Windows.Forms.Panel();
            this.tmHome = new System.Windows.Forms.Timer(this.components);
            this.tpInformation.SuspendLayout();
            this.ctMenu.SuspendLayout();
            this.tpSchedule.SuspendLayout();
            this.grDialog.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTimeOut)).BeginInit();
            this.grSchedule.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAfter)).BeginInit();
            this.tpSettings.SuspendLayout();
            this.grMode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudUpdateView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBattery)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWaitTime)).BeginInit();
            this.tpIgnore.SuspendLayout();
            this.tpWait.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgActive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbWatchProc)).BeginInit();
            this.tabWellaRex.SuspendLayout();
            this.SuspendLayout();
            // 
            // laStatus
            // 
            this.laStatus.Location = new System.Drawing.Point(6, 6);
            this.laStatus.Name = "laStatus";
            this.laStatus.Size = new System.Drawing.Size(320, 16);
            this.laStatus.TabIndex = 0;
            this.laStatus.Text = "情報取得中です。";
            // 
            // tmUpdateView
            // 
            this.tmUpdateView.Tick += new System.EventHandler(this.tmUpdateView_Tick);
            // 
            // tmWaitExecute
            // 
            this.tmWaitExecute.Tick += new System.EventHandler(this.tmWaitExecute_Tick);
            // 
            // tpInformation
            // 
            this.tpInformation.AutoScroll = true;
            this.tpInformation.Controls.Add(this.rtHelp);
            this.tpInformation.Controls.Add(this.laScrollTop);
            this.tpInformation.Controls.Add(this.laAbout);
            this.tpInformation.Controls.Add(this.btHelp);
            this.tpInformation.Location = new System.Drawing.Point(4, 23);
            this.tpInformation.Name = "tpInformation";
            this.tpInformation.Padding = new System.Windows.Forms.Padding(3);
            this.tpInformation.Size = new System.Drawing.Size(432, 209);
            this.tpInformation.TabIndex = 6;
            this.tpInformation.Text = "説明";
            this.tpInformation.UseVisualStyleBackColor = true;
            // 
            // rtHelp
            // 
            this.rtHelp.BackColor = System.Drawing.SystemColors.Window;
            this.rtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtHelp.ContextMenuStrip = this.ctMenu;
            this.rtHelp.Cursor = System.Windows.Forms.Cursors.Default;
            this.rtHelp.Location = new System.Drawing.Point(8, 34);
            this.rtHelp.Name = "rtHelp";
            this.rtHelp.ReadOnly = true;
            this.rtHelp.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.rtHelp.ShortcutsEnabled = false;
            this.rtHelp.Size = new System.Drawing.Size(404, 1238);
            this.rtHelp.TabIndex = 4;
            this.rtHelp.TabStop = false;
            this.rtHelp.Text = "";
            this.rtHelp.WordWrap = false;
            this.rtHelp.Enter += new System.EventHandler(this.rtHelp_Enter);
            // 
            // ctMenu
            // 
            this.ctMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dummyToolStripMenuItem});
            this.ctMenu.Name = "ctMenu";
            this.ctMenu.Size = new System.Drawing.Size(116, 26);
            this.ctMenu.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.ctMenu_Closing);
            this.ctMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ctMenu_Opening);
            this.ctMenu.Opened += new System.EventHandler(this.ctMenu_Opened);
            this.ctMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ctMenu_ItemClicked);
            // 
            // dummyToolStripMenuItem
            // 
            this.dummyToolStripMenuItem.Name = "dummyToolStripMenuItem";
            this.dummyToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
            this.dummyToolStripMenuItem.Text = "Dummy";
            // 
            // laScrollTop
            // 
            this.laScrollTop.AutoSize = true;
            this.laScrollTop.Location = new System.Drawing.Point(313, 0);
            this.laScrollTop.Name = "laScrollTop";
            this.laScrollTop.Size = new System.Drawing.Size(0, 15);
            this.laScrollTop.TabIndex = 3;
            // 
            // laAbout
            // 
            this.laAbout.AutoSize = true;
            this.laAbout.Location = new System.Drawing.Point(5, 12);
            this.laAbout.Name = "laAbout";
            this.laAbout.Size = new System.Drawing.Size(124, 15);
            this.laAbout.TabIndex = 2;
            this.laAbout.Text = "WellaRex x.x.x.x";
            this.laAbout.DoubleClick += new System.EventHandler(this.laAbout_DoubleClick);
            // 
            // btHelp
            // 
            this.btHelp.Location = new System.Drawing.Point(347, 3);
            this.btHelp.Name = "btHelp";
            this.btHelp.Size = new System.Drawing.Size(65, 25);
            this.btHelp.TabIndex = 1;
            this.btHelp.Text = "ヘルプ";
            this.btHelp.UseVisualStyleBackColor = true;
            this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
            // 
            // tpSchedule
            // 
            this.tpSchedule.Controls.Add(this.grDialog);
            this.tpSchedule.Controls.Add(this.btSchedule);
            this.tpSchedule.Controls.Add(this.grSchedule);
            this.tpSchedule.Controls.Add(this.laIni);
            this.tpSchedule.Controls.Add(this.cxSchedCond);
            this.tpSchedule.Location = new System.Drawing.Point(4, 23);
            this.tpSchedule.Name = "tpSchedule";
            this.tpSchedule.Padding = new System.Windows.Forms.Padding(3);
            this.tpSchedule.Size = new System.Drawing.Size(432, 209);
            this.tpSchedule.TabIndex = 4;
            this.tpSchedule.Text = "予約";
            this.tpSchedule.UseVisualStyleBackColor = true;
            this.tpSchedule.DoubleClick += new System.EventHandler(this.Scedule_DoubleClick);
            // 
            // grDialog
            // 
            this.grDialog.Controls.Add(this.laTimeout);
            this.grDialog.Controls.Add(this.nudTimeOut);
            this.grDialog.Controls.Add(this.cxNoDialog);
            this.grDialog.Location = new System.Drawing.Point(206, 99);
            this.grDialog.Name = "grDialog";
            this.grDialog.Size = new System.Drawing.Size(179, 75);
            this.grDialog.TabIndex = 3;
            this.grDialog.TabStop = false;
            this.grDialog.Text = "確認ダイアログ";
            // 
            // laTimeout
            // 
            this.laTimeout.AutoSize = true;
            this.laTimeout.Location = new System.Drawing.Point(12, 46);
            this.laTimeout.Margin = new System.Windows.Forms.Padding(3);
            this.laTimeout.Name = "laTimeout";
            this.laTimeout.Size = new System.Drawing.Size(89, 15);
            this.laTimeout.TabIndex = 2;
            this.laTimeout.Text = "タイムアウト(秒)*";
            this.laTimeout.DoubleClick += new System.EventHandler(this.Scedule_DoubleClick);
            // 
            // nudTimeOut
            // 
            this.nudTimeOut.Location = new System.Drawing.Point(111, 44);
            this.nudTimeOut.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.nudTimeOut.Name = "nudTimeOut";
            this.nudTimeOut.Size = new System.Drawing.Size(58, 23);
            this.nudTimeOut.TabIndex = 1;
            this.nudTimeOut.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudTimeOut.Value = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.nudTimeOut.DoubleClick += new System.EventHandler(this.Scedule_DoubleClick);
            // 
            // cxNoDialog
            // 
            this.cxNoDialog.AutoSize = true;
            this.cxNoDialog.Location = new System.Drawing.Point(15, 21);
            this.cxNoDialog.Name = "cxNoDialog";
            this.cxNoDialog.Size = new System.Drawing.Size(86, 19);
            this.cxNoDialog.TabIndex = 0;
            this.cxNoDialog.Text = "表示しない*";
            this.cxNoDialog.UseVisualStyleBackColor = true;
            this.cxNoDialog.CheckedChanged += new System.EventHandler(this.cxNoDialog_CheckedChanged);
            // 
            // btSchedule
            // 
            this.btSchedule.Location = new System.Drawing.Point(181, 182);
            this.btSchedule.Name = "btSchedule";
            this.btSchedule.Size = new System.Drawing.Size(69, 25);
            this.btSchedule.TabIndex = 4;
            this.btSchedule.Text = "予約";
            this.btSchedule.UseVisualStyleBackColor = true;
            this.btSchedule.Click += new System.EventHandler(this.btSchedule_Click);
            // 
            // grSchedule
            // 
            this.grSchedule.Controls.Add(this.laFromNow);
            this.grSchedule.Controls.Add(this.laAfter);
            this.grSchedule.Controls.Add(this.nudAfter);
            this.grSchedule.Controls.Add(this.btSecond);
            this.grSchedule.Controls.Add(this.btMinute);
            this.grSchedule.Controls.Add(this.btHour);
            this.grSchedule.Controls.Add(this.dpSchedule);
            this.grSchedule.Location = new System.Drawing.Point(47, 12);
            this.grSchedule.Name = "grSchedule";
            this.grSchedule.Size = new System.Drawing.Size(338, 81);
            this.grSchedule.TabIndex = 0;
            this.grSchedule.TabStop = false;
            this.grSchedule.Text = "開始日時";
            // 
            // laFromNow
            // 
            this.laFromNow.AutoSize = true;
            this.laFromNow.Location = new System.Drawing.Point(18, 51);
            this.laFromNow.Name = "laFromNow";
            this.laFromNow.Size = new System.Drawing.Size(37, 15);
            this.laFromNow.TabIndex = 10;
            this.laFromNow.Text = "今から";
            // 
            // laAfter
            // 
            this.laAfter.AutoSize = true;
            this.laAfter.Location = new System.Drawing.Point(140, 54);
            this.laAfter.Margin = new System.Windows.Forms.Padding(0);
            this.laAfter.Name = "laAfter";
            this.laAfter.Size = new System.Drawing.Size(14, 15);
            this.laAfter.TabIndex = 9;
            this.laAfter.Text = "*";
            // 
            // nudAfter
            // 
            this.nudAfter.DecimalPlaces = 1;
            this.nudAfter.Location = new System.Drawing.Point(62, 49);
            this.nudAfter.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudAfter.Name = "nudAfter";
            this.nudAfter.Size = new System.Drawing.Size(75, 23);
            this.nudAfter.TabIndex = 1;
            this.nudAfter.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudAfter.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.nudAfter.DoubleClick += new System.EventHandler(this.Scedule_DoubleClick);
            // 
            // btSecond
            // 
            this.btSecond.Location = new System.Drawing.Point(275, 49);
            this.btSecond.Name = "btSecond";
            this.btSecond.Size = new System.Drawing.Size(53, 25);
            this.btSecond.TabIndex = 4;
            this.btSecond.Text = "秒後";
            this.btSecond.UseVisualStyleBackColor = true;
            this.btSecond.Click += new System.EventHandler(this.btSecond_Click);
            // 
            // btMinute
            // 
            this.btMinute.Location = new System.Drawing.Point(217, 49);
            this.btMinute.Name = "btMinute";
            this.btMinute.Size = new System.Drawing.Size(53, 25);
            this.btMinute.TabIndex = 3;
            this.btMinute.Text = "分後";
            this.btMinute.UseVisualStyleBackColor = true;
            this.btMinute.Click += new System.EventHandler(this.btMinute_Click);
            // 
            // btHour
            // 
            this.btHour.Location = new System.Drawing.Point(159, 49);
            this.btHour.Name = "btHour";
            this.btHour.Size = new System.Drawing.Size(53, 25);
            this.btHour.TabIndex = 2;
            this.btHour.Text = "時間後";
            this.btHour.UseVisualStyleBackColor = true;
            this.btHour.Click += new System.EventHandler(this.btHour_Click);
            // 
            // dpSchedule
            // 
            this.dpSchedule.CustomFormat = "yyyy/MM/dd (ddd) H:mm:ss";
            this.dpSchedule.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dpSchedule.Location = new System.Drawing.Point(17, 19);
            this.dpSchedule.MaxDate = new System.DateTime(2100, 12, 31, 0, 0, 0, 0);
            this.dpSchedule.MinDate = new System.DateTime(2009, 3, 1, 0, 0, 0, 0);
            this.dpSchedule.Name = "dpSchedule";
            this.dpSchedule.ShowUpDown = true;
            this.dpSchedule.Size = new System.Drawing.Size(178, 23);
            this.dpSchedule.TabIndex = 0;
            this.dpSchedule.Value = new System.DateTime(2009, 3, 13, 13, 33, 33, 0);
            this.dpSchedule.ValueChanged += new System.EventHandler(this.dpSchedule_ValueChanged);
            // 
            // laIni
            // 
            this.laIni.AutoSize = true;
            this.laIni.Location = new System.Drawing.Point(65, 138);
            this.laIni.Name = "laIni";
            this.laIni.Size = new System.Drawing.Size(93, 30);
            this.laIni.TabIndex = 2;
            this.laIni.Text = "* は ini ファイルへ\r\n記憶される項目";
            this.laIni.DoubleClick += new System.EventHandler(this.Scedule_DoubleClick);
            // 
            // cxSchedCond
            // 
            this.cxSchedCond.AutoSize = true;
            this.cxSchedCond.Location = new System.Drawing.Point(64, 105);
            this.cxSchedCond.Name = "cxSchedCond";
            this.cxSchedCond.Size = new System.Drawing.Size(109, 19);
            this.cxSchedCond.TabIndex = 1;
            this.cxSchedCond.Text = "条件を確認する*";
            this.cxSchedCond.UseVisualStyleBackColor = true;
            // 
            // tpSettings
            // 
            this.tpSettings.Controls.Add(this.cxAllProcess);
            this.tpSettings.Controls.Add(this.cxCloseAfter);
            this.tpSettings.Controls.Add(this.laIniSave0);
            this.tpSettings.Controls.Add(this.cxNotBattery);
            this.tpSettings.Controls.Add(this.cxIgnoreNotShare);
            this.tpSettings.Controls.Add(this.cxIgnoreSave);
            this.tpSettings.Controls.Add(this.tbCommand);
            this.tpSettings.Controls.Add(this.cxTopMost);
            this.tpSettings.Controls.Add(this.cxNetwork);
            this.tpSettings.Controls.Add(this.cxForceHung);
            this.tpSettings.Controls.Add(this.cxForce);
            this.tpSettings.Controls.Add(this.grMode);
            this.tpSettings.Controls.Add(this.laBattery);
            this.tpSettings.Controls.Add(this.laInterval);
            this.tpSettings.Controls.Add(this.nudUpdateView);
            this.tpSettings.Controls.Add(this.laWaitTime);
            this.tpSettings.Controls.Add(this.nudBattery);
            this.tpSettings.Controls.Add(this.nudWaitTime);
            this.tpSettings.Controls.Add(this.laCommand);
            this.tpSettings.Location = new System.Drawing.Point(4, 23);
            this.tpSettings.Name = "tpSettings";
            this.tpSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tpSettings.Size = new System.Drawing.Size(432, 209);
            this.tpSettings.TabIndex = 2;
            this.tpSettings.Text = "設定";
            this.tpSettings.UseVisualStyleBackColor = true;
            // 
            // cxAllProcess
            // 
            this.cxAllProcess.AutoSize = true;
            this.cxAllProcess.Location = new System.Drawing.Point(283, 50);
            this.cxAllProcess.Name = "cxAllProcess";
            this.cxAllProcess.Size = new System.Drawing.Size(134, 19);
            this.cxAllProcess.TabIndex = 7;
            this.cxAllProcess.Text = "全プロセスを表示する*";
            this.cxAllProcess.UseVisualStyleBackColor = true;
            this.cxAllProcess.CheckedChanged += new System.EventHandler(this.cxAllProcess_CheckedChanged);
            // 
            // cxCloseAfter
            // 
            this.cxCloseAfter.AutoSize = true;
            this.cxCloseAfter.Location = new System.Drawing.Point(283, 70);
            this.cxCloseAfter.Name = "cxCloseAfter";
            this.cxCloseAfter.Size = new System.Drawing.Size(112, 19);
            this.cxCloseAfter.TabIndex = 8;
            this.cxCloseAfter.Text = "動作後終了する*";
            this.cxCloseAfter.UseVisualStyleBackColor = true;
            // 
            // laIniSave0
            // 
            this.laIniSave0.AutoSize = true;
            this.laIniSave0.Location = new System.Drawing.Point(278, 143);
            this.laIniSave0.Name = "laIniSave0";
            this.laIniSave0.Size = new System.Drawing.Size(93, 30);
            this.laIniSave0.TabIndex = 18;
            this.laIniSave0.Text = "* は ini ファイルへ\r\n記憶される項目";
            // 
            // cxNotBattery
            // 
            this.cxNotBattery.AutoSize = true;
            this.cxNotBattery.Location = new System.Drawing.Point(283, 90);
            this.cxNotBattery.Name = "cxNotBattery";
            this.cxNotBattery.Size = new System.Drawing.Size(128, 19);
            this.cxNotBattery.TabIndex = 9;
            this.cxNotBattery.Text = "バッテリ通知をしない*";
            this.cxNotBattery.ThreeState = true;
            this.ttGeneral.SetToolTip(this.cxNotBattery, "☑ ではバッテリ低とバッテリで再開の両方のダイアログを表示しません。\r\n中間では、バッテリで再開通知ダイアログを表示しません。");
            this.cxNotBattery.UseVisualStyleBackColor = true;
            this.cxNotBattery.CheckStateChanged += new System.EventHandler(this.cxNotBattery_CheckedChanged);
            // 
            // cxIgnoreNotShare
            // 
            this.cxIgnoreNotShare.AutoSize = true;
            this.cxIgnoreNotShare.Location = new System.Drawing.Point(151, 70);
            this.cxIgnoreNotShare.Name = "cxIgnoreNotShare";
            this.cxIgnoreNotShare.Size = new System.Drawing.Size(119, 19);
            this.cxIgnoreNotShare.TabIndex = 5;
            this.cxIgnoreNotShare.Text = "無視を共用しない*";
            this.cxIgnoreNotShare.UseVisualStyleBackColor = true;
            this.cxIgnoreNotShare.CheckedChanged += new System.EventHandler(this.cxSeparate_CheckedChanged);
            // 
            // cxIgnoreSave
            // 
            this.cxIgnoreSave.AutoSize = true;
            this.cxIgnoreSave.Location = new System.Drawing.Point(151, 50);
            this.cxIgnoreSave.Name = "cxIgnoreSave";
            this.cxIgnoreSave.Size = new System.Drawing.Size(105, 19);
            this.cxIgnoreSave.TabIndex = 4;
            this.cxIgnoreSave.Text = "ini を更新しない";
            this.cxIgnoreSave.UseVisualStyleBackColor = true;
            this.cxIgnoreSave.CheckedChanged += new System.EventHandler(this.cxIgnoreSave_CheckedChanged);
            // 
            // tbCommand
            // 
            this.tbCommand.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCommand.Location = new System.Drawing.Point(17, 183);
            this.tbCommand.Margin = new System.Windows.Forms.Padding(0);
            this.tbCommand.MaxLength = 512;
            this.tbCommand.Name = "tbCommand";
            this.tbCommand.Size = new System.Drawing.Size(407, 23);
            this.tbCommand.TabIndex = 13;
            // 
            // cxTopMost
            // 
            this.cxTopMost.AutoSize = true;
            this.cxTopMost.Location = new System.Drawing.Point(151, 90);
            this.cxTopMost.Name = "cxTopMost";
            this.cxTopMost.Size = new System.Drawing.Size(123, 19);
            this.cxTopMost.TabIndex = 6;
            this.cxTopMost.Text = "常に最前面に表示*";
            this.cxTopMost.UseVisualStyleBackColor = true;
            this.cxTopMost.CheckedChanged += new System.EventHandler(this.cxTopMost_CheckedChanged);
            // 
            // cxNetwork
            // 
            this.cxNetwork.AutoSize = true;
            this.cxNetwork.Location = new System.Drawing.Point(6, 90);
            this.cxNetwork.Name = "cxNetwork";
            this.cxNetwork.Size = new System.Drawing.Size(115, 19);
            this.cxNetwork.TabIndex = 3;
            this.cxNetwork.Text = "NW の切断を待つ";
            this.cxNetwork.UseVisualStyleBackColor = true;
            // 
            // cxForceHung
            // 
            this.cxForceHung.AutoSize = true;
            this.cxForceHung.Location = new System.Drawing.Point(6, 70);
            this.cxForceHung.Name = "cxForceHung";
            this.cxForceHung.Size = new System.Drawing.Size(133, 19);
            this.cxForceHung.TabIndex = 2;
            this.cxForceHung.Text = "ハング時強制実行する";
            this.cxForceHung.UseVisualStyleBackColor = true;
            // 
            // cxForce
            // 
            this.cxForce.AutoSize = true;
            this.cxForce.Location = new System.Drawing.Point(6, 50);
            this.cxForce.Name = "cxForce";
            this.cxForce.Size = new System.Drawing.Size(114, 19);
            this.cxForce.TabIndex = 1;
            this.cxForce.Text = "強制的に実行する";
            this.cxForce.UseVisualStyleBackColor = true;
            this.cxForce.CheckedChanged += new System.EventHandler(this.cxForce_CheckedChanged);
            // 
            // grMode
            // 
            this.grMode.Controls.Add(this.rbPowerOff);
            this.grMode.Controls.Add(this.rbStandby);
            this.grMode.Controls.Add(this.rbHibernate);
            this.grMode.Controls.Add(this.rbShutdown);
            this.grMode.Controls.Add(this.rbReboot);
            this.grMode.Controls.Add(this.rbLogoff);
            this.grMode.Location = new System.Drawing.Point(5, 5);
            this.grMode.Name = "grMode";
            this.grMode.Size = new System.Drawing.Size(419, 41);
            this.grMode.TabIndex = 0;
            this.grMode.TabStop = false;
            this.grMode.Text = "動作";
            // 
            // rbPowerOff
            // 
            this.rbPowerOff.AutoSize = true;
            this.rbPowerOff.Checked = true;
            this.rbPowerOff.Location = new System.Drawing.Point(351, 18);
            this.rbPowerOff.Name = "rbPowerOff";
            this.rbPowerOff.Size = new System.Drawing.Size(61, 19);
            this.rbPowerOff.TabIndex = 5;
            this.rbPowerOff.TabStop = true;
            this.rbPowerOff.Text = "電源切";
            this.rbPowerOff.UseVisualStyleBackColor = true;
            this.rbPowerOff.CheckedChanged += new System.EventHandler(this.rbModeCheckedChanged);
            // 
            // rbStandby
            // 
            this.rbStandby.AutoSize = true;
            this.rbStandby.Location = new System.Drawing.Point(12, 18);
            this.rbStandby.Name = "rbStandby";
            this.rbStandby.Size = new System.Drawing.Size(70, 19);
            this.rbStandby.TabIndex = 0;
            this.rbStandby.Text = "スタンバイ";
            this.rbStandby.UseVisualStyleBackColor = true;
            this.rbStandby.CheckedChanged += new System.EventHandler(this.rbModeCheckedChanged);
            // 
            // rbHibernate
            // 
            this.rbHibernate.AutoSize = true;
            this.rbHibernate.Location = new System.Drawing.Point(92, 18);
            this.rbHibernate.Name = "rbHibernate";
            this.rbHibernate.Size = new System.Drawing.Size(49, 19);
            this.rbHibernate.TabIndex = 1;
            this.rbHibernate.Text = "休止";
            this.rbHibernate.UseVisualStyleBackColor = true;
            this.rbHibernate.CheckedChanged += new System.EventHandler(this.rbModeCheckedChanged);
            // 
            // rbShutdown
            // 
            this.rbShutdown.AutoSize = true;
            this.rbShutdown.Location = new System.Drawing.Point(292, 18);
            this.rbShutdown.Name = "rbShutdown";
            this.rbShutdown.Size = new System.Drawing.Size(49, 19);
            this.rbShutdown.TabIndex = 4;
            this.rbShutdown.Text = "停止";
            this.rbShutdown.UseVisualStyleBackColor = true;
            this.rbShutdown.CheckedChanged += new System.EventHandler(this.rbModeCheckedChanged);
            // 
            // rbReboot
            // 
            this.rbReboot.AutoSize = true;
            this.rbReboot.Location = new System.Drawing.Point(221, 18);
            this.rbReboot.Name = "rbReboot";
            this.rbReboot.Size = new System.Drawing.Size(61, 19);
            this.rbReboot.TabIndex = 3;
            this.rbReboot.Text = "再起動";
            this.rbReboot.UseVisualStyleBackColor = true;
            this.rbReboot.CheckedChanged += new System.EventHandler(this.rbModeCheckedChanged);
            // 
            // rbLogoff
            // 
            this.rbLogoff.AutoSize = true;
            this.rbLogoff.Location = new System.Drawing.Point(151, 18);
            this.rbLogoff.Name = "rbLogoff";
            this.rbLogoff.Size = new System.Drawing.Size(60, 19);
            this.rbLogoff.TabIndex = 2;
            this.rbLogoff.Text = "ログオフ";
            this.ttGeneral.SetToolTip(this.rbLogoff, "ログアウト、サインアウトとも呼ばれます。");
            this.rbLogoff.UseVisualStyleBackColor = true;
            this.rbLogoff.CheckedChanged += new System.EventHandler(this.rbModeCheckedChanged);
            // 
            // laBattery
            // 
            this.laBattery.AutoSize = true;
            this.laBattery.Location = new System.Drawing.Point(237, 115);
            this.laBattery.Name = "laBattery";
            this.laBattery.Size = new System.Drawing.Size(110, 15);
            this.laBattery.TabIndex = 16;
            this.laBattery.Text = "バッテリ低レベル(%)*";
            this.laBattery.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.laBattery.Visible = false;
            // 
            // laInterval
            // 
            this.laInterval.AutoSize = true;
            this.laInterval.Location = new System.Drawing.Point(19, 115);
            this.laInterval.Name = "laInterval";
            this.laInterval.Size = new System.Drawing.Size(108, 15);
            this.laInterval.TabIndex = 14;
            this.laInterval.Text = "画面更新間隔(秒)*";
            this.laInterval.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudUpdateView
            // 
            this.nudUpdateView.DecimalPlaces = 1;
            this.nudUpdateView.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudUpdateView.Location = new System.Drawing.Point(141, 113);
            this.nudUpdateView.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.nudUpdateView.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudUpdateView.Name = "nudUpdateView";
            this.nudUpdateView.Size = new System.Drawing.Size(58, 23);
            this.nudUpdateView.TabIndex = 10;
            this.nudUpdateView.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudUpdateView.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudUpdateView.ValueChanged += new System.EventHandler(this.nudUpdateView_ValueChanged);
            // 
            // laWaitTime
            // 
            this.laWaitTime.AutoSize = true;
            this.laWaitTime.Location = new System.Drawing.Point(19, 141);
            this.laWaitTime.Name = "laWaitTime";
            this.laWaitTime.Size = new System.Drawing.Size(96, 15);
            this.laWaitTime.TabIndex = 15;
            this.laWaitTime.Text = "タイマー時間(秒)*";
            this.laWaitTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ttGeneral.SetToolTip(this.laWaitTime, "条件成立から動作までの時間");
            // 
            // nudBattery
            // 
            this.nudBattery.Location = new System.Drawing.Point(359, 113);
            this.nudBattery.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudBattery.Name = "nudBattery";
            this.nudBattery.Size = new System.Drawing.Size(58, 23);
            this.nudBattery.TabIndex = 12;
            this.nudBattery.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudBattery.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.nudBattery.Visible = false;
            this.nudBattery.ValueChanged += new System.EventHandler(this.nudWaitTime_ValueChanged);
            // 
            // nudWaitTime
            // 
            this.nudWaitTime.Location = new System.Drawing.Point(141, 139);
            this.nudWaitTime.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.nudWaitTime.Name = "nudWaitTime";
            this.nudWaitTime.Size = new System.Drawing.Size(58, 23);
            this.nudWaitTime.TabIndex = 11;
            this.nudWaitTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudWaitTime.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudWaitTime.ValueChanged += new System.EventHandler(this.nudWaitTime_ValueChanged);
            // 
            // laCommand
            // 
            this.laCommand.AutoSize = true;
            this.laCommand.Location = new System.Drawing.Point(3, 165);
            this.laCommand.Name = "laCommand";
            this.laCommand.Size = new System.Drawing.Size(124, 15);
            this.laCommand.TabIndex = 17;
            this.laCommand.Text = "直前に実行するコマンド*";
            // 
            // tpIgnore
            // 
            this.tpIgnore.Controls.Add(this.cmIgnoreValid);
            this.tpIgnore.Controls.Add(this.lvIgnore);
            this.tpIgnore.Controls.Add(this.laIgnore);
            this.tpIgnore.Controls.Add(this.btRemove);
            this.tpIgnore.Location = new System.Drawing.Point(4, 23);
            this.tpIgnore.Name = "tpIgnore";
            this.tpIgnore.Padding = new System.Windows.Forms.Padding(3);
            this.tpIgnore.Size = new System.Drawing.Size(432, 209);
            this.tpIgnore.TabIndex = 1;
            this.tpIgnore.Text = "　無視　";
            this.tpIgnore.UseVisualStyleBackColor = true;
            // 
            // cmIgnoreValid
            // 
            this.cmIgnoreValid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmIgnoreValid.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmIgnoreValid.FormattingEnabled = true;
            this.cmIgnoreValid.Items.AddRange(new object[] {
            "　有効",
            "　全プロセス表示時無効",
            "　無効"});
            this.cmIgnoreValid.Location = new System.Drawing.Point(273, 185);
            this.cmIgnoreValid.Name = "cmIgnoreValid";
            this.cmIgnoreValid.Size = new System.Drawing.Size(150, 23);
            this.cmIgnoreValid.TabIndex = 6;
            this.cmIgnoreValid.SelectedIndexChanged += new System.EventHandler(this.cmIgnoreValid_SelectedIndexChanged);
            // 
            // lvIgnore
            // 
            this.lvIgnore.AllowColumnReorder = true;
            this.lvIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvIgnore.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colDateEntry,
            this.colPathIgnore});
            this.lvIgnore.ContextMenuStrip = this.ctMenu;
            this.lvIgnore.FullRowSelect = true;
            this.lvIgnore.GridLines = true;
            this.lvIgnore.HideSelection = false;
            this.lvIgnore.Location = new System.Drawing.Point(0, 22);
            this.lvIgnore.Name = "lvIgnore";
            this.lvIgnore.OwnerDraw = true;
            this.lvIgnore.ShowItemToolTips = true;
            this.lvIgnore.Size = new System.Drawing.Size(430, 159);
            this.lvIgnore.TabIndex = 0;
            this.lvIgnore.UseCompatibleStateImageBehavior = false;
            this.lvIgnore.View = System.Windows.Forms.View.Details;
            this.lvIgnore.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lvIgnore_DrawColumnHeader);
            this.lvIgnore.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.lvIgnore_DrawItem);
            this.lvIgnore.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lvIgnore_DrawSubItem);
            this.lvIgnore.SelectedIndexChanged += new System.EventHandler(this.lvIgnore_SelectedIndexChanged);
            this.lvIgnore.DoubleClick += new System.EventHandler(this.lvIgnore_DoubleClick);
            this.lvIgnore.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvIgnore_KeyUp);
            // 
            // colName
            // 
            this.colName.Text = "名前";
            this.colName.Width = 97;
            // 
            // colDateEntry
            // 
            this.colDateEntry.Text = "登録日時";
            this.colDateEntry.Width = 134;
            // 
            // colPathIgnore
            // 
            this.colPathIgnore.Text = "ファイル";
            this.colPathIgnore.Width = 178;
            // 
            // laIgnore
            // 
            this.laIgnore.AutoSize = true;
            this.laIgnore.Location = new System.Drawing.Point(2, 3);
            this.laIgnore.Name = "laIgnore";
            this.laIgnore.Size = new System.Drawing.Size(157, 15);
            this.laIgnore.TabIndex = 3;
            this.laIgnore.Text = "実行していても無視するプロセス";
            // 
            // btRemove
            // 
            this.btRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.btRemove.Enabled = false;
            this.btRemove.Location = new System.Drawing.Point(119, 184);
            this.btRemove.Name = "btRemove";
            this.btRemove.Size = new System.Drawing.Size(65, 25);
            this.btRemove.TabIndex = 1;
            this.btRemove.Text = "解除";
            this.btRemove.UseVisualStyleBackColor = true;
            this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
            // 
            // tpWait
            // 
            this.tpWait.Controls.Add(this.dgActive);
            this.tpWait.Controls.Add(this.pbWatchProc);
            this.tpWait.Controls.Add(this.cxStrFrame);
            this.tpWait.Controls.Add(this.cxExtend);
            this.tpWait.Controls.Add(this.cxShowEach);
            this.tpWait.Controls.Add(this.btWatchProc);
            this.tpWait.Controls.Add(this.btExecute);
            this.tpWait.Controls.Add(this.btCheck);
            this.tpWait.Controls.Add(this.btIgnore);
            this.tpWait.Controls.Add(this.laIndicator);
            this.tpWait.Controls.Add(this.laStatus2);
            this.tpWait.Controls.Add(this.laWait);
            this.tpWait.Location = new System.Drawing.Point(4, 23);
            this.tpWait.Name = "tpWait";
            this.tpWait.Padding = new System.Windows.Forms.Padding(3);
            this.tpWait.Size = new System.Drawing.Size(432, 209);
            this.tpWait.TabIndex = 0;
            this.tpWait.Text = "終了待";
            this.tpWait.UseVisualStyleBackColor = true;
            this.tpWait.SizeChanged += new System.EventHandler(this.tpWait_SizeChanged);
            // 
            // dgActive
            // 
            this.dgActive.AllowUserToAddRows = false;
            this.dgActive.AllowUserToDeleteRows = false;
            this.dgActive.AllowUserToOrderColumns = true;
            this.dgActive.AllowUserToResizeRows = false;
            this.dgActive.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgActive.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgActive.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgActive.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dgActive.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgActive.ColumnHeadersHeight = 22;
            this.dgActive.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgActive.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.coDescription,
            this.coCompany,
            this.coFile,
            this.coCertify,
            this.coSession,
            this.coPid,
            this.coDate,
            this.coCmdLine,
            this.coPriority,
            this.coCpuCycle,
            this.coCpuUser,
            this.coCpuKernel,
            this.coCpuTime,
            this.coCpuCycleDelta,
            this.coCpuUserDelta,
            this.coCpuKernelDelta,
            this.coCpuTatalDelta,
            this.coCpu,
            this.coPrivate,
            this.coPrivatePeak,
            this.coVirtual,
            this.coVirtualMax,
            this.coWsPrivate,
            this.coWs,
            this.coWsMax,
            this.coContextSwitch,
            this.coContextSwitchesDelta,
            this.coPageFault,
            this.coHardFault,
            this.coIoReadCount,
            this.coIoWriteCount,
            this.coIoOtherCount,
            this.coIoRead,
            this.coIoWrite,
            this.coIoOther,
            this.coIoTotal,
            this.coIoReadDelta,
            this.coIoWriteDelta,
            this.coIoOtherDelta,
            this.coIoTotalDelta,
            this.coDiskReadCount,
            this.coDiskWriteCount,
            this.coDiskFlashCount,
            this.coDiskRead,
            this.coDiskWrite,
            this.coDiskTotal,
            this.coDiskReadDelta,
            this.coDiskWriteDelta,
            this.coDiskTotalDelta,
            this.coNetReceive,
            this.coNetSend,
            this.coNetTotal,
            this.coNetReceiveDelta,
            this.coNetSendDelta,
            this.coNetTotalDelta,
            this.coThreads,
            this.coHandles,
            this.coPpid});
            this.dgActive.ContextMenuStrip = this.ctMenu;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.Format = "N0";
            dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgActive.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgActive.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.dgActive.Location = new System.Drawing.Point(0, 22);
            this.dgActive.Margin = new System.Windows.Forms.Padding(2);
            this.dgActive.Name = "dgActive";
            this.dgActive.ReadOnly = true;
            this.dgActive.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgActive.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgActive.RowHeadersWidth = 120;
            this.dgActive.RowTemplate.Height = 20;
            this.dgActive.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dgActive.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgActive.Size = new System.Drawing.Size(430, 159);
            this.dgActive.TabIndex = 3;
            this.dgActive.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgActive_CellDoubleClick);
            this.dgActive.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgActive_CellFormatting);
            this.dgActive.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dgActive_CellPainting);
            this.dgActive.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgActive_ColumnHeaderMouseClick);
            this.dgActive.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgActive_DataError);
            this.dgActive.SelectionChanged += new System.EventHandler(this.dgActive_SelectionChanged);
            this.dgActive.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.dgActive_PreviewKeyDown);
            // 
            // coDescription
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.coDescription.DefaultCellStyle = dataGridViewCellStyle4;
            this.coDescription.HeaderText = "説明";
            this.coDescription.MinimumWidth = 2;
            this.coDescription.Name = "coDescription";
            this.coDescription.ReadOnly = true;
            this.coDescription.Width = 115;
            // 
            // coCompany
            // 
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.coCompany.DefaultCellStyle = dataGridViewCellStyle5;
            this.coCompany.HeaderText = "発行元";
            this.coCompany.MinimumWidth = 2;
            this.coCompany.Name = "coCompany";
            this.coCompany.ReadOnly = true;
            this.coCompany.Width = 78;
            // 
            // coFile
            // 
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.coFile.DefaultCellStyle = dataGridViewCellStyle6;
            this.coFile.HeaderText = "ファイル";
            this.coFile.MinimumWidth = 2;
            this.coFile.Name = "coFile";
            this.coFile.ReadOnly = true;
            this.coFile.Width = 126;
            // 
            // coCertify
            // 
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.coCertify.DefaultCellStyle = dataGridViewCellStyle7;
            this.coCertify.HeaderText = "署名認証";
            this.coCertify.MinimumWidth = 2;
            this.coCertify.Name = "coCertify";
            this.coCertify.ReadOnly = true;
            // 
            // coSession
            // 
            this.coSession.HeaderText = "Session";
            this.coSession.MinimumWidth = 2;
            this.coSession.Name = "coSession";
            this.coSession.ReadOnly = true;
            this.coSession.ToolTipText = "Session ID";
            this.coSession.Width = 52;
            // 
            // coPid
            // 
            dataGridViewCellStyle8.NullValue = null;
            this.coPid.DefaultCellStyle = dataGridViewCellStyle8;
            this.coPid.HeaderText = "PID";
            this.coPid.MinimumWidth = 2;
            this.coPid.Name = "coPid";
            this.coPid.ReadOnly = true;
            this.coPid.ToolTipText = "Process ID";
            this.coPid.Width = 44;
            // 
            // coDate
            // 
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.coDate.DefaultCellStyle = dataGridViewCellStyle9;
            this.coDate.HeaderText = "開始日時";
            this.coDate.MinimumWidth = 2;
            this.coDate.Name = "coDate";
            this.coDate.ReadOnly = true;
            this.coDate.Width = 97;
            // 
            // coCmdLine
            // 
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.coCmdLine.DefaultCellStyle = dataGridViewCellStyle10;
            this.coCmdLine.HeaderText = "Command line";
            this.coCmdLine.MinimumWidth = 2;
            this.coCmdLine.Name = "coCmdLine";
            this.coCmdLine.ReadOnly = true;
            this.coCmdLine.Width = 126;
            // 
            // coPriority
            // 
            this.coPriority.HeaderText = "Priority";
            this.coPriority.MinimumWidth = 2;
            this.coPriority.Name = "coPriority";
            this.coPriority.ReadOnly = true;
            this.coPriority.ToolTipText = "Base priority";
            this.coPriority.Width = 50;
            // 
            // coCpuCycle
            // 
            dataGridViewCellStyle11.NullValue = null;
            this.coCpuCycle.DefaultCellStyle = dataGridViewCellStyle11;
            this.coCpuCycle.HeaderText = "CPU cycle";
            this.coCpuCycle.MinimumWidth = 2;
            this.coCpuCycle.Name = "coCpuCycle";
            this.coCpuCycle.ReadOnly = true;
            this.coCpuCycle.Width = 131;
            // 
            // coCpuUser
            // 
            dataGridViewCellStyle12.Format = "d\\:hh\\:mm\\:ss\\.fff";
            this.coCpuUser.DefaultCellStyle = dataGridViewCellStyle12;
            this.coCpuUser.HeaderText = "CPU user";
            this.coCpuUser.MinimumWidth = 2;
            this.coCpuUser.Name = "coCpuUser";
            this.coCpuUser.ReadOnly = true;
            this.coCpuUser.ToolTipText = "CPU user time [日:時:分:秒]";
            this.coCpuUser.Width = 78;
            // 
            // coCpuKernel
            // 
            dataGridViewCellStyle13.Format = "d\\:hh\\:mm\\:ss\\.fff";
            this.coCpuKernel.DefaultCellStyle = dataGridViewCellStyle13;
            this.coCpuKernel.HeaderText = "CPU kernel";
            this.coCpuKernel.MinimumWidth = 2;
            this.coCpuKernel.Name = "coCpuKernel";
            this.coCpuKernel.ReadOnly = true;
            this.coCpuKernel.ToolTipText = "CPU kernel time [日:時:分:秒]";
            this.coCpuKernel.Width = 97;
            // 
            // coCpuTime
            // 
            dataGridViewCellStyle14.Format = "d\\:hh\\:mm\\:ss\\.fff";
            dataGridViewCellStyle14.NullValue = null;
            this.coCpuTime.DefaultCellStyle = dataGridViewCellStyle14;
            this.coCpuTime.HeaderText = "CPU";
            this.coCpuTime.MinimumWidth = 2;
            this.coCpuTime.Name = "coCpuTime";
            this.coCpuTime.ReadOnly = true;
            this.coCpuTime.ToolTipText = "CPU User+Kernel time [日:時:分:秒]";
            this.coCpuTime.Width = 97;
            // 
            // coCpuCycleDelta
            // 
            this.coCpuCycleDelta.HeaderText = "CPU cycle Δ";
            this.coCpuCycleDelta.MinimumWidth = 2;
            this.coCpuCycleDelta.Name = "coCpuCycleDelta";
            this.coCpuCycleDelta.ReadOnly = true;
            this.coCpuCycleDelta.ToolTipText = "CPU cycle delta";
            this.coCpuCycleDelta.Width = 97;
            // 
            // coCpuUserDelta
            // 
            dataGridViewCellStyle15.Format = "#,0.000;\"0\"";
            this.coCpuUserDelta.DefaultCellStyle = dataGridViewCellStyle15;
            this.coCpuUserDelta.HeaderText = "CPU user Δ";
            this.coCpuUserDelta.MinimumWidth = 2;
            this.coCpuUserDelta.Name = "coCpuUserDelta";
            this.coCpuUserDelta.ReadOnly = true;
            this.coCpuUserDelta.ToolTipText = "CPU user time delta [秒]";
            this.coCpuUserDelta.Width = 85;
            // 
            // coCpuKernelDelta
            // 
            dataGridViewCellStyle16.Format = "#,0.000;\"0\"";
            this.coCpuKernelDelta.DefaultCellStyle = dataGridViewCellStyle16;
            this.coCpuKernelDelta.HeaderText = "CPU kernel Δ";
            this.coCpuKernelDelta.MinimumWidth = 2;
            this.coCpuKernelDelta.Name = "coCpuKernelDelta";
            this.coCpuKernelDelta.ReadOnly = true;
            this.coCpuKernelDelta.ToolTipText = "CPU kernel time delta [秒]";
            this.coCpuKernelDelta.Width = 85;
            // 
            // coCpuTatalDelta
            // 
            dataGridViewCellStyle17.Format = "#,0.000;\"0\"";
            this.coCpuTatalDelta.DefaultCellStyle = dataGridViewCellStyle17;
            this.coCpuTatalDelta.HeaderText = "CPU Δ";
            this.coCpuTatalDelta.MinimumWidth = 2;
            this.coCpuTatalDelta.Name = "coCpuTatalDelta";
            this.coCpuTatalDelta.ReadOnly = true;
            this.coCpuTatalDelta.ToolTipText = "CPU user+kernel time delta [秒]";
            this.coCpuTatalDelta.Width = 56;
            // 
            // coCpu
            // 
            dataGridViewCellStyle18.Format = "0.00;\"0\"";
            this.coCpu.DefaultCellStyle = dataGridViewCellStyle18;
            this.coCpu.HeaderText = "CPU Δ%";
            this.coCpu.MinimumWidth = 2;
            this.coCpu.Name = "coCpu";
            this.coCpu.ReadOnly = true;
            this.coCpu.ToolTipText = "CPU usage [%]";
            this.coCpu.Width = 56;
            // 
            // coPrivate
            // 
            dataGridViewCellStyle19.NullValue = null;
            this.coPrivate.DefaultCellStyle = dataGridViewCellStyle19;
            this.coPrivate.HeaderText = "Private";
            this.coPrivate.MinimumWidth = 2;
            this.coPrivate.Name = "coPrivate";
            this.coPrivate.ReadOnly = true;
            this.coPrivate.ToolTipText = "Memory private [KB]";
            this.coPrivate.Width = 65;
            // 
            // coPrivatePeak
            // 
            this.coPrivatePeak.HeaderText = "Private peak";
            this.coPrivatePeak.MinimumWidth = 2;
            this.coPrivatePeak.Name = "coPrivatePeak";
            this.coPrivatePeak.ReadOnly = true;
            this.coPrivatePeak.ToolTipText = "Memory private peak [KB]";
            this.coPrivatePeak.Width = 81;
            // 
            // coVirtual
            // 
            dataGridViewCellStyle20.NullValue = null;
            this.coVirtual.DefaultCellStyle = dataGridViewCellStyle20;
            this.coVirtual.HeaderText = "Virtual";
            this.coVirtual.MinimumWidth = 2;
            this.coVirtual.Name = "coVirtual";
            this.coVirtual.ReadOnly = true;
            this.coVirtual.ToolTipText = "Memory virtual [KB]";
            this.coVirtual.Width = 65;
            // 
            // coVirtualMax
            // 
            this.coVirtualMax.HeaderText = "Virtual peak";
            this.coVirtualMax.MinimumWidth = 2;
            this.coVirtualMax.Name = "coVirtualMax";
            this.coVirtualMax.ReadOnly = true;
            this.coVirtualMax.ToolTipText = "Memory virtual peak [KB]";
            this.coVirtualMax.Width = 78;
            // 
            // coWsPrivate
            // 
            this.coWsPrivate.HeaderText = "WS private";
            this.coWsPrivate.MinimumWidth = 2;
            this.coWsPrivate.Name = "coWsPrivate";
            this.coWsPrivate.ReadOnly = true;
            this.coWsPrivate.ToolTipText = "Memory working set private [KB]";
            this.coWsPrivate.Width = 73;
            // 
            // coWs
            // 
            this.coWs.HeaderText = "WS";
            this.coWs.MinimumWidth = 2;
            this.coWs.Name = "coWs";
            this.coWs.ReadOnly = true;
            this.coWs.ToolTipText = "Memory working set [KB]";
            this.coWs.Width = 54;
            // 
            // coWsMax
            // 
            this.coWsMax.HeaderText = "WS peak";
            this.coWsMax.MinimumWidth = 2;
            this.coWsMax.Name = "coWsMax";
            this.coWsMax.ReadOnly = true;
            this.coWsMax.ToolTipText = "Memory working set peak [KB]";
            this.coWsMax.Width = 60;
            // 
            // coContextSwitch
            // 
            this.coContextSwitch.HeaderText = "Context switch";
            this.coContextSwitch.MinimumWidth = 2;
            this.coContextSwitch.Name = "coContextSwitch";
            this.coContextSwitch.ReadOnly = true;
            this.coContextSwitch.Width = 97;
            // 
            // coContextSwitchesDelta
            // 
            this.coContextSwitchesDelta.HeaderText = "Context switch Δ";
            this.coContextSwitchesDelta.MinimumWidth = 2;
            this.coContextSwitchesDelta.Name = "coContextSwitchesDelta";
            this.coContextSwitchesDelta.ReadOnly = true;
            this.coContextSwitchesDelta.ToolTipText = "Context switch delta";
            this.coContextSwitchesDelta.Width = 109;
            // 
            // coPageFault
            // 
            this.coPageFault.HeaderText = "Page fault";
            this.coPageFault.MinimumWidth = 2;
            this.coPageFault.Name = "coPageFault";
            this.coPageFault.ReadOnly = true;
            this.coPageFault.ToolTipText = "Memory page fault";
            this.coPageFault.Width = 79;
            // 
            // coHardFault
            // 
            this.coHardFault.HeaderText = "Hard fault";
            this.coHardFault.MinimumWidth = 2;
            this.coHardFault.Name = "coHardFault";
            this.coHardFault.ReadOnly = true;
            this.coHardFault.ToolTipText = "Memory hard fault";
            this.coHardFault.Width = 72;
            // 
            // coIoReadCount
            // 
            this.coIoReadCount.HeaderText = "I/O read count";
            this.coIoReadCount.MinimumWidth = 2;
            this.coIoReadCount.Name = "coIoReadCount";
            this.coIoReadCount.ReadOnly = true;
            // 
            // coIoWriteCount
            // 
            this.coIoWriteCount.HeaderText = "I/O write count";
            this.coIoWriteCount.MinimumWidth = 2;
            this.coIoWriteCount.Name = "coIoWriteCount";
            this.coIoWriteCount.ReadOnly = true;
            // 
            // coIoOtherCount
            // 
            this.coIoOtherCount.HeaderText = "I/O other count";
            this.coIoOtherCount.MinimumWidth = 2;
            this.coIoOtherCount.Name = "coIoOtherCount";
            this.coIoOtherCount.ReadOnly = true;
            // 
            // coIoRead
            // 
            this.coIoRead.HeaderText = "I/O read";
            this.coIoRead.MinimumWidth = 2;
            this.coIoRead.Name = "coIoRead";
            this.coIoRead.ReadOnly = true;
            this.coIoRead.ToolTipText = "I/O read [B]";
            this.coIoRead.Width = 104;
            // 
            // coIoWrite
            // 
            this.coIoWrite.HeaderText = "I/O write";
            this.coIoWrite.MinimumWidth = 2;
            this.coIoWrite.Name = "coIoWrite";
            this.coIoWrite.ReadOnly = true;
            this.coIoWrite.ToolTipText = "I/O write [B]";
            this.coIoWrite.Width = 90;
            // 
            // coIoOther
            // 
            this.coIoOther.HeaderText = "I/O other";
            this.coIoOther.MinimumWidth = 2;
            this.coIoOther.Name = "coIoOther";
            this.coIoOther.ReadOnly = true;
            this.coIoOther.ToolTipText = "I/O other [B]";
            this.coIoOther.Width = 90;
            // 
            // coIoTotal
            // 
            this.coIoTotal.HeaderText = "I/O";
            this.coIoTotal.MinimumWidth = 2;
            this.coIoTotal.Name = "coIoTotal";
            this.coIoTotal.ReadOnly = true;
            this.coIoTotal.ToolTipText = "I/O read+write+other [B]";
            this.coIoTotal.Width = 104;
            // 
            // coIoReadDelta
            // 
            this.coIoReadDelta.HeaderText = "I/O read Δ";
            this.coIoReadDelta.MinimumWidth = 2;
            this.coIoReadDelta.Name = "coIoReadDelta";
            this.coIoReadDelta.ReadOnly = true;
            this.coIoReadDelta.ToolTipText = "I/O read delta [B]";
            this.coIoReadDelta.Width = 72;
            // 
            // coIoWriteDelta
            // 
            this.coIoWriteDelta.HeaderText = "I/O write Δ";
            this.coIoWriteDelta.MinimumWidth = 2;
            this.coIoWriteDelta.Name = "coIoWriteDelta";
            this.coIoWriteDelta.ReadOnly = true;
            this.coIoWriteDelta.ToolTipText = "I/O write delta [B]";
            this.coIoWriteDelta.Width = 75;
            // 
            // coIoOtherDelta
            // 
            this.coIoOtherDelta.HeaderText = "I/O other Δ";
            this.coIoOtherDelta.MinimumWidth = 2;
            this.coIoOtherDelta.Name = "coIoOtherDelta";
            this.coIoOtherDelta.ReadOnly = true;
            this.coIoOtherDelta.ToolTipText = "I/O other delta [B]";
            this.coIoOtherDelta.Width = 76;
            // 
            // coIoTotalDelta
            // 
            this.coIoTotalDelta.HeaderText = "I/O Δ";
            this.coIoTotalDelta.MinimumWidth = 2;
            this.coIoTotalDelta.Name = "coIoTotalDelta";
            this.coIoTotalDelta.ReadOnly = true;
            this.coIoTotalDelta.ToolTipText = "I/O read+write+other delta [B]";
            this.coIoTotalDelta.Width = 72;
            // 
            // coDiskReadCount
            // 
            this.coDiskReadCount.HeaderText = "Disk read count";
            this.coDiskReadCount.MinimumWidth = 2;
            this.coDiskReadCount.Name = "coDiskReadCount";
            this.coDiskReadCount.ReadOnly = true;
            this.coDiskReadCount.ToolTipText = "Disk read operation count";
            this.coDiskReadCount.Width = 105;
            // 
            // coDiskWriteCount
            // 
            this.coDiskWriteCount.HeaderText = "Disk write count";
            this.coDiskWriteCount.MinimumWidth = 2;
            this.coDiskWriteCount.Name = "coDiskWriteCount";
            this.coDiskWriteCount.ReadOnly = true;
            this.coDiskWriteCount.ToolTipText = "Disk write operation count";
            this.coDiskWriteCount.Width = 105;
            // 
            // coDiskFlashCount
            // 
            this.coDiskFlashCount.HeaderText = "Disk flash count";
            this.coDiskFlashCount.MinimumWidth = 2;
            this.coDiskFlashCount.Name = "coDiskFlashCount";
            this.coDiskFlashCount.ReadOnly = true;
            this.coDiskFlashCount.ToolTipText = "Disk flash operation count";
            this.coDiskFlashCount.Width = 105;
            // 
            // coDiskRead
            // 
            this.coDiskRead.HeaderText = "Disk read";
            this.coDiskRead.MinimumWidth = 2;
            this.coDiskRead.Name = "coDiskRead";
            this.coDiskRead.ReadOnly = true;
            this.coDiskRead.ToolTipText = "Disk read [B]";
            this.coDiskRead.Width = 97;
            // 
            // coDiskWrite
            // 
            this.coDiskWrite.HeaderText = "Disk write";
            this.coDiskWrite.MinimumWidth = 2;
            this.coDiskWrite.Name = "coDiskWrite";
            this.coDiskWrite.ReadOnly = true;
            this.coDiskWrite.ToolTipText = "Disk write [B]";
            this.coDiskWrite.Width = 97;
            // 
            // coDiskTotal
            // 
            this.coDiskTotal.HeaderText = "Disk";
            this.coDiskTotal.MinimumWidth = 2;
            this.coDiskTotal.Name = "coDiskTotal";
            this.coDiskTotal.ReadOnly = true;
            this.coDiskTotal.ToolTipText = "Disk read+write [B]";
            this.coDiskTotal.Width = 97;
            // 
            // coDiskReadDelta
            // 
            this.coDiskReadDelta.HeaderText = "Disk read Δ";
            this.coDiskReadDelta.MinimumWidth = 2;
            this.coDiskReadDelta.Name = "coDiskReadDelta";
            this.coDiskReadDelta.ReadOnly = true;
            this.coDiskReadDelta.ToolTipText = "Disk read delta [B]";
            this.coDiskReadDelta.Width = 81;
            // 
            // coDiskWriteDelta
            // 
            this.coDiskWriteDelta.HeaderText = "Disk write Δ";
            this.coDiskWriteDelta.MinimumWidth = 2;
            this.coDiskWriteDelta.Name = "coDiskWriteDelta";
            this.coDiskWriteDelta.ReadOnly = true;
            this.coDiskWriteDelta.ToolTipText = "Disk write delta [B]";
            this.coDiskWriteDelta.Width = 81;
            // 
            // coDiskTotalDelta
            // 
            this.coDiskTotalDelta.HeaderText = "Disk Δ";
            this.coDiskTotalDelta.MinimumWidth = 2;
            this.coDiskTotalDelta.Name = "coDiskTotalDelta";
            this.coDiskTotalDelta.ReadOnly = true;
            this.coDiskTotalDelta.ToolTipText = "Disk read+write delta [B]";
            this.coDiskTotalDelta.Width = 81;
            // 
            // coNetReceive
            // 
            this.coNetReceive.HeaderText = "Net receive";
            this.coNetReceive.MinimumWidth = 2;
            this.coNetReceive.Name = "coNetReceive";
            this.coNetReceive.ReadOnly = true;
            this.coNetReceive.ToolTipText = "Network receive [B]";
            this.coNetReceive.Width = 90;
            // 
            // coNetSend
            // 
            this.coNetSend.HeaderText = "Net send";
            this.coNetSend.Name = "coNetSend";
            this.coNetSend.ReadOnly = true;
            this.coNetSend.ToolTipText = "Network send [B]";
            this.coNetSend.Width = 90;
            // 
            // coNetTotal
            // 
            this.coNetTotal.HeaderText = "Net";
            this.coNetTotal.Name = "coNetTotal";
            this.coNetTotal.ReadOnly = true;
            this.coNetTotal.ToolTipText = "Network receive+send [B]";
            this.coNetTotal.Width = 90;
            // 
            // coNetReceiveDelta
            // 
            this.coNetReceiveDelta.HeaderText = "Net receive Δ";
            this.coNetReceiveDelta.Name = "coNetReceiveDelta";
            this.coNetReceiveDelta.ReadOnly = true;
            this.coNetReceiveDelta.ToolTipText = "Network receive delta [B]";
            this.coNetReceiveDelta.Width = 78;
            // 
            // coNetSendDelta
            // 
            this.coNetSendDelta.HeaderText = "Net send Δ";
            this.coNetSendDelta.Name = "coNetSendDelta";
            this.coNetSendDelta.ReadOnly = true;
            this.coNetSendDelta.ToolTipText = "Network send delta [B] ";
            this.coNetSendDelta.Width = 78;
            // 
            // coNetTotalDelta
            // 
            this.coNetTotalDelta.HeaderText = "Net Δ";
            this.coNetTotalDelta.MinimumWidth = 2;
            this.coNetTotalDelta.Name = "coNetTotalDelta";
            this.coNetTotalDelta.ReadOnly = true;
            this.coNetTotalDelta.ToolTipText = "Network receive+send delta [B]";
            this.coNetTotalDelta.Width = 78;
            // 
            // coThreads
            // 
            this.coThreads.HeaderText = "Thread";
            this.coThreads.MinimumWidth = 2;
            this.coThreads.Name = "coThreads";
            this.coThreads.ReadOnly = true;
            this.coThreads.Width = 55;
            // 
            // coHandles
            // 
            dataGridViewCellStyle21.NullValue = null;
            this.coHandles.DefaultCellStyle = dataGridViewCellStyle21;
            this.coHandles.HeaderText = "Handle";
            this.coHandles.MinimumWidth = 2;
            this.coHandles.Name = "coHandles";
            this.coHandles.ReadOnly = true;
            this.coHandles.Width = 54;
            // 
            // coPpid
            // 
            dataGridViewCellStyle22.Format = "0;\"\"";
            dataGridViewCellStyle22.NullValue = null;
            this.coPpid.DefaultCellStyle = dataGridViewCellStyle22;
            this.coPpid.HeaderText = "Parent";
            this.coPpid.MinimumWidth = 2;
            this.coPpid.Name = "coPpid";
            this.coPpid.ReadOnly = true;
            this.coPpid.ToolTipText = "Parent process ID";
            this.coPpid.Width = 47;
            // 
            // pbWatchProc
            // 
            this.pbWatchProc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.pbWatchProc.Location = new System.Drawing.Point(228, 184);
            this.pbWatchProc.Name = "pbWatchProc";
            this.pbWatchProc.Size = new System.Drawing.Size(65, 25);
            this.pbWatchProc.TabIndex = 11;
            this.pbWatchProc.TabStop = false;
            this.pbWatchProc.Visible = false;
            // 
            // cxStrFrame
            // 
            this.cxStrFrame.AutoSize = true;
            this.cxStrFrame.BackColor = System.Drawing.Color.Gray;
            this.cxStrFrame.ForeColor = System.Drawing.SystemColors.Control;
            this.cxStrFrame.Location = new System.Drawing.Point(347, 24);
            this.cxStrFrame.Name = "cxStrFrame";
            this.cxStrFrame.Size = new System.Drawing.Size(62, 19);
            this.cxStrFrame.TabIndex = 4;
            this.cxStrFrame.Text = "文字縁";
            this.cxStrFrame.UseVisualStyleBackColor = false;
            this.cxStrFrame.CheckedChanged += new System.EventHandler(this.cxStrFrame_CheckedChanged);
            // 
            // cxExtend
            // 
            this.cxExtend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cxExtend.AutoSize = true;
            this.cxExtend.ContextMenuStrip = this.ctMenu;
            this.cxExtend.Location = new System.Drawing.Point(383, 2);
            this.cxExtend.Name = "cxExtend";
            this.cxExtend.Size = new System.Drawing.Size(50, 19);
            this.cxExtend.TabIndex = 2;
            this.cxExtend.Text = "拡張";
            this.cxExtend.UseVisualStyleBackColor = true;
            this.cxExtend.CheckedChanged += new System.EventHandler(this.cxExtend_CheckedChanged);
            // 
            // cxShowEach
            // 
            this.cxShowEach.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cxShowEach.AutoSize = true;
            this.cxShowEach.Location = new System.Drawing.Point(327, 2);
            this.cxShowEach.Name = "cxShowEach";
            this.cxShowEach.Size = new System.Drawing.Size(50, 19);
            this.cxShowEach.TabIndex = 1;
            this.cxShowEach.Text = "個別";
            this.cxShowEach.UseVisualStyleBackColor = true;
            this.cxShowEach.CheckedChanged += new System.EventHandler(this.cxShowEach_CheckedChanged);
            // 
            // btWatchProc
            // 
            this.btWatchProc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.btWatchProc.Enabled = false;
            this.btWatchProc.Location = new System.Drawing.Point(228, 184);
            this.btWatchProc.Name = "btWatchProc";
            this.btWatchProc.Size = new System.Drawing.Size(65, 25);
            this.btWatchProc.TabIndex = 8;
            this.btWatchProc.Text = "監視";
            this.btWatchProc.UseVisualStyleBackColor = true;
            this.btWatchProc.Click += new System.EventHandler(this.btWatchProcClick);
            // 
            // btExecute
            // 
            this.btExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btExecute.AutoSize = true;
            this.btExecute.Location = new System.Drawing.Point(6, 184);
            this.btExecute.Name = "btExecute";
            this.btExecute.Size = new System.Drawing.Size(65, 25);
            this.btExecute.TabIndex = 5;
            this.btExecute.Text = "即実行";
            this.btExecute.UseVisualStyleBackColor = true;
            this.btExecute.Click += new System.EventHandler(this.btExecute_Click);
            // 
            // btCheck
            // 
            this.btCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.btCheck.Enabled = false;
            this.btCheck.Location = new System.Drawing.Point(86, 184);
            this.btCheck.Name = "btCheck";
            this.btCheck.Size = new System.Drawing.Size(65, 25);
            this.btCheck.TabIndex = 6;
            this.btCheck.Text = "確認";
            this.btCheck.UseVisualStyleBackColor = true;
            this.btCheck.Click += new System.EventHandler(this.btCheck_Click);
            // 
            // btIgnore
            // 
            this.btIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.btIgnore.Enabled = false;
            this.btIgnore.Location = new System.Drawing.Point(157, 184);
            this.btIgnore.Name = "btIgnore";
            this.btIgnore.Size = new System.Drawing.Size(65, 25);
            this.btIgnore.TabIndex = 7;
            this.btIgnore.Text = csMenuValidIgnore;
            this.btIgnore.UseVisualStyleBackColor = true;
            this.btIgnore.Click += new System.EventHandler(this.btIgnore_Click);
            // 
            // laIndicator
            // 
            this.laIndicator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.laIndicator.Location = new System.Drawing.Point(3, 187);
            this.laIndicator.Name = "laIndicator";
            this.laIndicator.Size = new System.Drawing.Size(427, 20);
            this.laIndicator.TabIndex = 10;
            this.laIndicator.Text = "　";
            this.laIndicator.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.laIndicator.DoubleClick += new System.EventHandler(this.laIndicator_DoubleClick);
            // 
            // laStatus2
            // 
            this.laStatus2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.laStatus2.Location = new System.Drawing.Point(312, 190);
            this.laStatus2.Name = "laStatus2";
            this.laStatus2.Size = new System.Drawing.Size(114, 12);
            this.laStatus2.TabIndex = 9;
            this.laStatus2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // laWait
            // 
            this.laWait.AutoEllipsis = true;
            this.laWait.AutoSize = true;
            this.laWait.Location = new System.Drawing.Point(2, 3);
            this.laWait.Margin = new System.Windows.Forms.Padding(0);
            this.laWait.Name = "laWait";
            this.laWait.Size = new System.Drawing.Size(99, 15);
            this.laWait.TabIndex = 0;
            this.laWait.Text = "終了待ちのプロセス";
            this.laWait.DoubleClick += new System.EventHandler(this.laWait_DoubleClick);
            this.laWait.MouseUp += new System.Windows.Forms.MouseEventHandler(this.laWait_MouseUp);
            // 
            // laReset
            // 
            this.laReset.AutoSize = true;
            this.laReset.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.laReset.Location = new System.Drawing.Point(303, 26);
            this.laReset.Name = "laReset";
            this.laReset.Size = new System.Drawing.Size(17, 17);
            this.laReset.TabIndex = 1;
            this.laReset.Text = "R";
            this.ttGeneral.SetToolTip(this.laReset, "loCache, loActive, lxIgnoreXx 等を\r\nReset するように指示します。");
            this.laReset.Click += new System.EventHandler(this.laReset_Click);
            // 
            // tabWellaRex
            // 
            this.tabWellaRex.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabWellaRex.Controls.Add(this.tpWait);
            this.tabWellaRex.Controls.Add(this.tpIgnore);
            this.tabWellaRex.Controls.Add(this.tpSchedule);
            this.tabWellaRex.Controls.Add(this.tpSettings);
            this.tabWellaRex.Controls.Add(this.tpInformation);
            this.tabWellaRex.ItemSize = new System.Drawing.Size(58, 19);
            this.tabWellaRex.Location = new System.Drawing.Point(2, 25);
            this.tabWellaRex.Name = "tabWellaRex";
            this.tabWellaRex.Padding = new System.Drawing.Point(3, 3);
            this.tabWellaRex.SelectedIndex = 0;
            this.tabWellaRex.Size = new System.Drawing.Size(440, 236);
            this.tabWellaRex.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabWellaRex.TabIndex = 3;
            this.tabWellaRex.SelectedIndexChanged += new System.EventHandler(this.tabWellaRex_SelectedIndexChanged);
            this.tabWellaRex.DoubleClick += new System.EventHandler(this.tabWellaRexDoubleClick);
            // 
            // niWellaRex
            // 
            this.niWellaRex.ContextMenuStrip = this.ctMenu;
            this.niWellaRex.MouseUp += new System.Windows.Forms.MouseEventHandler(this.niWellaRex_MouseUp);
            // 
            // ttGeneral
            // 
            this.ttGeneral.AutoPopDelay = 10000;
            this.ttGeneral.InitialDelay = 500;
            this.ttGeneral.ReshowDelay = 100;
            this.ttGeneral.ShowAlways = true;
            // 
            // cxTimer
            // 
            this.cxTimer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cxTimer.AutoSize = true;
            this.cxTimer.Location = new System.Drawing.Point(333, 14);
            this.cxTimer.Name = "cxTimer";
            this.cxTimer.Size = new System.Drawing.Size(62, 19);
            this.cxTimer.TabIndex = 2;
            this.cxTimer.Text = csMenuTimer;
            this.cxTimer.UseVisualStyleBackColor = true;
            this.cxTimer.CheckedChanged += new System.EventHandler(this.cxTimer_CheckedChanged);
            // 
            // pnCpu
            // 
            this.pnCpu.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnCpu.ContextMenuStrip = this.ctMenu;
            this.pnCpu.Location = new System.Drawing.Point(331, 5);
            this.pnCpu.Name = "pnCpu";
            this.pnCpu.Size = new System.Drawing.Size(52, 37);
            this.pnCpu.TabIndex = 4;
            this.pnCpu.Paint += new System.Windows.Forms.PaintEventHandler(this.PnCpuPaint);
            this.pnCpu.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnCpu.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PanelMouseUp);
            // 
            // pnRight
            // 
            this.pnRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnRight.ContextMenuStrip = this.ctMenu;
            this.pnRight.Location = new System.Drawing.Point(387, 5);
            this.pnRight.Name = "pnRight";
            this.pnRight.Size = new System.Drawing.Size(52, 37);
            this.pnRight.TabIndex = 5;
            this.pnRight.Paint += new System.Windows.Forms.PaintEventHandler(this.PnRightPaint);
            this.pnRight.DoubleClick += new System.EventHandler(this.PanelDoubleClick);
            this.pnRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PanelMouseUp);
            // 
            // tmHome
            // 
            this.tmHome.Interval = 300000;
            this.tmHome.Tick += new System.EventHandler(this.tmHomeTick);
            // 
            // ufWellaRex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(443, 263);
            this.ContextMenuStrip = this.ctMenu;
            this.Controls.Add(this.laReset);
            this.Controls.Add(this.cxTimer);
            this.Controls.Add(this.pnRight);
            this.Controls.Add(this.pnCpu);
            this.Controls.Add(this.tabWellaRex);
            this.Controls.Add(this.laStatus);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.KeyPreview = true;
            this.Name = "ufWellaRex";
            this.ShowIcon = false;
            this.Text = "WellaRex";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufWellaRex_FormClosing);
            this.Load += new System.EventHandler(this.ufWellaRex_Load);
            this.Shown += new System.EventHandler(this.ufWellaRex_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ufWellaRex_KeyDown);
            this.tpInformation.ResumeLayout(false);
            this.tpInformation.PerformLayout();
            this.ctMenu.ResumeLayout(false);
            this.tpSchedule.ResumeLayout(false);
            this.tpSchedule.PerformLayout();
            this.grDialog.ResumeLayout(false);
            this.grDialog.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTimeOut)).EndInit();
            this.grSchedule.ResumeLayout(false);
            this.grSchedule.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAfter)).EndInit();
            this.tpSettings.ResumeLayout(false);
            this.tpSettings.PerformLayout();
            this.grMode.ResumeLayout(false);
            this.grMode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudUpdateView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBattery)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWaitTime)).EndInit();
            this.tpIgnore.ResumeLayout(false);
            this.tpIgnore.PerformLayout();
            this.tpWait.ResumeLayout(false);
            this.tpWait.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgActive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbWatchProc)).EndInit();
            this.tabWellaRex.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion
    }
}
