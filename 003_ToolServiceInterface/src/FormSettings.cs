/*
 * Copies the groups into a list, builds the controls in code and fills the combo box on Load.
 * Choosing an entry rebuilds the text from the group at the same index. The combo box and m_Groups
 * must keep the same order, because the selection handler looks up the group by SelectedIndex.
 * Only Cancel has a click handler, and it just logs; both buttons close the dialog through their
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZALLENIX.MelnoFen;

namespace ToolServiceInterface
{
    /// <summary>
    /// Shows, per material group, the settings the database holds for it: name, protocol,
    /// required licence and the six field lists. The settings are read-only here. OK returns
    /// DialogResult.OK, on which FormMain goes back to its initial state; Cancel changes nothing.
    /// </summary>
    public class FormSettings : Form
    {
        private readonly LogBuch m_Log;
        /// <summary>
        /// A list rather than the ICollection passed in, because the selection handler needs index
        /// access. The order of this list fixes which group each combo box entry stands for.
        /// </summary>
        private readonly List<MaterialGroup> m_Groups;
        private readonly SpecialSettings m_SpecialSettings;

        private readonly Label lblGroup;
        private readonly ComboBox cmbGroup;
        private readonly TextBox txtSettings;
        private readonly Button btnOK;
        private readonly Button btnCancel;

        public FormSettings(LogBuch log, ICollection<MaterialGroup> groups, SpecialSettings specialSettings)
        {
            m_Log = log;
            // ToList makes a new list, so the caller's collection can change later without
            // shifting the indexes the combo box relies on; the group objects themselves are
            // shared.
            m_Groups = groups.ToList();
            m_SpecialSettings = specialSettings;

            lblGroup = new Label { Text = "Group:", Location = new Point(12, 15), AutoSize = true };
            cmbGroup = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(70, 12),
                Size = new Size(400, 21),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            // Read-only, yet kept on the window colour, so it does not look greyed out like a
            // disabled box.
            txtSettings = new TextBox
            {
                Location = new Point(12, 45),
                Size = new Size(576, 346),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Multiline = true,
                ReadOnly = true,
                WordWrap = true,
                ScrollBars = ScrollBars.Vertical,
                BackColor = SystemColors.Window
            };

            btnOK = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(432, 403),
                Size = new Size(75, 25),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            btnCancel = new Button
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Location = new Point(513, 403),
                Size = new Size(75, 25),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            Text = "Settings";
            ClientSize = new Size(600, 440);
            // Keeps the anchored text box and buttons from overlapping when the window is shrunk.
            MinimumSize = new Size(400, 250);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOK;
            // Esc also clicks btnCancel, so closing with Esc is logged too; closing from the title
            // bar is not.
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblGroup, cmbGroup, txtSettings, btnOK, btnCancel });

            Load += FormSettings_Load;
            cmbGroup.SelectedIndexChanged += cmbGroup_SelectedIndexChanged;
            // OK needs no handler, because its DialogResult closes the form.
            btnCancel.Click += btnCancel_Click;
        }

        /// <summary>
        /// The combo box lists the groups in the order the database returned them, by id and name.
        /// </summary>
        private void FormSettings_Load(object sender, EventArgs e)
        {
            foreach (var group in m_Groups)
            {
                // The name comes from m_SpecialSettings by id, not from the group object.
                cmbGroup.Items.Add($"{group.Id} - {m_SpecialSettings.GetGroupName(group.Id)}");
            }

            if (cmbGroup.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which fills the text box. With no
                // groups the index stays -1, the handler never runs and the box stays empty.
                cmbGroup.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// One setting per paragraph, so long field lists wrap. The lists are shown as stored,
        /// comma-separated. A setting the database leaves empty is shown as "(not defined)".
        /// </summary>
        private void cmbGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Load added one item per group in list order, so the combo box index is also the
            // index in m_Groups.
            var group = m_Groups[cmbGroup.SelectedIndex];

            txtSettings.Text =
                Setting("Communication protocol", group.CommunicationProtocol) +
                Setting("Required licence", group.RequiredTeldeviaLicense) +
                Setting("Overview table fields", group.OverviewTableFieldList) +
                Setting("Ignore verification fields", group.IgnoreVerificationFieldList) +
                Setting("Set default only if empty fields", group.SetDefaultOnlyIfEmptyFieldList) +
                Setting("Service reset fields (LDRC)", group.LdrcResetFieldList) +
                Setting("Special function fields", group.SpecialFunctionFieldList) +
                Setting("Overall counter reset fields", group.OverallCounterResetFieldList);
        }

        private static string Setting(string name, string value)
        {
            // Whitespace-only counts as undefined. For example, Setting("Required licence", " ")
            // yields "Required licence:", a line break, four spaces, "(not defined)", and a blank
            // line before the next setting.
            return $"{name}:\r\n    {(string.IsNullOrWhiteSpace(value) ? "(not defined)" : value)}\r\n\r\n";
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // lvInfo is an alias of LogInfo, so the line is written whenever the log book's level
            // is Info or Debug.
            m_Log.Log("Button Cancel clicked.", LogLevelEnum.lvInfo);
        }
    }
}
