namespace ToolServiceInterface
{
    partial class FormEdit
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEdit));
            this.grpDefaultValue = new System.Windows.Forms.GroupBox();
            this.btnSetParameters = new System.Windows.Forms.Button();
            this.lblDefaultFromFile = new System.Windows.Forms.Label();
            this.btnSaveParameters = new System.Windows.Forms.Button();
            this.btnShowParameters = new System.Windows.Forms.Button();
            this.btnSetDefaultValue = new System.Windows.Forms.Button();
            this.btnShowDefaultValue = new System.Windows.Forms.Button();
            this.CmbMaterialNo = new System.Windows.Forms.ComboBox();
            this.lblMaterialNo = new System.Windows.Forms.Label();
            this.grpLegend = new System.Windows.Forms.GroupBox();
            this.txtWarning = new System.Windows.Forms.TextBox();
            this.txtChanged = new System.Windows.Forms.TextBox();
            this.txtNotAvailable = new System.Windows.Forms.TextBox();
            this.txtCalculated = new System.Windows.Forms.TextBox();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtReadOnly = new System.Windows.Forms.TextBox();
            this.txtEdit = new System.Windows.Forms.TextBox();
            this.grpGroupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnTCReset = new System.Windows.Forms.Button();
            this.txtTCount = new System.Windows.Forms.TextBox();
            this.lblTCount = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.dgvEdit = new System.Windows.Forms.DataGridView();
            this.Field_Number = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Title = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value_org = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value_Default = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RegEx = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Userlevel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CopyToNew = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ObjectDataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblSerialNo = new System.Windows.Forms.Label();
            this.txtSerialNo = new System.Windows.Forms.TextBox();
            this.grpOverallCounter = new System.Windows.Forms.GroupBox();
            this.btnOverallCounter = new System.Windows.Forms.Button();
            this.txtOverallCounter = new System.Windows.Forms.TextBox();
            this.lblOverallCounter = new System.Windows.Forms.Label();
            this.btnServiceData = new System.Windows.Forms.Button();
            this.grpDefaultValue.SuspendLayout();
            this.grpLegend.SuspendLayout();
            this.grpGroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvEdit)).BeginInit();
            this.grpOverallCounter.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpDefaultValue
            // 
            resources.ApplyResources(this.grpDefaultValue, "grpDefaultValue");
            this.grpDefaultValue.Controls.Add(this.btnSetParameters);
            this.grpDefaultValue.Controls.Add(this.lblDefaultFromFile);
            this.grpDefaultValue.Controls.Add(this.btnSaveParameters);
            this.grpDefaultValue.Controls.Add(this.btnShowParameters);
            this.grpDefaultValue.Controls.Add(this.btnSetDefaultValue);
            this.grpDefaultValue.Controls.Add(this.btnShowDefaultValue);
            this.grpDefaultValue.Controls.Add(this.CmbMaterialNo);
            this.grpDefaultValue.Controls.Add(this.lblMaterialNo);
            this.grpDefaultValue.Name = "grpDefaultValue";
            this.grpDefaultValue.TabStop = false;
            // 
            // btnSetParameters
            // 
            resources.ApplyResources(this.btnSetParameters, "btnSetParameters");
            this.btnSetParameters.Name = "btnSetParameters";
            this.btnSetParameters.UseVisualStyleBackColor = true;
            this.btnSetParameters.Click += new System.EventHandler(this.btnSetParameters_Click);
            // 
            // lblDefaultFromFile
            // 
            resources.ApplyResources(this.lblDefaultFromFile, "lblDefaultFromFile");
            this.lblDefaultFromFile.Name = "lblDefaultFromFile";
            // 
            // btnSaveParameters
            // 
            resources.ApplyResources(this.btnSaveParameters, "btnSaveParameters");
            this.btnSaveParameters.Name = "btnSaveParameters";
            this.btnSaveParameters.UseVisualStyleBackColor = true;
            this.btnSaveParameters.Click += new System.EventHandler(this.btnSaveParameters_Click);
            // 
            // btnShowParameters
            // 
            resources.ApplyResources(this.btnShowParameters, "btnShowParameters");
            this.btnShowParameters.Name = "btnShowParameters";
            this.btnShowParameters.UseVisualStyleBackColor = true;
            this.btnShowParameters.Click += new System.EventHandler(this.btnShowParameters_Click);
            // 
            // btnSetDefaultValue
            // 
            resources.ApplyResources(this.btnSetDefaultValue, "btnSetDefaultValue");
            this.btnSetDefaultValue.Name = "btnSetDefaultValue";
            this.btnSetDefaultValue.UseVisualStyleBackColor = true;
            this.btnSetDefaultValue.Click += new System.EventHandler(this.btnSetDefaultValue_Click);
            // 
            // btnShowDefaultValue
            // 
            resources.ApplyResources(this.btnShowDefaultValue, "btnShowDefaultValue");
            this.btnShowDefaultValue.Name = "btnShowDefaultValue";
            this.btnShowDefaultValue.UseVisualStyleBackColor = true;
            this.btnShowDefaultValue.Click += new System.EventHandler(this.btnShowDefaultValue_Click);
            // 
            // CmbMaterialNo
            // 
            resources.ApplyResources(this.CmbMaterialNo, "CmbMaterialNo");
            this.CmbMaterialNo.BackColor = System.Drawing.SystemColors.ControlLight;
            this.CmbMaterialNo.DropDownWidth = 139;
            this.CmbMaterialNo.FormattingEnabled = true;
            this.CmbMaterialNo.Name = "CmbMaterialNo";
            // 
            // lblMaterialNo
            // 
            resources.ApplyResources(this.lblMaterialNo, "lblMaterialNo");
            this.lblMaterialNo.Name = "lblMaterialNo";
            // 
            // grpLegend
            // 
            resources.ApplyResources(this.grpLegend, "grpLegend");
            this.grpLegend.Controls.Add(this.txtWarning);
            this.grpLegend.Controls.Add(this.txtChanged);
            this.grpLegend.Controls.Add(this.txtNotAvailable);
            this.grpLegend.Controls.Add(this.txtCalculated);
            this.grpLegend.Controls.Add(this.txtName);
            this.grpLegend.Controls.Add(this.txtReadOnly);
            this.grpLegend.Controls.Add(this.txtEdit);
            this.grpLegend.Name = "grpLegend";
            this.grpLegend.TabStop = false;
            // 
            // txtWarning
            // 
            resources.ApplyResources(this.txtWarning, "txtWarning");
            this.txtWarning.BackColor = System.Drawing.Color.White;
            this.txtWarning.ForeColor = System.Drawing.Color.Red;
            this.txtWarning.Name = "txtWarning";
            this.txtWarning.ReadOnly = true;
            // 
            // txtChanged
            // 
            resources.ApplyResources(this.txtChanged, "txtChanged");
            this.txtChanged.BackColor = System.Drawing.Color.Lime;
            this.txtChanged.Name = "txtChanged";
            this.txtChanged.ReadOnly = true;
            // 
            // txtNotAvailable
            // 
            resources.ApplyResources(this.txtNotAvailable, "txtNotAvailable");
            this.txtNotAvailable.BackColor = System.Drawing.Color.DarkGray;
            this.txtNotAvailable.Name = "txtNotAvailable";
            this.txtNotAvailable.ReadOnly = true;
            // 
            // txtCalculated
            // 
            resources.ApplyResources(this.txtCalculated, "txtCalculated");
            this.txtCalculated.BackColor = System.Drawing.Color.Yellow;
            this.txtCalculated.Name = "txtCalculated";
            this.txtCalculated.ReadOnly = true;
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.BackColor = System.Drawing.Color.LightSkyBlue;
            this.txtName.Name = "txtName";
            this.txtName.ReadOnly = true;
            // 
            // txtReadOnly
            // 
            resources.ApplyResources(this.txtReadOnly, "txtReadOnly");
            this.txtReadOnly.BackColor = System.Drawing.Color.LightSalmon;
            this.txtReadOnly.Name = "txtReadOnly";
            this.txtReadOnly.ReadOnly = true;
            // 
            // txtEdit
            // 
            resources.ApplyResources(this.txtEdit, "txtEdit");
            this.txtEdit.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.txtEdit.Name = "txtEdit";
            this.txtEdit.ReadOnly = true;
            // 
            // grpGroupBox1
            // 
            resources.ApplyResources(this.grpGroupBox1, "grpGroupBox1");
            this.grpGroupBox1.Controls.Add(this.label1);
            this.grpGroupBox1.Controls.Add(this.btnTCReset);
            this.grpGroupBox1.Controls.Add(this.txtTCount);
            this.grpGroupBox1.Controls.Add(this.lblTCount);
            this.grpGroupBox1.Name = "grpGroupBox1";
            this.grpGroupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnTCReset
            // 
            resources.ApplyResources(this.btnTCReset, "btnTCReset");
            this.btnTCReset.Name = "btnTCReset";
            this.btnTCReset.UseVisualStyleBackColor = true;
            this.btnTCReset.Click += new System.EventHandler(this.btnTCReset_Click);
            // 
            // txtTCount
            // 
            resources.ApplyResources(this.txtTCount, "txtTCount");
            this.txtTCount.Name = "txtTCount";
            this.txtTCount.ReadOnly = true;
            // 
            // lblTCount
            // 
            resources.ApplyResources(this.lblTCount, "lblTCount");
            this.lblTCount.Name = "lblTCount";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // dgvEdit
            // 
            resources.ApplyResources(this.dgvEdit, "dgvEdit");
            this.dgvEdit.AllowUserToAddRows = false;
            this.dgvEdit.BackgroundColor = System.Drawing.SystemColors.AppWorkspace;
            this.dgvEdit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvEdit.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Field_Number,
            this.Title,
            this.Value_org,
            this.Value,
            this.Value_Default,
            this.RegEx,
            this.Userlevel,
            this.CopyToNew,
            this.DataType,
            this.ObjectDataType});
            this.dgvEdit.Name = "dgvEdit";
            this.dgvEdit.RowTemplate.Height = 25;
            this.dgvEdit.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewEdit_CellClick);
            this.dgvEdit.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewEdit_CellEndEdit);
            // 
            // Field_Number
            // 
            resources.ApplyResources(this.Field_Number, "Field_Number");
            this.Field_Number.Name = "Field_Number";
            this.Field_Number.ReadOnly = true;
            // 
            // Title
            // 
            resources.ApplyResources(this.Title, "Title");
            this.Title.Name = "Title";
            this.Title.ReadOnly = true;
            this.Title.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Value_org
            // 
            resources.ApplyResources(this.Value_org, "Value_org");
            this.Value_org.Name = "Value_org";
            this.Value_org.ReadOnly = true;
            this.Value_org.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Value
            // 
            resources.ApplyResources(this.Value, "Value");
            this.Value.Name = "Value";
            this.Value.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Value_Default
            // 
            resources.ApplyResources(this.Value_Default, "Value_Default");
            this.Value_Default.Name = "Value_Default";
            this.Value_Default.ReadOnly = true;
            this.Value_Default.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // RegEx
            // 
            resources.ApplyResources(this.RegEx, "RegEx");
            this.RegEx.Name = "RegEx";
            this.RegEx.ReadOnly = true;
            this.RegEx.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Userlevel
            // 
            resources.ApplyResources(this.Userlevel, "Userlevel");
            this.Userlevel.Name = "Userlevel";
            this.Userlevel.ReadOnly = true;
            this.Userlevel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // CopyToNew
            // 
            resources.ApplyResources(this.CopyToNew, "CopyToNew");
            this.CopyToNew.Name = "CopyToNew";
            this.CopyToNew.ReadOnly = true;
            this.CopyToNew.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DataType
            // 
            resources.ApplyResources(this.DataType, "DataType");
            this.DataType.Name = "DataType";
            this.DataType.ReadOnly = true;
            this.DataType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ObjectDataType
            // 
            resources.ApplyResources(this.ObjectDataType, "ObjectDataType");
            this.ObjectDataType.Name = "ObjectDataType";
            this.ObjectDataType.ReadOnly = true;
            this.ObjectDataType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // lblSerialNo
            // 
            resources.ApplyResources(this.lblSerialNo, "lblSerialNo");
            this.lblSerialNo.Name = "lblSerialNo";
            // 
            // txtSerialNo
            // 
            resources.ApplyResources(this.txtSerialNo, "txtSerialNo");
            this.txtSerialNo.Name = "txtSerialNo";
            this.txtSerialNo.ReadOnly = true;
            // 
            // grpOverallCounter
            // 
            resources.ApplyResources(this.grpOverallCounter, "grpOverallCounter");
            this.grpOverallCounter.Controls.Add(this.btnOverallCounter);
            this.grpOverallCounter.Controls.Add(this.txtOverallCounter);
            this.grpOverallCounter.Controls.Add(this.lblOverallCounter);
            this.grpOverallCounter.Name = "grpOverallCounter";
            this.grpOverallCounter.TabStop = false;
            // 
            // btnOverallCounter
            // 
            resources.ApplyResources(this.btnOverallCounter, "btnOverallCounter");
            this.btnOverallCounter.Name = "btnOverallCounter";
            this.btnOverallCounter.UseVisualStyleBackColor = true;
            this.btnOverallCounter.Click += new System.EventHandler(this.btnOverallCounter_Click);
            // 
            // txtOverallCounter
            // 
            resources.ApplyResources(this.txtOverallCounter, "txtOverallCounter");
            this.txtOverallCounter.Name = "txtOverallCounter";
            // 
            // lblOverallCounter
            // 
            resources.ApplyResources(this.lblOverallCounter, "lblOverallCounter");
            this.lblOverallCounter.Name = "lblOverallCounter";
            // 
            // btnServiceData
            // 
            resources.ApplyResources(this.btnServiceData, "btnServiceData");
            this.btnServiceData.Name = "btnServiceData";
            this.btnServiceData.UseVisualStyleBackColor = true;
            this.btnServiceData.Click += new System.EventHandler(this.btnServiceData_Click);
            // 
            // FormEdit
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnServiceData);
            this.Controls.Add(this.grpOverallCounter);
            this.Controls.Add(this.txtSerialNo);
            this.Controls.Add(this.lblSerialNo);
            this.Controls.Add(this.grpDefaultValue);
            this.Controls.Add(this.grpLegend);
            this.Controls.Add(this.grpGroupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.dgvEdit);
            this.Name = "FormEdit";
            this.Load += new System.EventHandler(this.FormEdit_Load);
            this.grpDefaultValue.ResumeLayout(false);
            this.grpDefaultValue.PerformLayout();
            this.grpLegend.ResumeLayout(false);
            this.grpLegend.PerformLayout();
            this.grpGroupBox1.ResumeLayout(false);
            this.grpGroupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvEdit)).EndInit();
            this.grpOverallCounter.ResumeLayout(false);
            this.grpOverallCounter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox grpDefaultValue;
        private System.Windows.Forms.Button btnSetDefaultValue;
        private System.Windows.Forms.Button btnShowDefaultValue;
        internal System.Windows.Forms.ComboBox CmbMaterialNo;
        private System.Windows.Forms.Label lblMaterialNo;
        private System.Windows.Forms.GroupBox grpLegend;
        private System.Windows.Forms.TextBox txtChanged;
        private System.Windows.Forms.TextBox txtNotAvailable;
        private System.Windows.Forms.TextBox txtCalculated;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtReadOnly;
        private System.Windows.Forms.TextBox txtEdit;
        private System.Windows.Forms.GroupBox grpGroupBox1;
        internal System.Windows.Forms.Button btnTCReset;
        private System.Windows.Forms.TextBox txtTCount;
        private System.Windows.Forms.Label lblTCount;
        private System.Windows.Forms.Button btnCancel;
        internal System.Windows.Forms.Button btnOK;
        internal System.Windows.Forms.DataGridView dgvEdit;
        private System.Windows.Forms.Label lblSerialNo;
        internal System.Windows.Forms.TextBox txtSerialNo;
        private System.Windows.Forms.TextBox txtWarning;
        private System.Windows.Forms.GroupBox grpOverallCounter;
        internal System.Windows.Forms.Button btnOverallCounter;
        private System.Windows.Forms.TextBox txtOverallCounter;
        private System.Windows.Forms.Label lblOverallCounter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Field_Number;
        private System.Windows.Forms.DataGridViewTextBoxColumn Title;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value_org;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value_Default;
        private System.Windows.Forms.DataGridViewTextBoxColumn RegEx;
        private System.Windows.Forms.DataGridViewTextBoxColumn Userlevel;
        private System.Windows.Forms.DataGridViewTextBoxColumn CopyToNew;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ObjectDataType;
        private System.Windows.Forms.Button btnServiceData;
        private System.Windows.Forms.Button btnSaveParameters;
        private System.Windows.Forms.Button btnShowParameters;
        private System.Windows.Forms.Label lblDefaultFromFile;
        private System.Windows.Forms.Button btnSetParameters;
    }
}
