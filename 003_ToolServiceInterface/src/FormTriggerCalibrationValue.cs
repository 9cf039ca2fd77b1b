/*
 * Builds a four-column grid with one row per button-state and switch-limit definition and fills
 * the "Held" column from the dictionaries passed in. When the form is shown, it reads both blocks
 * from the tool through m_TeldeviaInterface, fills the "Saved in tool" column and replaces
 * ButtonStateRead and SwitchLimitRead. Shown maps grid row i back to a definition by position, so
 * the rows must be added in exactly the order of the two definition lists, button state first. The
 * Read properties are the result the caller takes after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ZALLENIX.MelnoFen;
using TransducerLib;
using TransducerLib.Models;

namespace ToolServiceInterface
{
    /// <summary>
    /// "Last saved values" of the trigger calibration: reads the button state and the switch
    /// limits the tool holds now and shows them beside the ones the calibration holds. On OK
    /// FormTriggerCalibration takes the values read as its baseline for the tool-change check and
    /// the write; any other result ends the calibration there.
    /// </summary>
    public class FormTriggerCalibrationValue : Form
    {
        private readonly LogBuch m_Log;
        /// <summary>
        /// Caption of the warning shown when reading from the tool fails.
        /// </summary>
        private const string MessageBoxCaption = "Tool Service Interface";

        private readonly TeldeviaToolMemoryAccess m_TeldeviaInterface;
        private readonly List<DataFieldDefinition> m_ButtonStateDefinitions;
        private readonly List<DataFieldDefinition> m_SwitchLimitDefinitions;
        /// <summary>
        /// The held dictionaries stay as passed in, so the "Held" column keeps the calibration's
        /// values even after Shown replaces the Read properties.
        /// </summary>
        private readonly Dictionary<int, ToolMemoryField> m_ButtonStateHeld;
        private readonly Dictionary<int, ToolMemoryField> m_SwitchLimitHeld;

        private readonly Label lblInfo;
        private readonly DataGridView dgvValues;
        private readonly Button btnOK;
        private readonly Button btnCancel;

        /// <summary>
        /// The values read from the tool. Until a read succeeds they are the ones passed in.
        /// </summary>
        public Dictionary<int, ToolMemoryField> ButtonStateRead { get; private set; }
        public Dictionary<int, ToolMemoryField> SwitchLimitRead { get; private set; }

        public FormTriggerCalibrationValue(LogBuch log, TeldeviaToolMemoryAccess reader, Dictionary<int, ToolMemoryField> buttonStateRead, Dictionary<int, ToolMemoryField> switchLimitRead)
        {
            m_Log = log;
            m_TeldeviaInterface = reader;
            m_ButtonStateHeld = buttonStateRead;
            m_SwitchLimitHeld = switchLimitRead;
            // Start out as the same dictionaries as the held ones. If the read fails, the
            // properties still return the values passed in.
            ButtonStateRead = buttonStateRead;
            SwitchLimitRead = switchLimitRead;

            // These two lists build the rows in Load and drive the reads in Shown, so the row
            // order and the read keys always agree.
            var calidefs = new TriggerCaliDefinitions();
            m_ButtonStateDefinitions = calidefs.CreateButtonStateDef();
            m_SwitchLimitDefinitions = calidefs.CreateSwitchLimitDef();

            lblInfo = new Label
            {
                Text = "Values saved in the tool. OK takes them as the basis of the calibration, Cancel ends the calibration.",
                Location = new Point(12, 9),
                Size = new Size(496, 30),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            dgvValues = new DataGridView
            {
                Location = new Point(12, 42),
                Size = new Size(496, 512),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            dgvValues.Columns.Add("No", "No.");
            dgvValues.Columns.Add("Field", "Field");
            dgvValues.Columns.Add("Held", "Held");
            dgvValues.Columns.Add("Tool", "Saved in tool");
            // The weights add up to 340, so the Field column gets 170/340, half of the width, and
            // each value column about a fifth.
            dgvValues.Columns[0].FillWeight = 30;
            dgvValues.Columns[1].FillWeight = 170;
            dgvValues.Columns[2].FillWeight = 70;
            dgvValues.Columns[3].FillWeight = 70;

            btnOK = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Enabled = false,
                Location = new Point(352, 566),
                Size = new Size(75, 25),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            btnCancel = new Button
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Location = new Point(433, 566),
                Size = new Size(75, 25),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            Text = "Last saved values";
            ClientSize = new Size(520, 603);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblInfo, dgvValues, btnOK, btnCancel });

            Load += FormTriggerCalibrationValue_Load;
            Shown += FormTriggerCalibrationValue_Shown;
            FormClosed += FormTriggerCalibrationValue_FormClosed;
        }

        /// <summary>
        /// One row per field: button state (switch 0, 31) first, then the 20 limits in the order
        /// of TriggerCaliDefinitions.
        /// </summary>
        private void FormTriggerCalibrationValue_Load(object sender, EventArgs e)
        {
            foreach (var definition in m_ButtonStateDefinitions)
            {
                // The tool column starts empty. A definition with no held entry shows an empty
                // held cell, because ValueOf returns null.
                dgvValues.Rows.Add(definition.ValueID, definition.ValueName, ValueOf(m_ButtonStateHeld, definition.ValueID), "");
            }
            foreach (var definition in m_SwitchLimitDefinitions)
            {
                dgvValues.Rows.Add(definition.ValueID, definition.ValueName, ValueOf(m_SwitchLimitHeld, definition.ValueID), "");
            }
        }

        private static object ValueOf(Dictionary<int, ToolMemoryField> values, int valueId)
        {
            // Returns null for a null dictionary or a missing id instead of throwing, so
            // incomplete held values still produce a row.
            return values != null && values.TryGetValue(valueId, out var field) ? field.Value : null;
        }

        /// <summary>
        /// Reads after the form is painted, on the UI thread like the other reads of the
        /// calibration, so they never share the connection at the same time. OK is enabled only
        /// when both blocks were read. Rows whose text differs from the held value are marked
        /// yellow.
        /// </summary>
        private void FormTriggerCalibrationValue_Shown(object sender, EventArgs e)
        {
            dgvValues.ClearSelection();
            Cursor = Cursors.WaitCursor;
            // Paints the pending parts of the form now, so the rows and the wait cursor are
            // visible before the blocking reads start.
            Update();
            try
            {
                // The token comes from a source that is never cancelled, and the progress reports
                // are dropped, so each read runs to its end.
                var cToken = new CancellationTokenSource().Token;
                var onNewProgress = new Progress<int>(newVal => { });
                var buttonState = m_TeldeviaInterface.ReadMemory(m_ButtonStateDefinitions, cToken, onNewProgress);
                // If either read throws, the loop below never runs: the tool column stays empty
                // and the Read properties keep their old values.
                var switchLimit = m_TeldeviaInterface.ReadMemory(m_SwitchLimitDefinitions, cToken, onNewProgress);

                var buttonStateCount = m_ButtonStateDefinitions.Count;
                for (var i = 0; i < dgvValues.Rows.Count; i++)
                {
                    var row = dgvValues.Rows[i];
                    // For example, with 2 button-state definitions, rows 0 and 1 use buttonState,
                    // and row 5 uses m_SwitchLimitDefinitions[3].
                    var read = i < buttonStateCount
                        ? ValueOf(buttonState, m_ButtonStateDefinitions[i].ValueID)
                        : ValueOf(switchLimit, m_SwitchLimitDefinitions[i - buttonStateCount].ValueID);
                    row.Cells[3].Value = read;
                    // Compares the values as text. Convert.ToString of null gives an empty string,
                    // so a field missing on both sides matches, while a missing held value against
                    // a read "0" is marked.
                    if (Convert.ToString(read) != Convert.ToString(row.Cells[2].Value))
                    {
                        row.DefaultCellStyle.BackColor = Color.Yellow;
                    }
                }

                // Replaced only after every row has been filled, so a failure inside the loop
                // leaves the old results in place.
                ButtonStateRead = buttonState;
                SwitchLimitRead = switchLimit;
                btnOK.Enabled = true;
                // Focus moves to OK, so Enter accepts the values just read.
                btnOK.Focus();
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.Error);
                // The dialog stays open with OK disabled, so the user can only cancel, which ends
                // the calibration.
                MessageBox.Show(ex.Message + "\r\n\r\n" + Properties.Resources.Please_check_the_connection_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void FormTriggerCalibrationValue_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing from the title bar gives DialogResult.Cancel and is logged as not taken
            // over.
            m_Log.Log(DialogResult == DialogResult.OK ? "Last saved values taken over." : "Last saved values not taken over.");
        }
    }
}
