using System;
using System.Drawing;
using System.Windows.Forms;

namespace ToolServiceInterface
{
    /// <summary>
    /// Edits the service data word of group 0x0F, a UInt16 field whose number comes from index 8
    /// of the special function list. Nothing in the program names its bits, so the word is shown
    /// as its decimal and hexadecimal value and as 16 single bits, and each of them can be edited.
    /// </summary>
    public class FormServiceData : Form
    {
        private ushort m_ServiceData;
        /// <summary>
        /// Set while the controls are being brought in line with m_ServiceData, so that their
        /// change events do not write back.
        /// </summary>
        private bool m_Updating;

        private readonly Label lblFieldNo;
        private readonly Label lblValue;
        private readonly NumericUpDown nudValue;
        private readonly Label lblHex;
        private readonly GroupBox grpBits;
        private readonly CheckBox[] chkBits = new CheckBox[16];
        private readonly Button btnOK;
        private readonly Button btnCancel;

        /// <summary>
        /// The decimal text of the word, as the grid of FormEdit holds it. FormEdit reads the cell
        /// back as string, so it must not be a number.
        /// </summary>
        public string ServiceData => m_ServiceData.ToString();

        public FormServiceData(int fieldNo, ushort serviceData)
        {
            m_ServiceData = serviceData;

            lblFieldNo = new Label { Text = $"Field No. {fieldNo}", Location = new Point(12, 12), AutoSize = true };
            lblValue = new Label { Text = "Value:", Location = new Point(12, 42), AutoSize = true };
            nudValue = new NumericUpDown
            {
                Minimum = 0,
                Maximum = ushort.MaxValue,
                Location = new Point(70, 40),
                Size = new Size(90, 20)
            };
            lblHex = new Label { Location = new Point(170, 42), AutoSize = true };

            // Two rows of eight, bit 15 top left and bit 0 bottom right, as the word is written.
            grpBits = new GroupBox { Text = "Bits", Location = new Point(12, 72), Size = new Size(456, 80) };
            for (var bit = 0; bit < 16; bit++)
            {
                var position = 15 - bit;
                chkBits[bit] = new CheckBox
                {
                    Text = bit.ToString(),
                    Location = new Point(10 + (position % 8) * 55, 20 + (position / 8) * 26),
                    Size = new Size(50, 22),
                    Tag = bit
                };
                chkBits[bit].CheckedChanged += chkBit_CheckedChanged;
                grpBits.Controls.Add(chkBits[bit]);
            }

            btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(312, 164), Size = new Size(75, 25) };
            btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(393, 164), Size = new Size(75, 25) };

            Text = "Service Data";
            ClientSize = new Size(480, 201);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblFieldNo, lblValue, nudValue, lblHex, grpBits, btnOK, btnCancel });

            nudValue.ValueChanged += nudValue_ValueChanged;
            FormClosing += FormServiceData_FormClosing;
            ShowServiceData();
        }

        /// <summary>
        /// A number still being typed is taken over only when the box is left. Reading Value
        /// takes it over, so OK by Enter keeps it too.
        /// </summary>
        private void FormServiceData_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                m_ServiceData = (ushort)nudValue.Value;
            }
        }

        private void ShowServiceData()
        {
            m_Updating = true;
            nudValue.Value = m_ServiceData;
            lblHex.Text = $"0x{m_ServiceData:X4}";
            for (var bit = 0; bit < 16; bit++)
            {
                chkBits[bit].Checked = (m_ServiceData & (1 << bit)) != 0;
            }
            m_Updating = false;
        }

        private void nudValue_ValueChanged(object sender, EventArgs e)
        {
            if (m_Updating)
                return;

            m_ServiceData = (ushort)nudValue.Value;
            ShowServiceData();
        }

        private void chkBit_CheckedChanged(object sender, EventArgs e)
        {
            if (m_Updating)
                return;

            var checkBox = (CheckBox)sender;
            var mask = (ushort)(1 << (int)checkBox.Tag);
            m_ServiceData = checkBox.Checked ? (ushort)(m_ServiceData | mask) : (ushort)(m_ServiceData & ~mask);
            ShowServiceData();
        }
    }
}
