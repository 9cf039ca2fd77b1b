namespace ToolServiceInterface
{
    partial class FormTriggerCalibration
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTriggerCalibration));
            contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
            txtInstruction = new System.Windows.Forms.TextBox();
            btnOK = new System.Windows.Forms.Button();
            txtLiveValue1 = new System.Windows.Forms.TextBox();
            txtLiveValue2 = new System.Windows.Forms.TextBox();
            txtLiveValue3 = new System.Windows.Forms.TextBox();
            txtLiveValue4 = new System.Windows.Forms.TextBox();
            txtTrigger1Released = new System.Windows.Forms.TextBox();
            txtTrigger1Middle = new System.Windows.Forms.TextBox();
            txtTrigger1Pressed = new System.Windows.Forms.TextBox();
            txtTrigger2Released = new System.Windows.Forms.TextBox();
            txtTrigger2Middle = new System.Windows.Forms.TextBox();
            txtTrigger2Pressed = new System.Windows.Forms.TextBox();
            txtPushB1Released = new System.Windows.Forms.TextBox();
            txtPushB2Released = new System.Windows.Forms.TextBox();
            txtPushB1Pressed = new System.Windows.Forms.TextBox();
            txtPushB2Pressed = new System.Windows.Forms.TextBox();
            btnCancel = new System.Windows.Forms.Button();
            grpStep1 = new System.Windows.Forms.GroupBox();
            lblTrigger2 = new System.Windows.Forms.Label();
            lblTrigger1 = new System.Windows.Forms.Label();
            btnRepeat1 = new System.Windows.Forms.Button();
            grpStep2 = new System.Windows.Forms.GroupBox();
            lblPushButton1 = new System.Windows.Forms.Label();
            btnRepeat2 = new System.Windows.Forms.Button();
            grpStep3 = new System.Windows.Forms.GroupBox();
            lblPushButton2 = new System.Windows.Forms.Label();
            btnRepeat3 = new System.Windows.Forms.Button();
            lblReleased = new System.Windows.Forms.Label();
            lblMiddle = new System.Windows.Forms.Label();
            lblPressed = new System.Windows.Forms.Label();
            lblLiveValue = new System.Windows.Forms.Label();
            btnLastSavedV = new System.Windows.Forms.Button();
            rdoPistol = new System.Windows.Forms.RadioButton();
            rdoNormal = new System.Windows.Forms.RadioButton();
            grpCalibrationType = new System.Windows.Forms.GroupBox();
            chkMiddle = new System.Windows.Forms.CheckBox();
            grpStep1.SuspendLayout();
            grpStep2.SuspendLayout();
            grpStep3.SuspendLayout();
            grpCalibrationType.SuspendLayout();
            SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            resources.ApplyResources(contextMenuStrip1, "contextMenuStrip1");
            contextMenuStrip1.Name = "contextMenuStrip1";
            // 
            // txtInstruction
            // 
            resources.ApplyResources(txtInstruction, "txtInstruction");
            txtInstruction.BackColor = System.Drawing.SystemColors.Control;
            txtInstruction.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txtInstruction.Name = "txtInstruction";
            txtInstruction.ReadOnly = true;
            txtInstruction.TabStop = false;
            // 
            // btnOK
            // 
            resources.ApplyResources(btnOK, "btnOK");
            btnOK.Name = "btnOK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // txtLiveValue1
            // 
            resources.ApplyResources(txtLiveValue1, "txtLiveValue1");
            txtLiveValue1.Name = "txtLiveValue1";
            txtLiveValue1.ReadOnly = true;
            txtLiveValue1.TabStop = false;
            // 
            // txtLiveValue2
            // 
            resources.ApplyResources(txtLiveValue2, "txtLiveValue2");
            txtLiveValue2.Name = "txtLiveValue2";
            txtLiveValue2.ReadOnly = true;
            txtLiveValue2.TabStop = false;
            // 
            // txtLiveValue3
            // 
            resources.ApplyResources(txtLiveValue3, "txtLiveValue3");
            txtLiveValue3.Name = "txtLiveValue3";
            txtLiveValue3.ReadOnly = true;
            txtLiveValue3.TabStop = false;
            // 
            // txtLiveValue4
            // 
            resources.ApplyResources(txtLiveValue4, "txtLiveValue4");
            txtLiveValue4.Name = "txtLiveValue4";
            txtLiveValue4.ReadOnly = true;
            txtLiveValue4.TabStop = false;
            // 
            // txtTrigger1Released
            // 
            resources.ApplyResources(txtTrigger1Released, "txtTrigger1Released");
            txtTrigger1Released.Name = "txtTrigger1Released";
            txtTrigger1Released.ReadOnly = true;
            txtTrigger1Released.TabStop = false;
            // 
            // txtTrigger1Middle
            // 
            resources.ApplyResources(txtTrigger1Middle, "txtTrigger1Middle");
            txtTrigger1Middle.Name = "txtTrigger1Middle";
            txtTrigger1Middle.ReadOnly = true;
            txtTrigger1Middle.TabStop = false;
            // 
            // txtTrigger1Pressed
            // 
            resources.ApplyResources(txtTrigger1Pressed, "txtTrigger1Pressed");
            txtTrigger1Pressed.Name = "txtTrigger1Pressed";
            txtTrigger1Pressed.ReadOnly = true;
            txtTrigger1Pressed.TabStop = false;
            // 
            // txtTrigger2Released
            // 
            resources.ApplyResources(txtTrigger2Released, "txtTrigger2Released");
            txtTrigger2Released.Name = "txtTrigger2Released";
            txtTrigger2Released.ReadOnly = true;
            txtTrigger2Released.TabStop = false;
            // 
            // txtTrigger2Middle
            // 
            resources.ApplyResources(txtTrigger2Middle, "txtTrigger2Middle");
            txtTrigger2Middle.Name = "txtTrigger2Middle";
            txtTrigger2Middle.ReadOnly = true;
            txtTrigger2Middle.TabStop = false;
            // 
            // txtTrigger2Pressed
            // 
            resources.ApplyResources(txtTrigger2Pressed, "txtTrigger2Pressed");
            txtTrigger2Pressed.Name = "txtTrigger2Pressed";
            txtTrigger2Pressed.ReadOnly = true;
            txtTrigger2Pressed.TabStop = false;
            // 
            // txtPushB1Released
            // 
            resources.ApplyResources(txtPushB1Released, "txtPushB1Released");
            txtPushB1Released.Name = "txtPushB1Released";
            txtPushB1Released.ReadOnly = true;
            txtPushB1Released.TabStop = false;
            // 
            // txtPushB2Released
            // 
            resources.ApplyResources(txtPushB2Released, "txtPushB2Released");
            txtPushB2Released.Name = "txtPushB2Released";
            txtPushB2Released.ReadOnly = true;
            txtPushB2Released.TabStop = false;
            // 
            // txtPushB1Pressed
            // 
            resources.ApplyResources(txtPushB1Pressed, "txtPushB1Pressed");
            txtPushB1Pressed.Name = "txtPushB1Pressed";
            txtPushB1Pressed.ReadOnly = true;
            txtPushB1Pressed.TabStop = false;
            // 
            // txtPushB2Pressed
            // 
            resources.ApplyResources(txtPushB2Pressed, "txtPushB2Pressed");
            txtPushB2Pressed.Name = "txtPushB2Pressed";
            txtPushB2Pressed.ReadOnly = true;
            txtPushB2Pressed.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // grpStep1
            // 
            resources.ApplyResources(grpStep1, "grpStep1");
            grpStep1.BackColor = System.Drawing.SystemColors.Control;
            grpStep1.Controls.Add(lblTrigger2);
            grpStep1.Controls.Add(lblTrigger1);
            grpStep1.Controls.Add(btnRepeat1);
            grpStep1.Controls.Add(txtLiveValue1);
            grpStep1.Controls.Add(txtLiveValue2);
            grpStep1.Controls.Add(txtTrigger1Released);
            grpStep1.Controls.Add(txtTrigger1Middle);
            grpStep1.Controls.Add(txtTrigger1Pressed);
            grpStep1.Controls.Add(txtTrigger2Released);
            grpStep1.Controls.Add(txtTrigger2Pressed);
            grpStep1.Controls.Add(txtTrigger2Middle);
            grpStep1.Name = "grpStep1";
            grpStep1.TabStop = false;
            // 
            // lblTrigger2
            // 
            resources.ApplyResources(lblTrigger2, "lblTrigger2");
            lblTrigger2.Name = "lblTrigger2";
            // 
            // lblTrigger1
            // 
            resources.ApplyResources(lblTrigger1, "lblTrigger1");
            lblTrigger1.Name = "lblTrigger1";
            // 
            // btnRepeat1
            // 
            resources.ApplyResources(btnRepeat1, "btnRepeat1");
            btnRepeat1.Name = "btnRepeat1";
            btnRepeat1.UseVisualStyleBackColor = true;
            btnRepeat1.Click += btnRepeat1_Click;
            // 
            // grpStep2
            // 
            resources.ApplyResources(grpStep2, "grpStep2");
            grpStep2.BackColor = System.Drawing.SystemColors.Control;
            grpStep2.Controls.Add(lblPushButton1);
            grpStep2.Controls.Add(btnRepeat2);
            grpStep2.Controls.Add(txtPushB1Released);
            grpStep2.Controls.Add(txtLiveValue3);
            grpStep2.Controls.Add(txtPushB1Pressed);
            grpStep2.Name = "grpStep2";
            grpStep2.TabStop = false;
            // 
            // lblPushButton1
            // 
            resources.ApplyResources(lblPushButton1, "lblPushButton1");
            lblPushButton1.Name = "lblPushButton1";
            // 
            // btnRepeat2
            // 
            resources.ApplyResources(btnRepeat2, "btnRepeat2");
            btnRepeat2.Name = "btnRepeat2";
            btnRepeat2.UseVisualStyleBackColor = true;
            btnRepeat2.Click += btnRepeat2_Click;
            // 
            // grpStep3
            // 
            resources.ApplyResources(grpStep3, "grpStep3");
            grpStep3.Controls.Add(lblPushButton2);
            grpStep3.Controls.Add(btnRepeat3);
            grpStep3.Controls.Add(txtPushB2Released);
            grpStep3.Controls.Add(txtLiveValue4);
            grpStep3.Controls.Add(txtPushB2Pressed);
            grpStep3.Name = "grpStep3";
            grpStep3.TabStop = false;
            // 
            // lblPushButton2
            // 
            resources.ApplyResources(lblPushButton2, "lblPushButton2");
            lblPushButton2.Name = "lblPushButton2";
            // 
            // btnRepeat3
            // 
            resources.ApplyResources(btnRepeat3, "btnRepeat3");
            btnRepeat3.Name = "btnRepeat3";
            btnRepeat3.UseVisualStyleBackColor = true;
            btnRepeat3.Click += btnRepeat3_Click;
            // 
            // lblReleased
            // 
            resources.ApplyResources(lblReleased, "lblReleased");
            lblReleased.Name = "lblReleased";
            // 
            // lblMiddle
            // 
            resources.ApplyResources(lblMiddle, "lblMiddle");
            lblMiddle.Name = "lblMiddle";
            // 
            // lblPressed
            // 
            resources.ApplyResources(lblPressed, "lblPressed");
            lblPressed.Name = "lblPressed";
            // 
            // lblLiveValue
            // 
            resources.ApplyResources(lblLiveValue, "lblLiveValue");
            lblLiveValue.Name = "lblLiveValue";
            // 
            // btnLastSavedV
            // 
            resources.ApplyResources(btnLastSavedV, "btnLastSavedV");
            btnLastSavedV.Name = "btnLastSavedV";
            btnLastSavedV.UseVisualStyleBackColor = true;
            btnLastSavedV.Click += btnLastSavedV_Click;
            // 
            // rdoPistol
            // 
            resources.ApplyResources(rdoPistol, "rdoPistol");
            rdoPistol.Name = "rdoPistol";
            rdoPistol.UseVisualStyleBackColor = true;
            rdoPistol.MouseClick += rdoPistol_MouseClick;
            // 
            // rdoNormal
            // 
            resources.ApplyResources(rdoNormal, "rdoNormal");
            rdoNormal.Name = "rdoNormal";
            rdoNormal.UseVisualStyleBackColor = true;
            rdoNormal.MouseClick += rdoNormal_MouseClick;
            // 
            // grpCalibrationType
            // 
            resources.ApplyResources(grpCalibrationType, "grpCalibrationType");
            grpCalibrationType.Controls.Add(rdoNormal);
            grpCalibrationType.Controls.Add(rdoPistol);
            grpCalibrationType.Name = "grpCalibrationType";
            grpCalibrationType.TabStop = false;
            // 
            // chkMiddle
            // 
            resources.ApplyResources(chkMiddle, "chkMiddle");
            chkMiddle.ForeColor = System.Drawing.SystemColors.ControlDark;
            chkMiddle.Name = "chkMiddle";
            chkMiddle.UseVisualStyleBackColor = true;
            chkMiddle.CheckedChanged += chkMiddle_CheckedChanged;
            // 
            // FormTriggerCalibration
            // 
            AcceptButton = btnOK;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ControlBox = false;
            Controls.Add(chkMiddle);
            Controls.Add(grpCalibrationType);
            Controls.Add(btnLastSavedV);
            Controls.Add(lblLiveValue);
            Controls.Add(lblPressed);
            Controls.Add(lblMiddle);
            Controls.Add(lblReleased);
            Controls.Add(grpStep3);
            Controls.Add(grpStep2);
            Controls.Add(grpStep1);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(txtInstruction);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "FormTriggerCalibration";
            FormClosed += FormTriggerCalibration_FormClosed;
            Load += FormTriggerCalibration_Load;
            grpStep1.ResumeLayout(false);
            grpStep1.PerformLayout();
            grpStep2.ResumeLayout(false);
            grpStep2.PerformLayout();
            grpStep3.ResumeLayout(false);
            grpStep3.PerformLayout();
            grpCalibrationType.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.TextBox txtInstruction;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.GroupBox grpStep1;
        private System.Windows.Forms.GroupBox grpStep2;
        private System.Windows.Forms.GroupBox grpStep3;
        private System.Windows.Forms.Label lblReleased;
        private System.Windows.Forms.Label lblMiddle;
        private System.Windows.Forms.Label lblPressed;
        private System.Windows.Forms.Button btnRepeat1;
        private System.Windows.Forms.Button btnRepeat2;
        private System.Windows.Forms.Button btnRepeat3;
        private System.Windows.Forms.Label lblTrigger2;
        private System.Windows.Forms.Label lblTrigger1;
        private System.Windows.Forms.Label lblPushButton1;
        private System.Windows.Forms.Label lblPushButton2;
        private System.Windows.Forms.TextBox txtLiveValue1;
        private System.Windows.Forms.TextBox txtLiveValue2;
        private System.Windows.Forms.TextBox txtLiveValue3;
        private System.Windows.Forms.TextBox txtLiveValue4;
        private System.Windows.Forms.TextBox txtTrigger1Released;
        private System.Windows.Forms.TextBox txtTrigger1Middle;
        private System.Windows.Forms.TextBox txtTrigger1Pressed;
        private System.Windows.Forms.TextBox txtTrigger2Released;
        private System.Windows.Forms.TextBox txtTrigger2Middle;
        private System.Windows.Forms.TextBox txtTrigger2Pressed;
        private System.Windows.Forms.TextBox txtPushB1Released;
        private System.Windows.Forms.TextBox txtPushB2Released;
        private System.Windows.Forms.TextBox txtPushB1Pressed;
        private System.Windows.Forms.TextBox txtPushB2Pressed;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblLiveValue;
        private System.Windows.Forms.Button btnLastSavedV;
        private System.Windows.Forms.RadioButton rdoPistol;
        private System.Windows.Forms.RadioButton rdoNormal;
        private System.Windows.Forms.GroupBox grpCalibrationType;
        private System.Windows.Forms.CheckBox chkMiddle;
    }
}
