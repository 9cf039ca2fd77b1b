using System.Windows.Forms;

namespace ToolServiceInterface {
    partial class FormMain : Form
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.grpGroupBox1 = new System.Windows.Forms.GroupBox();
            this.dgvSource = new System.Windows.Forms.DataGridView();
            this.NoSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TitleSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ValueSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.grpGroupBox2 = new System.Windows.Forms.GroupBox();
            this.dgvTarget = new System.Windows.Forms.DataGridView();
            this.NumberTarget = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TitleTarget = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ValueTarget = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PrgProgressBar = new System.Windows.Forms.ProgressBar();
            this.btnRead = new System.Windows.Forms.Button();
            this.btnWrite = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.BtnSettings = new System.Windows.Forms.Button();
            this.btnSCReset = new System.Windows.Forms.Button();
            this.bdsBindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.lblIPAndPort = new System.Windows.Forms.Label();
            this.txtHost = new System.Windows.Forms.TextBox();
            this.cmbComPort = new System.Windows.Forms.ComboBox();
            this.lblComPort = new System.Windows.Forms.Label();
            this.cmsContextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblGroup = new System.Windows.Forms.Label();
            this.cmbGroup = new System.Windows.Forms.ComboBox();
            this.btnTriggerCalibration = new System.Windows.Forms.Button();
            this.btnMotorCalibration = new System.Windows.Forms.Button();
            this.grpGroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSource)).BeginInit();
            this.grpGroupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTarget)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bdsBindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // grpGroupBox1
            // 
            resources.ApplyResources(this.grpGroupBox1, "grpGroupBox1");
            this.grpGroupBox1.Controls.Add(this.dgvSource);
            this.grpGroupBox1.Name = "grpGroupBox1";
            this.grpGroupBox1.TabStop = false;
            // 
            // dgvSource
            // 
            resources.ApplyResources(this.dgvSource, "dgvSource");
            this.dgvSource.BackgroundColor = System.Drawing.SystemColors.AppWorkspace;
            this.dgvSource.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSource.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NoSource,
            this.TitleSource,
            this.ValueSource});
            this.dgvSource.Name = "dgvSource";
            this.dgvSource.RowHeadersVisible = false;
            this.dgvSource.RowTemplate.Height = 25;
            // 
            // NoSource
            // 
            resources.ApplyResources(this.NoSource, "NoSource");
            this.NoSource.Name = "NoSource";
            this.NoSource.ReadOnly = true;
            this.NoSource.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // TitleSource
            // 
            resources.ApplyResources(this.TitleSource, "TitleSource");
            this.TitleSource.Name = "TitleSource";
            this.TitleSource.ReadOnly = true;
            this.TitleSource.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ValueSource
            // 
            resources.ApplyResources(this.ValueSource, "ValueSource");
            this.ValueSource.Name = "ValueSource";
            this.ValueSource.ReadOnly = true;
            this.ValueSource.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // grpGroupBox2
            // 
            resources.ApplyResources(this.grpGroupBox2, "grpGroupBox2");
            this.grpGroupBox2.Controls.Add(this.dgvTarget);
            this.grpGroupBox2.Name = "grpGroupBox2";
            this.grpGroupBox2.TabStop = false;
            // 
            // dgvTarget
            // 
            resources.ApplyResources(this.dgvTarget, "dgvTarget");
            this.dgvTarget.BackgroundColor = System.Drawing.SystemColors.AppWorkspace;
            this.dgvTarget.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTarget.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NumberTarget,
            this.TitleTarget,
            this.ValueTarget});
            this.dgvTarget.Name = "dgvTarget";
            this.dgvTarget.RowHeadersVisible = false;
            this.dgvTarget.RowTemplate.Height = 25;
            // 
            // NumberTarget
            // 
            resources.ApplyResources(this.NumberTarget, "NumberTarget");
            this.NumberTarget.Name = "NumberTarget";
            // 
            // TitleTarget
            // 
            resources.ApplyResources(this.TitleTarget, "TitleTarget");
            this.TitleTarget.Name = "TitleTarget";
            // 
            // ValueTarget
            // 
            resources.ApplyResources(this.ValueTarget, "ValueTarget");
            this.ValueTarget.Name = "ValueTarget";
            // 
            // PrgProgressBar
            // 
            resources.ApplyResources(this.PrgProgressBar, "PrgProgressBar");
            this.PrgProgressBar.Name = "PrgProgressBar";
            // 
            // btnRead
            // 
            resources.ApplyResources(this.btnRead, "btnRead");
            this.btnRead.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnRead.Name = "btnRead";
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new System.EventHandler(this.btnRead_ClickAsync);
            // 
            // btnWrite
            // 
            resources.ApplyResources(this.btnWrite, "btnWrite");
            this.btnWrite.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.UseVisualStyleBackColor = true;
            this.btnWrite.Click += new System.EventHandler(this.btnWrite_ClickAsync);
            // 
            // btnEdit
            // 
            resources.ApplyResources(this.btnEdit, "btnEdit");
            this.btnEdit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // BtnSettings
            // 
            resources.ApplyResources(this.BtnSettings, "BtnSettings");
            this.BtnSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.BtnSettings.Name = "BtnSettings";
            this.BtnSettings.UseVisualStyleBackColor = true;
            this.BtnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // btnSCReset
            // 
            resources.ApplyResources(this.btnSCReset, "btnSCReset");
            this.btnSCReset.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSCReset.Name = "btnSCReset";
            this.btnSCReset.UseVisualStyleBackColor = true;
            this.btnSCReset.Click += new System.EventHandler(this.btnSCReset_Click);
            // 
            // lblIPAndPort
            // 
            resources.ApplyResources(this.lblIPAndPort, "lblIPAndPort");
            this.lblIPAndPort.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblIPAndPort.Name = "lblIPAndPort";
            // 
            // txtHost
            // 
            resources.ApplyResources(this.txtHost, "txtHost");
            this.txtHost.ForeColor = System.Drawing.SystemColors.ControlText;
            this.txtHost.Name = "txtHost";
            this.txtHost.TextChanged += new System.EventHandler(this.txtHost_TextChanged);
            this.txtHost.Leave += new System.EventHandler(this.txtHost_Leave);
            // 
            // cmbComPort
            // 
            resources.ApplyResources(this.cmbComPort, "cmbComPort");
            this.cmbComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComPort.DropDownWidth = 236;
            this.cmbComPort.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmbComPort.FormattingEnabled = true;
            this.cmbComPort.Name = "cmbComPort";
            this.cmbComPort.SelectedIndexChanged += new System.EventHandler(this.cmbComPort_SelectedIndexChanged);
            this.cmbComPort.Leave += new System.EventHandler(this.cmbComPort_Leave);
            // 
            // lblComPort
            // 
            resources.ApplyResources(this.lblComPort, "lblComPort");
            this.lblComPort.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblComPort.Name = "lblComPort";
            // 
            // cmsContextMenuStrip1
            // 
            resources.ApplyResources(this.cmsContextMenuStrip1, "cmsContextMenuStrip1");
            this.cmsContextMenuStrip1.Name = "cmsContextMenuStrip1";
            // 
            // lblGroup
            // 
            resources.ApplyResources(this.lblGroup, "lblGroup");
            this.lblGroup.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblGroup.Name = "lblGroup";
            // 
            // cmbGroup
            // 
            resources.ApplyResources(this.cmbGroup, "cmbGroup");
            this.cmbGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbGroup.DropDownWidth = 236;
            this.cmbGroup.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmbGroup.FormattingEnabled = true;
            this.cmbGroup.Name = "cmbGroup";
            this.cmbGroup.SelectedIndexChanged += new System.EventHandler(this.cmbMaterialGroup_SelectedIndexChanged);
            // 
            // btnTriggerCalibration
            // 
            resources.ApplyResources(this.btnTriggerCalibration, "btnTriggerCalibration");
            this.btnTriggerCalibration.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTriggerCalibration.Name = "btnTriggerCalibration";
            this.btnTriggerCalibration.UseVisualStyleBackColor = true;
            this.btnTriggerCalibration.Click += new System.EventHandler(this.btnTriggerCalibration_Click);
            // 
            // btnMotorCalibration
            // 
            resources.ApplyResources(this.btnMotorCalibration, "btnMotorCalibration");
            this.btnMotorCalibration.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnMotorCalibration.Name = "btnMotorCalibration";
            this.btnMotorCalibration.UseVisualStyleBackColor = true;
            this.btnMotorCalibration.Click += new System.EventHandler(this.btnMotorCalibration_Click);
            // 
            // FormMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnMotorCalibration);
            this.Controls.Add(this.btnTriggerCalibration);
            this.Controls.Add(this.cmbGroup);
            this.Controls.Add(this.lblGroup);
            this.Controls.Add(this.lblIPAndPort);
            this.Controls.Add(this.txtHost);
            this.Controls.Add(this.cmbComPort);
            this.Controls.Add(this.lblComPort);
            this.Controls.Add(this.btnSCReset);
            this.Controls.Add(this.BtnSettings);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnWrite);
            this.Controls.Add(this.btnRead);
            this.Controls.Add(this.PrgProgressBar);
            this.Controls.Add(this.grpGroupBox2);
            this.Controls.Add(this.grpGroupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.grpGroupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSource)).EndInit();
            this.grpGroupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTarget)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bdsBindingSource1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        internal System.Windows.Forms.GroupBox grpGroupBox1;
        internal DataGridView dgvSource;
        internal System.Windows.Forms.GroupBox grpGroupBox2;
        internal DataGridView dgvTarget;
        internal ProgressBar PrgProgressBar;
        internal System.Windows.Forms.Button btnRead;
        internal System.Windows.Forms.Button btnWrite;
        internal System.Windows.Forms.Button btnEdit;
        internal System.Windows.Forms.Button BtnSettings;
        internal System.Windows.Forms.Button btnSCReset;
        private System.Windows.Forms.BindingSource bdsBindingSource1;
        internal ComboBox cmbComPort;
        internal System.Windows.Forms.Label lblComPort;
        private System.Windows.Forms.TextBox txtHost;
        internal System.Windows.Forms.Label lblIPAndPort;
        private ContextMenuStrip cmsContextMenuStrip1;
        internal System.Windows.Forms.Label lblGroup;
        internal ComboBox cmbGroup;
        private DataGridViewTextBoxColumn NoSource;
        private DataGridViewTextBoxColumn TitleSource;
        private DataGridViewTextBoxColumn ValueSource;
        private DataGridViewTextBoxColumn NumberTarget;
        private DataGridViewTextBoxColumn TitleTarget;
        private DataGridViewTextBoxColumn ValueTarget;
        internal System.Windows.Forms.Button btnTriggerCalibration;
        internal System.Windows.Forms.Button btnMotorCalibration;
    }
}
