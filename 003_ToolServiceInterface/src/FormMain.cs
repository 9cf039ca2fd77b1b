/*
 * Main window that reads a tool's memory, lets the user edit it or copy it to a second tool,
 * writes it back and uploads the values to a web database. The group chosen in cmbGroup sets the
 * field definitions and the protocol, which decides between a serial transducer and a TELDEVIA
 * network connection. Reading runs as a state machine in m_State: Source, DestFirst for a second
 * tool, then DestSecond and DestNext as the two read-backs inside a write, after which it returns
 * to Source. The dictionaries m_SourceRead, m_TargetRead and m_TargetCheck, keyed by field number,
 * carry data between these steps, and GotoTeldeviaInitialState restarts the flow when a setting
 * changes or the user gives up. The user level comes from licence counts and decides which buttons
 * appear and whether edits are kept.
 */
using ZenteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TransducerLib;
using TransducerLib.Models;
using TransducerLib.Transducers;
using ZALLENIX.MelnoFen;

namespace ToolServiceInterface
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Set from licence counts in AccessUserLevelAndAssignComboBoxGroup; its numeric value is
        /// also passed to FormEdit as a ushort.
        /// </summary>
        private FormMain.EnumUserLevel m_UserLevel = FormMain.EnumUserLevel.UserLevel0;
        /// <summary>
        /// Id of the selected group, parsed from the number before " - " in cmbGroup's text. It is
        /// static because static helpers such as CompareObject read it.
        /// </summary>
        private static int m_GroupId = 0;
        private static readonly string m_ServerAddress = Properties.Settings.Default.WebApiUrl;
        /// <summary>
        /// One HttpClient and one API client serve the whole process; every database call in this
        /// form goes through m_ApiClient.
        /// </summary>
        private static HttpClient m_HttpClient = new HttpClient();
        private static ZallenixPdClient m_ApiClient = new ZallenixPdClient(m_ServerAddress, m_HttpClient);
        /// <summary>
        /// Material datasets of the selected group, reloaded on each group change and searched by
        /// IsIdentNumberMatchesLicense and passed to FormEdit and FormEncoderCalibration.
        /// </summary>
        private ICollection<MaterialDataset> m_MaterialDatasetGroup;
        private readonly ICollection<MaterialGroup> m_Groups = null;
        private readonly TeldeviaService m_TeldeviaService = null;
        private static SpecialSettings m_SpecialSettings = null; //Read the enabled functions for each ToolGroup
        /// <summary>
        /// Values read from the source tool, keyed by field number.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_SourceRead = new Dictionary<int, ToolMemoryField>();
        /// <summary>
        /// Values to be written to the target: a copy of the source, the edited values, or the
        /// second tool's read with copied fields and a service stamp.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_TargetRead = new Dictionary<int, ToolMemoryField>();
        /// <summary>
        /// The target read back during a write: first before writing (DestSecond) to compare tools,
        /// then after writing (DestNext) to verify the data.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_TargetCheck = new Dictionary<int, ToolMemoryField>();
        /// <summary>
        /// Next step of the read flow; ReadMemoryAsync dispatches on it and advances it.
        /// </summary>
        private EnumToolRead m_State = FormMain.EnumToolRead.Source;
        private static LogBuch m_Log = new LogBuch();
        private TransducerBase m_Transducer = null;
        private TeldeviaToolMemoryAccess m_TeldeviaInterface = null;
        private static string m_AppName = "";
        private readonly ILogger m_LogWrapper;
        private const String MessageBoxCaption = "Tool Service Interface";
        /// <summary>
        /// A new source is created for each read, write or calibration, and its token goes to the
        /// reader or writer.
        /// </summary>
        private CancellationTokenSource m_AsyncExecCancelSource = null;
        /// <summary>
        /// Field definitions for the selected group and protocol, built by GetDefinitions; every
        /// read and write passes this list.
        /// </summary>
        private List<TransducerLib.Models.DataFieldDefinition> m_Definitions;
        /// <summary>
        /// Field numbers shown in the two grids, in display order.
        /// </summary>
        private List<int> m_OverviewTableFieldList = new List<int>();
        /// <summary>
        /// Per-group list of special field numbers. Positions 4 and 5 hold the field numbers of the
        /// ident and serial number, and 0 there means not set. It is static because
        /// GetIdentNrAndSerialNr is static.
        /// </summary>
        private static List<int> m_SpecialFunctionFieldList = new List<int>();
        /// <summary>
        /// Host of the connection used for the last accepted source read; InitializationCommMethods
        /// compares it with the saved host to decide on a new connection.
        /// </summary>
        private string m_UsedHost = "";
        /// <summary>
        /// Ident and serial number of the target tool, filled during a write from m_TargetCheck and
        /// then from m_TargetRead.
        /// </summary>
        private string m_TargetSerialNr, m_TargetIdentNr;
        /// <summary>
        /// m_AfterEditOkOrDestFirst is true once edits were accepted or a second tool was read, so
        /// Edit no longer starts from a fresh copy of the source. m_CopiedForTwoDevices marks the
        /// two-tool copy. m_SourceInDbRecorded marks that the source read was uploaded.
        /// </summary>
        private bool m_AfterEditOkOrDestFirst = false,
            m_CopiedForTwoDevices = false,
            m_SourceInDbRecorded = false;
        /// <summary>
        /// COM index of the last accepted source read, or -1 after a reset, so the next setup
        /// creates a new transducer.
        /// </summary>
        private int m_ComPort;
        /// <summary>
        /// Port of the last accepted TELDEVIA source read; 0 after a reset.
        /// </summary>
        private ushort m_PortNumber;
        /// <summary>
        /// m_MaterialGroupIndexChanged forces a new connection after a group change until InitGui
        /// clears it. m_ReadingOrWritingExceptionOccurs is set when the user retries after an error
        /// and makes a TELDEVIA connection get rebuilt.
        /// </summary>
        private bool m_MaterialGroupIndexChanged = false,
            m_ReadingOrWritingExceptionOccurs = false;
        /// <summary>
        /// Grid backgrounds as designed, restored whenever the flow starts over.
        /// </summary>
        private Color m_DataGridSourceBackColor, m_DataGridTargetBackColor;
        /// <summary>
        /// Protocol name from the group's special settings; it selects the connection class and the
        /// field filter in GetDefinitions.
        /// </summary>
        private String m_CommunicationProtocol = null;
        private readonly MimevexLicenseManager m_LicenseManager;
        /// <summary>
        /// Level 1 gets the counter reset button. Level 2 and up keep accepted edits, and their
        /// calibration buttons take the reset button's place.
        /// </summary>
        public enum EnumUserLevel
        {
            UserLevel0 = 0,
            UserLevel1 = 1,
            UserLevel2 = 2,
            UserLevel3 = 3
        }

        /// <summary>
        /// Steps of the read flow; ReadMemoryAsync shows what each state reads and which state
        /// follows.
        /// </summary>
        public enum EnumToolRead
        {
            Source = 1,

            DestFirst = 2,

            DestSecond = 3,

            DestNext = 4
        }

        /// <summary>
        /// Control layouts applied by ButtonsEnable; AfterEditOk and AfterReadingDest share one
        /// layout.
        /// </summary>
        private enum EnumButtonsEnable
        {
            Standard = 0,

            WhileReadingOrWriting = 1,

            AfterReading = 2,

            AfterEditOk = 3,

            AfterReadingDest = 4
        }


        /// <summary>
        /// Sets up logging, the title text and the licence manager, then loads the groups from the
        /// API for the current Windows user name. The form cannot work without this data, so a 401
        /// or any other failure shows a message and ends the process.
        /// </summary>
        public FormMain()
        {
            this.InitializeComponent();

            // Entries written through the ILogger, which the transducer classes receive, end up in
            // the same LogBuch as the form's own entries.
            ILoggerFactory factory = new LoggerFactory();

            factory.AddProvider(new ZallenixLogProvider(m_Log));

            m_LogWrapper = factory.CreateLogger("Category");

            // Read from the assembly attribute; a missing attribute leaves the version empty in
            // the text.
            var assemblyInformationalVersion = (System.Reflection.AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyInformationalVersionAttribute));
            var appVersion = assemblyInformationalVersion?.InformationalVersion;

            // The same text is stored as the assigning software version with every database
            // upload.
            m_AppName = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name} (Version = {appVersion}, using {m_ServerAddress})";

            m_Definitions = new List<TransducerLib.Models.DataFieldDefinition>();

            m_LicenseManager = new MimevexLicenseManager();
            try
            {
                try
                {
                    // Blocking .Result call, so failures arrive wrapped in an AggregateException.
                    m_Groups = m_ApiClient.MaterialGroupAsync(Environment.UserName).Result;

                    m_TeldeviaService = new TeldeviaService(m_Groups, m_Log);

                    m_SpecialSettings = new SpecialSettings(m_Groups, m_Log);
                }
                catch (AggregateException ae)
                {
                    // A 401 ends the program after a notice. Any other inner exception, including
                    // one that is not an ApiException (the cast then throws), goes to the outer
                    // handler.
                    if (ae.InnerException != null)
                    {
                        ApiException e = (ApiException)ae.InnerException;
                        if (e.StatusCode == 401)
                        {
                            string str = string.Format(Properties.Resources.User___0___is_not_authorized_to_use_this_application__Please_contact_ZALLENIX_for_permission__Please_write_the_username_to_the_email_address_service_west_BrateVan_com_to_get_permission_, Environment.UserName);
                            MessageBox.Show(str, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            Environment.Exit(0);
                        }
                        else
                            throw;
                    }
                    else
                        throw;
                }
            }
            catch (Exception ex)
            {
                // Every failure that reaches here ends the process, so the form never opens
                // without group data.
                m_Log.Log("Cannot access the database: " + m_ServerAddress + " \r\n\r\n" + ex.Message, LogLevelEnum.LOG_ERROR);
                MessageBox.Show(string.Format(Properties.Resources.Cannot_access_the_database___0__, m_ServerAddress), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Group text has the form "&lt;id&gt; - &lt;name&gt;", as built in
        /// AccessUserLevelAndAssignComboBoxGroup; text without " -" hides both calibration buttons.
        /// Example: "16 - Name" gives id 16, which shows only the motor button.
        /// </summary>
        private void VisibilityOfToolGroupSpecialButtons()
        {
            if (cmbGroup.Text.IndexOf(" -", StringComparison.Ordinal) != -1)
            {
                // Group 6 shows the trigger calibration button. For level 2 and up it moves to the
                // reset button's place, because Load shows that button only for level 1.
                if (6 == Convert.ToInt32(cmbGroup.Text.Substring(0, cmbGroup.Text.IndexOf(" -", StringComparison.Ordinal))))
                {
                    btnTriggerCalibration.Visible = true;
                    if (m_UserLevel >= FormMain.EnumUserLevel.UserLevel2)
                    {
                        btnTriggerCalibration.Location = btnSCReset.Location;
                    }
                }
                else
                {
                    btnTriggerCalibration.Visible = false;
                }

                // A group id is either 6 or 16, so at most one of the two calibration buttons is
                // visible.
                if (16 == Convert.ToInt32(cmbGroup.Text.Substring(0, cmbGroup.Text.IndexOf(" -", StringComparison.Ordinal))))
                {
                    btnMotorCalibration.Visible = true;
                    if (m_UserLevel >= FormMain.EnumUserLevel.UserLevel2)
                    {
                        btnMotorCalibration.Location = btnSCReset.Location;
                    }
                    else
                    {
                        // Below level 2 the motor button takes the place of the trigger button,
                        // which is hidden for this group.
                        btnMotorCalibration.Location = btnTriggerCalibration.Location;
                    }
                }
                else
                {
                    btnMotorCalibration.Visible = false;
                }
            }
            else
            {
                btnTriggerCalibration.Visible = false;
                btnMotorCalibration.Visible = false;
            }
        }

        /// <summary>
        /// The order of steps matters. The user level and group list come first, because selecting
        /// a group runs cmbMaterialGroup_SelectedIndexChanged, which loads definitions and shows
        /// the matching connection controls.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            try
            {
                SplashScreen splashScreen = new SplashScreen();
                splashScreen.Show();

                this.Text = m_AppName.Replace("ToolServiceInterface", MessageBoxCaption);

                AccessUserLevelAndAssignComboBoxGroup();

                // Captured before the COM and host boxes are filled below. Their change handlers
                // call GotoTeldeviaInitialState, which restores these colours.
                m_DataGridSourceBackColor = dgvSource.BackgroundColor;
                m_DataGridTargetBackColor = dgvTarget.BackgroundColor;

                dgvSource.Columns[0].HeaderText = Properties.Resources.No_;
                dgvSource.Columns[1].HeaderText = Properties.Resources.Title;
                dgvSource.Columns[2].HeaderText = Properties.Resources.Value;

                dgvTarget.Columns[0].HeaderText = Properties.Resources.No_;
                dgvTarget.Columns[1].HeaderText = Properties.Resources.Title;
                dgvTarget.Columns[2].HeaderText = Properties.Resources.Value;

                ButtonsEnable(FormMain.EnumButtonsEnable.Standard);

                // The saved COM setting is an index into this list; if ports were added or removed
                // since, it can select a different port.
                string[] ports = SerialPort.GetPortNames();
                for (int i = 0; i < ports.Count(); i++)
                    cmbComPort.Items.Add(ports[i]);
                // Example: three ports and a saved index of 5 fall back to index 0; with no ports
                // nothing is selected.
                if (cmbComPort.Items.Count > Properties.Settings.Default.LastUsedCom)
                {
                    cmbComPort.SelectedIndex = Properties.Settings.Default.LastUsedCom;
                }
                else
                {
                    if (cmbComPort.Items.Count > 0)
                        cmbComPort.SelectedIndex = 0;
                }

                txtHost.Text = Properties.Settings.Default.LastUsedHost;
                // 9900 is the default port: it is left out of the text, and SaveDefaultHostPort
                // stores 9900 when no port is given.
                if (Properties.Settings.Default.LastUsedPortNumber != 9900)
                {
                    txtHost.Text += ":" + (Properties.Settings.Default.LastUsedPortNumber).ToString();
                }

                // No licensed group is selected, so neither the COM nor the host controls are
                // shown.
                if (cmbGroup.SelectedIndex == -1)
                {
                    cmbComPort.Visible = false;
                    lblComPort.Visible = false;
                    txtHost.Visible = false;
                    lblIPAndPort.Visible = false;
                }

                // The reset button is shown only for level 1 here;
                // VisibilityOfToolGroupSpecialButtons uses its place for other levels.
                if (m_UserLevel == FormMain.EnumUserLevel.UserLevel1)
                {
                    btnSCReset.Visible = true;
                }

                VisibilityOfToolGroupSpecialButtons();

                splashScreen.Close();

                //Show msg if a license will run out in 4 weeks.
                var features = m_LicenseManager.GetLicenseOverview();

                // Example: a feature that expires in 10 days adds one line; one that expires in 40
                // days adds none.
                string msgLicense = "";
                foreach (var featInfo in features)
                {
                    // Lists only features named Teldevia... that expire within 28 days. A licence
                    // without an expiry date compares false and is skipped.
                    if (featInfo.ExpirationDate < DateTime.Now.AddDays(28) && featInfo.FeatureName.StartsWith("Teldevia"))
                    {
                        msgLicense += string.Format(Properties.Resources._0__will_expire_on__1__, featInfo.FeatureName, featInfo.ExpirationDate.Value.ToShortDateString());
                        msgLicense += "\r\n";
                    }
                }
                if (msgLicense.Length > 0)
                {
                    MessageBox.Show(msgLicense, Properties.Resources.Please_make_sure_to_renew_your_license_in_time_, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.LOG_WARNING);
                MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Maps licence counts to a level. CounterReset, MemoryEdit and CounterSet each exactly 1
        /// gives level 3; CounterReset and MemoryEdit at 1 gives level 2; CounterReset 1 with
        /// MemoryEdit 0 gives level 1. Any other count, such as CounterReset 2, reaches the
        /// no-licence message. The method then lists the licensed groups.
        /// </summary>
        private void AccessUserLevelAndAssignComboBoxGroup()
        {
            if  (m_LicenseManager.GetNumberOfAvailableLicenses("Teldevia-CounterReset") == 1 && m_LicenseManager.GetNumberOfAvailableLicenses("Teldevia-MemoryEdit") == 1 && m_LicenseManager.GetNumberOfAvailableLicenses("Teldevia-CounterSet") == 1)
            {
                m_UserLevel = FormMain.EnumUserLevel.UserLevel3;
            }
            else if (m_LicenseManager.GetNumberOfAvailableLicenses("Teldevia-CounterReset") == 1 && m_LicenseManager.GetNumberOfAvailableLicenses("Teldevia-MemoryEdit") == 1)
            {
                m_UserLevel = FormMain.EnumUserLevel.UserLevel2;
            }
            else if (m_LicenseManager.GetNumberOfAvailableLicenses("Teldevia-CounterReset") == 1 && m_LicenseManager.GetNumberOfAvailableLicenses("Teldevia-MemoryEdit") == 0)
            {
                m_UserLevel = FormMain.EnumUserLevel.UserLevel1;
            }
            else
            {
                String str = String.Format(Properties.Resources.No_license__0_Please_install_a_license_with_the_DORMELIA_License_Manager_first_, "\r\n");
                   MessageBox.Show(str, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Closed once FormMain_Load has run: under Mono a Close inside Load disposes the
                // form at once, and the rest of FormMain_Load then fails on its controls.
                BeginInvoke(new Action(Close));
            }
            // Lists only groups that have a required licence name in the special settings and at
            // least one such licence, as "<id> - <name>", the format the rest of the form parses.
            cmbGroup.Items.Clear();
            if (m_SpecialSettings != null)
            {
                if (m_Groups != null)
                {
                    foreach (var g in m_Groups)
                    {
                        if (m_SpecialSettings.GetRequiredLicense(g.Id) != null)
                        {
                            if (m_LicenseManager.GetNumberOfAvailableLicenses(m_SpecialSettings.GetRequiredLicense(g.Id)) > 0)
                            {
                                cmbGroup.Items.Add($"{g.Id} - {g.GroupName}");
                            }
                        }
                    }
                }
                if (cmbGroup.Items.Count != 0)
                {
                    // The saved value is a list index, not a group id, so it refers to this
                    // filtered list; if the list is shorter now, the first group is chosen.
                    // Setting SelectedIndex runs cmbMaterialGroup_SelectedIndexChanged.
                    if (cmbGroup.Items.Count > Properties.Settings.Default.LastMaterialNumber)
                    {
                        cmbGroup.SelectedIndex = Properties.Settings.Default.LastMaterialNumber;
                    }
                    else
                    {
                        cmbGroup.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Loads everything that depends on the group: field lists, protocol, definitions and
        /// datasets. It then drops both connection objects, so the next read builds one for the new
        /// protocol.
        /// </summary>
        private void cmbMaterialGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_SpecialSettings != null && m_TeldeviaService != null)
            {
                try
                {
                    // Example: "16 - Name" gives 16.
                    m_GroupId = Convert.ToInt32(cmbGroup.Text.Substring(0, cmbGroup.Text.IndexOf(" -", StringComparison.Ordinal)));

                    m_OverviewTableFieldList = m_SpecialSettings.GetOverviewTableFieldList(m_GroupId);

                    m_SpecialFunctionFieldList = m_TeldeviaService.GetSpecialFunctionFieldList(m_GroupId);

                    m_CommunicationProtocol = m_SpecialSettings.GetCommunicationProtocol(m_GroupId);

                    // m_CommunicationProtocol must be set before this call. GetDefinitions keeps
                    // TELDEVIA fields by group or item number and other protocols' fields by memory
                    // address, so a stale protocol would filter the wrong fields.
                    m_Definitions = this.GetDefinitions(m_GroupId);

                    // Makes InitializationCommMethods build a new connection even when port and
                    // host are unchanged; InitGui clears it after an accepted source read.
                    m_MaterialGroupIndexChanged = true;
                    // Only the object for the current protocol is created later, so
                    // btnRead_ClickAsync and btnWrite_ClickAsync can choose by which one is not
                    // null.
                    m_Transducer = null;
                    m_TeldeviaInterface = null;

                    // Blocking call. A 404 from it or from GetDefinitions arrives as an
                    // AggregateException and is reported below as missing definitions.
                    m_MaterialDatasetGroup = m_ApiClient.MaterialDatasetAsync(Environment.UserName, m_GroupId).Result;

                    // TELDEVIA tools are reached by host and port, the other protocols by COM port. For
                    // TELDEVIA the host box moves into the COM box's place.
                    if (m_CommunicationProtocol != "TELDEVIA")
                    {
                        txtHost.Enabled = false;
                        txtHost.Visible = false;
                        lblIPAndPort.Visible = false;
                        cmbComPort.Enabled = true;
                        cmbComPort.Visible = true;
                        lblComPort.Visible = true;
                    }
                    else
                    {
                        txtHost.Enabled = true;
                        txtHost.Visible = true;
                        lblIPAndPort.Visible = true;

                        txtHost.Location = cmbComPort.Location;
                        lblIPAndPort.Location = lblComPort.Location;

                        cmbComPort.Enabled = false;
                        cmbComPort.Visible = false;
                        lblComPort.Visible = false;
                    }

                    VisibilityOfToolGroupSpecialButtons();

                    // Repaints at once instead of waiting for the message loop.
                    this.Update();
                }
                catch (AggregateException ae)
                {
                    ApiException apiEx = ae.InnerException as ApiException;
                    if (apiEx != null)
                    {
                        if (apiEx.StatusCode == 404)
                        {
                            m_Log.Log($"No Definitions found for Group {m_GroupId}!", LogLevelEnum.LOG_ERROR);
                            MessageBox.Show(string.Format(Properties.Resources.No_Definitions_found_for_Group__0__, m_GroupId), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        }
                        else
                        {
                            m_Log.Log(apiEx, LogLevelEnum.LOG_ERROR);
                            MessageBox.Show(apiEx.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                    else
                    {
                        // A failure without an answer, such as a network error: a rethrow would
                        // pass the handler below and end the program.
                        m_Log.Log(ae, LogLevelEnum.LOG_ERROR);
                        MessageBox.Show(ae.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                catch (Exception ex)
                {
                    m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                    MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Opens FormEdit with the source values and a target set to edit. Before any edit or
        /// second-tool read, the target is rebuilt from the source with new field objects, so
        /// assigning a field's value in the target leaves the source field unchanged.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (!m_AfterEditOkOrDestFirst)
            {
                m_TargetRead = m_SourceRead.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));
            }

            if (m_TeldeviaService != null && m_SpecialSettings != null)
            {
                FormEdit frmEdit = new FormEdit(m_ApiClient, m_GroupId, in m_SourceRead, in m_TargetRead, this.m_Definitions, m_Log, (ushort)this.m_UserLevel, m_SpecialFunctionFieldList, m_MaterialDatasetGroup, m_TeldeviaService, m_SpecialSettings);
                // Edits are kept only for level 2 and up; for lower levels the dialog's result
                // changes nothing here.
                if (frmEdit.ShowDialog() == DialogResult.OK)
                {
                    if (m_UserLevel >= FormMain.EnumUserLevel.UserLevel2)
                    {
                        m_AfterEditOkOrDestFirst = true;
                        // DestSecond makes the check read inside the next write compare against
                        // this same tool.
                        m_State = FormMain.EnumToolRead.DestSecond;
                        ButtonsEnable(FormMain.EnumButtonsEnable.AfterEditOk);
                        // The edited values go into m_TargetRead before the grid is rebuilt from
                        // it.
                        frmEdit.GetChangedValue(ref m_TargetRead);
                        BuildContentInDataGridView(FormMain.EnumToolRead.DestFirst, m_TargetRead, m_OverviewTableFieldList);
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure a connection object for the group's protocol exists and matches the saved
        /// port or host. A new object is created when there is none, when the COM index or host and
        /// port differ from the last accepted source read, or after a group change; a TELDEVIA
        /// connection is also rebuilt after a retried error. Returns false after a message when
        /// setup fails.
        /// </summary>
        private bool InitializationCommMethods()
        {
            bool initializationOk = true;
            try
            {
                // Indexed with the saved COM index. -1 or an index past the end throws
                // IndexOutOfRangeException, which is reported below as a port that is no longer
                // there.
                string[] ports = SerialPort.GetPortNames();

                bool instanceChanged = false;

                switch (m_CommunicationProtocol)
                {
                    case "TeGen1":
                        if (m_Transducer == null)
                        {
                            m_Transducer = new TeGen1Transducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true);
                            instanceChanged = true;
                        }
                        else
                        {
                            // m_ComPort is -1 after a reset, so any valid saved index differs and
                            // a new transducer is created.
                            if (m_ComPort != Properties.Settings.Default.LastUsedCom || m_MaterialGroupIndexChanged)
                            {
                                m_Transducer = new TeGen1Transducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true);
                                instanceChanged = true;
                            }
                        }
                        break;
                    case "TeGen2":
                        if (m_Transducer == null)
                        {
                            m_Transducer = new TeGen2Transducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true, false);
                            instanceChanged = true;
                        }
                        else
                        {
                            if (m_ComPort != Properties.Settings.Default.LastUsedCom || m_MaterialGroupIndexChanged)
                            {
                                m_Transducer = new TeGen2Transducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true, false);
                                instanceChanged = true;
                            }
                        }
                        break;
                    case "EldaTor":
                        if (m_Transducer == null)
                        {
                            m_Transducer = new EldaTorTransducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true);
                            instanceChanged = true;
                        }
                        else
                        {
                            if (m_ComPort != Properties.Settings.Default.LastUsedCom || m_MaterialGroupIndexChanged)
                            {
                                m_Transducer = new EldaTorTransducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true);
                                instanceChanged = true;
                            }
                        }
                        break;
                    case "LiveWire":
                        if (m_Transducer == null)
                        {
                            m_Transducer = new LiveWireTransducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true);
                            instanceChanged = true;
                        }
                        else
                        {
                            if (m_ComPort != Properties.Settings.Default.LastUsedCom || m_MaterialGroupIndexChanged)
                            {
                                m_Transducer = new LiveWireTransducer(m_LogWrapper, ports[Properties.Settings.Default.LastUsedCom], true);
                                instanceChanged = true;
                            }
                        }
                        break;
                    case "TELDEVIA":
                        // An empty host is refused before any connection object is made.
                        if (Properties.Settings.Default.LastUsedHost != "")
                        {
                            if (m_TeldeviaInterface == null)
                            {
                                m_TeldeviaInterface = new TeldeviaToolMemoryAccess(m_LogWrapper, Properties.Settings.Default.LastUsedHost, Properties.Settings.Default.LastUsedPortNumber);
                                instanceChanged = true;
                            }
                            else
                            {
                                // A new object is needed when host or port differ from the last
                                // accepted read, or after a group change.
                                if ((m_UsedHost == Properties.Settings.Default.LastUsedHost && m_PortNumber == Properties.Settings.Default.LastUsedPortNumber) == false || m_MaterialGroupIndexChanged)
                                {
                                    m_TeldeviaInterface = new TeldeviaToolMemoryAccess(m_LogWrapper, Properties.Settings.Default.LastUsedHost, Properties.Settings.Default.LastUsedPortNumber);
                                    instanceChanged = true;
                                }
                                else
                                {
                                    // A rebuild after a retried error leaves instanceChanged
                                    // false, so the read data is kept, unlike the cases above.
                                    if (m_ReadingOrWritingExceptionOccurs == true)
                                    {
                                        m_TeldeviaInterface = new TeldeviaToolMemoryAccess(m_LogWrapper, Properties.Settings.Default.LastUsedHost, Properties.Settings.Default.LastUsedPortNumber);
                                    }
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show(Properties.Resources.Please_input_the_Host__IP__Port__, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            initializationOk = false;
                        }
                        break;
                    // An unknown protocol name, or none set for the group, ends here.
                    default:
                        String strLog = "This communication protocol defined in the DB for this group cannot be recognized.";
                        m_Log.Log(strLog, LogLevelEnum.LOG_WARNING);
                        strLog = Properties.Resources.This_communication_protocol_defined_in_the_DB_for_this_group_cannot_be_recognized_ ;
                        MessageBox.Show(strLog, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        initializationOk = false;
                        break;
                }

                // A new connection starts with empty source, target and check data.
                if (instanceChanged)
                {
                    m_SourceRead.Clear();
                    m_TargetRead.Clear();
                    m_TargetCheck.Clear();
                }

                if (m_Transducer != null)
                {
                    // Taken off first, so a second setup on the same transducer subscribes once.
                    m_Transducer.MeasurementDataReceived -= this.OnMeasurementDataReceived;
                    m_Transducer.MeasurementDataReceived += this.OnMeasurementDataReceived;
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                // An UnauthorizedAccessException during setup is reported as a port used by other
                // software.
                String str = $"This port is occupied by other software.\r\n\r\n{uae.ToString()}";
                m_Log.Log(str, LogLevelEnum.LOG_ERROR);
                str = Properties.Resources.This_port_is_occupied_by_other_software_ + "\r\n\r\n" + uae.ToString();
                MessageBox.Show(str, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                initializationOk = false;
            }
            catch (System.IndexOutOfRangeException oe)
            {
                String str = $"This selected COM is no longer available.";
                m_Log.Log(str + "\r\n\r\n" + oe.ToString(), LogLevelEnum.LOG_ERROR);
                str = Properties.Resources.This_selected_COM_port_is_no_longer_available_;
                MessageBox.Show(str, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                initializationOk = false;
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.LOG_WARNING);
                MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                initializationOk = false;
            }
            return initializationOk;
        }

        /// <summary>
        /// Resets the progress bar and, for the first two read steps, the data and grid that step
        /// will fill. The DestSecond and DestNext read-backs leave everything in place, so
        /// m_SourceRead and m_TargetRead survive the write. Returns the result of
        /// InitializationCommMethods.
        /// </summary>
        private bool ReadInitialization()
        {
            this.PrgProgressBar.Value = 0;
            this.PrgProgressBar.ForeColor = Color.Green;

            switch (this.m_State)
            {
                // Starting over with the source clears the copy and edit flags, so the next edit
                // starts from a fresh copy.
                case FormMain.EnumToolRead.Source:
                    this.m_SourceRead.Clear();
                    this.m_TargetCheck.Clear();
                    this.dgvSource.BackgroundColor = this.m_DataGridSourceBackColor;
                    this.dgvTarget.BackgroundColor = this.m_DataGridTargetBackColor;
                    this.dgvSource.Rows.Clear();
                    this.dgvTarget.Rows.Clear();
                    this.m_AfterEditOkOrDestFirst = false;
                    this.m_CopiedForTwoDevices = false;
                    break;
                case FormMain.EnumToolRead.DestFirst:
                    this.m_TargetRead.Clear();
                    this.m_TargetCheck.Clear();
                    this.dgvTarget.BackgroundColor = this.m_DataGridTargetBackColor;
                    this.dgvTarget.Rows.Clear();
                    break;
            }

            return this.InitializationCommMethods();
        }

        /// <summary>
        /// Serial connections are closed after each read; a TELDEVIA connection stays open for the next
        /// step. On an error, Yes calls this handler again with m_ReadingOrWritingExceptionOccurs
        /// set, which rebuilds a TELDEVIA connection. No resets the form.
        /// </summary>
        private async void btnRead_ClickAsync(object sender, EventArgs e)
        {
            if (ReadInitialization())
            {
                try
                {
                    if (m_Transducer != null)
                    {
                        await ReadMemoryAsync(m_Transducer);
                        CloseConnection();
                    }
                    else
                    {
                        if (m_TeldeviaInterface != null)
                        {
                            await ReadMemoryAsync(m_TeldeviaInterface);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CloseConnection();
                    String strMessage = ex.Message;
                    // Rewrites the message for a COM port that has disappeared. Every '.' in the
                    // message is replaced, not only the last one.
                    if (strMessage.IndexOf("Could not find file", StringComparison.Ordinal) != -1)
                    {
                        strMessage = strMessage.Replace("Could not find file", Properties.Resources.The_selected_COM);
                        strMessage = strMessage.Replace(".", " " + Properties.Resources.is_no_longer_available_);
                    }
                    this.Cursor = Cursors.Default;
                    SetBackgroundColorToRed();
                    m_Log.Log(strMessage, LogLevelEnum.LOG_ERROR);
                    strMessage += "\r\n\r\n";
                    strMessage += Properties.Resources.Retry_;
                    DialogResult messageResult = MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (messageResult == DialogResult.Yes)
                    {
                        m_ReadingOrWritingExceptionOccurs = true;
                        // The retry is called without await; this handler returns while the new
                        // attempt runs.
                        btnRead_ClickAsync(sender, e);
                    }
                    else
                    {
                        GotoTeldeviaInitialState();
                    }
                }
            }
        }

        private delegate void DlgMeasurementReceivedEvent(object sender, MeasurementDataReceivedEventArgs e);

        /// <summary>
        /// Events from another thread are sent again on the UI thread through Invoke; on the UI
        /// thread the handler does no more. An ObjectDisposedException, as when the form is already
        /// gone, is only logged.
        /// </summary>
        private void OnMeasurementDataReceived(object sender, MeasurementDataReceivedEventArgs e)
        {
            try
            {
                if (InvokeRequired)
                {
                    this.Invoke(new DlgMeasurementReceivedEvent(OnMeasurementDataReceived), new object[] { sender, e });
                }
                else {
                }
            }
            catch (ObjectDisposedException ode)
            {
                m_Log.Log(ode, LogLevelEnum.LOG_ERROR);
            }
        }

        /// <summary>
        /// Reads the tool for the current step and moves m_State on. Source reads the source,
        /// uploads it if its ident number is in the database, checks plausibility and group, then
        /// InitGui moves to DestFirst. DestFirst reads a second tool, copies marked fields into it
        /// and moves to DestSecond. DestSecond and DestNext read the target into m_TargetCheck
        /// before and after a write, moving to DestNext and then back to Source.
        /// </summary>
        private async Task<int> ReadMemoryAsync(IToolMemoryInterface reader)
        {
            this.ButtonsEnable(FormMain.EnumButtonsEnable.WhileReadingOrWriting);
            this.Cursor = Cursors.WaitCursor;
            this.Update();
            Dictionary<int, ToolMemoryField> Result = null;
            // Progress<T> created on the UI thread posts each report to that thread, so the lambda
            // runs on the UI thread even when the reader reports from another one.
            Progress<int> currentProgress = new Progress<int>(newVal => { this.PrgProgressBar.Value = newVal; });
            m_AsyncExecCancelSource = new CancellationTokenSource();
            CancellationToken token = m_AsyncExecCancelSource.Token;

            // Only TeGen2 transducers have their baud rate raised before a read.
            if (reader is TeGen2Transducer)
            {
                ((TeGen2Transducer)reader).SetMaxBaudRate();
            }

            if (this.cmbGroup.Text.Length > 0)
            {
                
                switch (this.m_State)
                {
                    case FormMain.EnumToolRead.Source:
                        try
                        {
                            m_Log.Log("Start reading:", LogLevelEnum.LOG_DETAILED);
                            // After a checksum error any recovered data is used, following a
                            // warning. Other exceptions go up to the retry prompt in
                            // btnRead_ClickAsync.
                            m_SourceRead = await reader.ReadMemoryAsync(m_Definitions, token, currentProgress, true);
                        }
                        catch (TransducerLib.Exceptions.TransducerMemoryChecksumException ex)
                        {
                            m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                            MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK,MessageBoxIcon.Warning);
                            if (ex.RecoveredData != null)
                                m_SourceRead = ex.RecoveredData;
                        }

                        // An empty result, such as a checksum error without recovered data, leaves
                        // the state unchanged, so the same step can be read again.
                        if (m_SourceRead.Count != 0)
                        {
                            // Cleared after a good read, so the next setup reuses the TELDEVIA
                            // connection.
                            m_ReadingOrWritingExceptionOccurs = false;
                            m_Log.Log($"{m_SourceRead.Count} values read: Source device read.", LogLevelEnum.LOG_DETAILED);

                            String sourceIdentNr = null, sourceSerialNr = null;
                            GetIdentNrAndSerialNr(ref sourceIdentNr, ref sourceSerialNr, m_SourceRead);

                            // The source is uploaded before the plausibility and group checks, so
                            // a tool that is then refused is still recorded.
                            if (CheckIfSourceIdentNrInDb(sourceIdentNr))
                            {
                                WriteCurrentDataToDbAsync(sourceSerialNr, sourceIdentNr, m_SourceRead);
                                m_SourceInDbRecorded = true;
                            }

                            // True means stop: the ident or serial field was missing, or the user
                            // answered No; the form has already been reset in both cases.
                            if (!CheckPlausibilityOfIdentAndSerialNrToBreak(m_SourceRead))
                            {
                                // A tool whose ident number is not in the group's datasets needs
                                // confirmation; No resets the form.
                                if (IsIdentNumberMatchesLicense(sourceIdentNr))
                                {
                                    InitGui();
                                }
                                else
                                {
                                    dgvSource.BackgroundColor = Color.Red;
                                    // Takes the name after "- ". For "16 - Name" the index of "- "
                                    // is 3, and 3 + 2 = 5 gives "Name".
                                    String groupName = cmbGroup.Text.Substring(cmbGroup.Text.IndexOf("- ", StringComparison.Ordinal) + 2);
                                    m_Log.Log("Cannot find the ident number " + sourceIdentNr + " in the group " + groupName, LogLevelEnum.LOG_ERROR);
                                    String strMessage = string.Format(Properties.Resources.Cannot_find_the_Ident_number__0__in_the_group__1__, sourceIdentNr, groupName);
                                    DialogResult DlgResult = MessageBox.Show(strMessage + "\r\n" + Properties.Resources.Are_you_sure_to_continue_, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (DlgResult == DialogResult.Yes)
                                        InitGui();
                                    else
                                        GotoTeldeviaInitialState();
                                }
                            }
                        }
                        break;
                    case FormMain.EnumToolRead.DestFirst:
                        try
                        {
                            m_Log.Log("Start reading: ", LogLevelEnum.LOG_DETAILED);
                            m_TargetRead = await reader.ReadMemoryAsync(m_Definitions, token, currentProgress, true);
                        }
                        catch (TransducerLib.Exceptions.TransducerMemoryChecksumException ex)
                        {
                            m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                            MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            if (ex.RecoveredData != null)
                                m_TargetRead = ex.RecoveredData;
                        }

                        if (m_TargetRead.Count != 0)
                        {
                            m_ReadingOrWritingExceptionOccurs = false;
                            m_Log.Log($"{m_TargetRead.Count} values read: Target device read.", LogLevelEnum.LOG_DETAILED);

                            // After a plausible second tool the state goes straight to DestSecond,
                            // so Write is the next step. m_CopiedForTwoDevices makes
                            // CheckSourceAndTargetTools expect another serial number with the same
                            // ident number.
                            if (!CheckPlausibilityOfIdentAndSerialNrToBreak(m_TargetRead))
                            {
                                ButtonsEnable(FormMain.EnumButtonsEnable.AfterReadingDest);
                                this.Cursor = Cursors.Default;
                                btnRead.Text = Properties.Resources._Read_Source_Tool_Memory;
                                BuildContentInDataGridView(FormMain.EnumToolRead.DestFirst, m_TargetRead, m_OverviewTableFieldList);
                                dgvTarget.BackgroundColor = Color.SeaGreen;

                                this.m_AfterEditOkOrDestFirst = true;
                                this.m_State = FormMain.EnumToolRead.DestSecond;
                                // The copy runs after the grid was built, so the grid shows the
                                // second tool as read, not the copied values.
                                CopyDataToTarget();
                                m_CopiedForTwoDevices = true;
                            }
                        }

                        break;
                    case FormMain.EnumToolRead.DestSecond:
                        m_Log.Log("Start reading:", LogLevelEnum.LOG_DETAILED);
                        // Synchronous read with no await before it in this method. When
                        // btnRead_ClickAsync is called without await from
                        // CheckSourceAndTargetTools, m_TargetCheck is therefore filled by the time
                        // that call returns.
                        m_TargetCheck = reader.ReadMemory(m_Definitions, token, currentProgress, false);
                        if (m_TargetCheck.Count != 0)
                        {
                            m_ReadingOrWritingExceptionOccurs = false;
                            m_Log.Log($" {m_TargetCheck.Count} values read: Target device read before writing, to check if the source and target are the same tools or not.", LogLevelEnum.LOG_DETAILED);
                            this.Cursor = Cursors.Default;
                            // A read that returns nothing leaves the state at DestSecond.
                            this.m_State = FormMain.EnumToolRead.DestNext;
                        }
                        break;
                    case FormMain.EnumToolRead.DestNext:
                        try
                        {
                            m_TargetCheck.Clear();
                            m_Log.Log("Start reading:", LogLevelEnum.LOG_DETAILED);
                            // The same synchronous read serves the verification called from
                            // WriteDataToDbAfterWritingAndPlausiCheck.
                            m_TargetCheck = reader.ReadMemory(m_Definitions, token, currentProgress, true);
                        }
                        catch (TransducerLib.Exceptions.TransducerMemoryChecksumException ex)
                        {
                            m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                            MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            if (ex.RecoveredData != null)
                                m_TargetCheck = ex.RecoveredData;
                        }

                        if (m_TargetCheck.Count != 0)
                        {
                            m_ReadingOrWritingExceptionOccurs = false;
                            m_Log.Log($"{m_TargetCheck.Count} values read: Target device read after writing, to check if writing is successful.", LogLevelEnum.LOG_DETAILED);
                            this.Cursor = Cursors.Default;
                            // The flow for this tool ends with the verification read, and the next
                            // Read starts with a source again.
                            this.m_State = FormMain.EnumToolRead.Source;
                        }

                        break;
                }
            }
            else
            {
                // Without a group nothing is read, and the controls return to the standard layout.
                m_Log.Log("No group is selected!", LogLevelEnum.LOG_ERROR);
                MessageBox.Show(Properties.Resources.No_group_is_selected_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Cursor = Cursors.Default;
                this.ButtonsEnable(FormMain.EnumButtonsEnable.Standard);
            }

            return Result?.Count ?? 0;
        }

        /// <summary>
        /// Accepts the source read: the next Read targets a second tool, and the group lock is
        /// applied through the AfterReading layout.
        /// </summary>
        private void InitGui()
        {
            this.m_State = FormMain.EnumToolRead.DestFirst;
            btnRead.Text = Properties.Resources._Read_Target_Tool_Memory;
            this.ButtonsEnable(FormMain.EnumButtonsEnable.AfterReading);
            this.Cursor = Cursors.Default;
            BuildContentInDataGridView(FormMain.EnumToolRead.Source, m_SourceRead, m_OverviewTableFieldList);
            dgvSource.BackgroundColor = Color.SeaGreen;

            m_MaterialGroupIndexChanged = false;

            // The port and host recorded here let InitializationCommMethods keep this connection
            // until a setting changes.
            m_ComPort = Properties.Settings.Default.LastUsedCom;

            m_UsedHost = Properties.Settings.Default.LastUsedHost;
            m_PortNumber = Properties.Settings.Default.LastUsedPortNumber;
        }

        /// <summary>
        /// For each field number found in the source, the target and the definitions, the source
        /// value replaces the target value when the definition's CopyToNew is true and the source
        /// value is not null. Example: field 12 with CopyToNew true and source value 5 sets target
        /// field 12 to 5; with CopyToNew false it keeps the second tool's value. Fields found in
        /// only one dictionary are untouched.
        /// </summary>
        private void CopyDataToTarget()
        {
            m_Log.Log("Copy parameters to target device", LogLevelEnum.LOG_DETAILED);

            foreach (KeyValuePair<int, ToolMemoryField> valueOri in m_SourceRead)
            {
                foreach (KeyValuePair<int, ToolMemoryField> valueDest in m_TargetRead)
                {
                    foreach (TransducerLib.Models.DataFieldDefinition definition in m_Definitions)
                    {
                        if (definition.ValueID == valueOri.Key && definition.ValueID == valueDest.Key)
                        {
                            if (definition.CopyToNew != null)
                            {
                                if ((bool)definition.CopyToNew)
                                {
                                    if (valueOri.Value.Value != null)
                                    {
                                        valueDest.Value.Value = valueOri.Value.Value;
                                    }
                                }
                            }
                            else
                            {
                                m_Log.Log($"CopyToNew of the FieldNumber: {valueOri.Key} is not defined in the database.", LogLevelEnum.LOG_ERROR);
                            }
                        }
                    }
                }
            }
            if (m_TeldeviaService != null)
            {
                List<int> serviceStampConfigList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                // The stamp is written into m_TargetRead, so it becomes part of the next write.
                m_TeldeviaService.StampService(serviceStampConfigList, ref m_TargetRead, true);
            }
        }

        /// <summary>
        /// Fetches the group's field definitions with a blocking call and converts them. A
        /// definition without a DataType is reported and left out. An unknown DataType throws, and
        /// the group change's error handler reports it. Which definitions are kept depends on
        /// m_CommunicationProtocol, so it must be set first.
        /// </summary>
        private List<TransducerLib.Models.DataFieldDefinition> GetDefinitions(int groupId)
        {
            List<TransducerLib.Models.DataFieldDefinition> definitions = new List<TransducerLib.Models.DataFieldDefinition>();

            ICollection<ApiDataFieldDefinition> data = m_ApiClient.DataFieldDefinitionAsync(Environment.UserName, groupId).Result;
            foreach (ApiDataFieldDefinition apiDefinition in data)
            {
                if (apiDefinition.DataType != null)
                {
                    // CopyToNew is true only when the database holds 1; any other value, or none,
                    // gives false.
                    TransducerLib.Models.DataFieldDefinition definition = new TransducerLib.Models.DataFieldDefinition
                    {
                        ValueID = apiDefinition.ValueID,
                        ValueName = apiDefinition.ValueName,
                        UserLevel = apiDefinition.UserLevel,
                        CopyToNew = apiDefinition.CopyToNew == 1,
                        DataLength = apiDefinition.DataLength,
                        MemoryAddress = apiDefinition.MemoryAddress ?? 0,
                        GroupNr = apiDefinition.GroupNr,
                        ItemNr = apiDefinition.ItemNr,
                        Chip = apiDefinition.Chip,
                        ValidationRegEx= apiDefinition.ValidationRegEx
                    };

                    if (Enum.IsDefined(typeof(DataFieldDefinitionDataType), apiDefinition.DataType))
                        definition.DataType = (TrdMemoryDataType)apiDefinition.DataType;
                    else
                        throw new NotImplementedException($"DataType {apiDefinition.DataType} is not known!");

                    // && binds tighter than ||. For TELDEVIA a field is kept when it has a group or
                    // item number, and for any other protocol when it has a memory address.
                    // MemoryAddress is tested on the database record, so a missing address is not
                    // mistaken for the 0 stored above.
                    if ((apiDefinition.GroupNr != null || apiDefinition.ItemNr != null) && m_CommunicationProtocol == "TELDEVIA" || apiDefinition.MemoryAddress != null && m_CommunicationProtocol != "TELDEVIA")
                    {
                        definitions.Add(definition);
                    }
                    else
                    {
                        m_Log.Log($"Definition of field {apiDefinition.ValueID} ){apiDefinition.ValueName}) is not used.", LogLevelEnum.LOG_TRACE);
                    }
                }
                else
                {
                    String strLog = $"DataType for ValueID {apiDefinition.ValueID} of MaterialGroupId {groupId} is missing!";
                    m_Log.Log(strLog, LogLevelEnum.LOG_WARNING);
                    strLog = string.Format(Properties.Resources.DataType_for_ValueID__0__of_MaterialGroupId__1__is_missing_, apiDefinition.ValueID, groupId);
                    MessageBox.Show(strLog, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            return definitions;
        }

        /// <summary>
        /// Uploads the target's state as read just before writing. If the source was already
        /// uploaded and this check read equals it, as when the same unchanged tool is written back,
        /// the upload is skipped so the same data is not recorded twice.
        /// </summary>
        private void WriteDataToDbBeforeWriting()
        {
            if (m_SourceInDbRecorded)
            {
                if (!CompareObject(m_SourceRead, m_TargetCheck, false))
                {
                    WriteCurrentDataToDbAsync(m_TargetSerialNr, m_TargetIdentNr, m_TargetCheck);
                }
            }
            else
            {
                WriteCurrentDataToDbAsync(m_TargetSerialNr, m_TargetIdentNr, m_TargetCheck);
            }
        }
        /// <summary>
        /// Runs the DestNext read (without await, but synchronous in that state) to fill
        /// m_TargetCheck from the written tool, uploads it, then checks it against m_TargetRead
        /// field by field. CompareObject accepts float differences up to 0.001 and fields on the
        /// group's ignore list.
        /// </summary>
        private void WriteDataToDbAfterWritingAndPlausiCheck(object sender, EventArgs e)
        {
            btnRead_ClickAsync(sender, e);
            // Ident and serial number now come from the tool as written.
            GetIdentNrAndSerialNr(ref m_TargetIdentNr, ref m_TargetSerialNr, m_TargetCheck);
            WriteCurrentDataToDbAsync(m_TargetSerialNr, m_TargetIdentNr, m_TargetCheck);

            if (CompareObject(m_TargetRead, m_TargetCheck, true))
            {
                dgvTarget.BackgroundColor = Color.SeaGreen;
                m_Log.Log("Written successfully!", LogLevelEnum.LOG_DETAILED);
                MessageBox.Show(Properties.Resources.Written_successfully_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                dgvTarget.BackgroundColor = Color.Red;// only Target
                m_Log.Log("Verification of the written data failed!", LogLevelEnum.LOG_WARNING);
                MessageBox.Show(Properties.Resources.Verification_of_the_written_data_failed_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Write sequence: set up the connection, require ident and serial number in the target
        /// data, read the target back and compare it with the source, require the target ident
        /// number in the database, upload the pre-write state, write, read back and verify, then
        /// reset the form. A failed tool or database check resets the form; missing numbers only
        /// show a message. An exception offers a retry that calls this handler again with
        /// m_ReadingOrWritingExceptionOccurs set.
        /// </summary>
        private async void btnWrite_ClickAsync(object sender, EventArgs e)
        {
            try
            {
                bool initializationOk = InitializationCommMethods();
                if (initializationOk)
                {
                    if (IsIdentNrAndSerialNrPresent())
                    {
                        if (CheckSourceAndTargetTools(sender, e))
                        {
                            if (CheckIfTargetIdentNrInDb())
                            {
                                WriteDataToDbBeforeWriting();
                                if (m_Transducer != null)
                                {
                                    await WriteMemoryAsync(m_Transducer);
                                    m_ReadingOrWritingExceptionOccurs = false;
                                }
                                else
                                {
                                    if (m_TeldeviaInterface != null)
                                    {
                                        await WriteMemoryAsync(m_TeldeviaInterface);
                                        m_ReadingOrWritingExceptionOccurs = false;
                                    }
                                }
                                WriteDataToDbAfterWritingAndPlausiCheck(sender, e);

                                GotoTeldeviaInitialState();
                            }
                            else
                            {
                                GotoTeldeviaInitialState();
                            }
                        }
                        else
                        {
                            GotoTeldeviaInitialState();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CloseConnection();
                String strMessage = ex.Message;
                this.Cursor = Cursors.Default;
                SetBackgroundColorToRed();
                m_Log.Log(ex.ToString(), LogLevelEnum.LOG_ERROR);
                strMessage += "\r\n\r\n";
                strMessage += Properties.Resources.Retry_;
                DialogResult messageResult = MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (messageResult == DialogResult.Yes)
                {
                    m_ReadingOrWritingExceptionOccurs = true;
                    btnWrite_ClickAsync(sender, e);
                }
                else
                {
                    GotoTeldeviaInitialState();
                }
            }
        }

        /// <summary>
        /// True only for a non-empty ident number found in the database. An unknown number warns
        /// that the source will not be uploaded but does not stop the read; an empty or null number
        /// returns false without a message.
        /// </summary>
        private bool CheckIfSourceIdentNrInDb(String sourceIdentNr)
        {
            Boolean resultOfIdentNr = false;
            String strCrLf = "\r\n";

            if (!string.IsNullOrEmpty(sourceIdentNr))
            {
                if (IsIdentNrInDb(sourceIdentNr))
                {
                    resultOfIdentNr = true;
                }
                else
                {
                    String strMessageLog = "The data of the source device will not be written to the DB.";
                    strMessageLog += strCrLf + strCrLf;
                    strMessageLog += "Cannot find this source ident number " + sourceIdentNr + " in the DB.";
                    strMessageLog += strCrLf;
                    strMessageLog += "Please contact the service team and write the ident number " + sourceIdentNr + " to the email address service@support.example.";
                    m_Log.Log(strMessageLog, LogLevelEnum.LOG_ERROR);

                    String strMessage = string.Format(Properties.Resources.The_data_of_the_source_device_will_not_be_written_to_the_DB_);
                    strMessage += strCrLf + strCrLf;
                    strMessage += string.Format(Properties.Resources.Cannot_find_this_source_ident_number__0__in_the_DB_, sourceIdentNr);
                    strMessage += strCrLf;
                    strMessage += string.Format(Properties.Resources.Please_contact_ZALLENIX_and_write_the_ident_number__0__to_the_email_address_service_west_BrateVan_com_, sourceIdentNr);
                    MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            return resultOfIdentNr;
        }

        /// <summary>
        /// Takes ident and serial number from m_TargetRead, the data about to be written. These
        /// values, not the ones from the check read, are used by the pre-write upload that follows.
        /// An unknown ident number blocks the write and turns the target grid red.
        /// </summary>
        private bool CheckIfTargetIdentNrInDb()
        {
            Boolean resultOfIdentNr = false;
            String strCrLf = "\r\n"; 

            GetIdentNrAndSerialNr(ref m_TargetIdentNr, ref m_TargetSerialNr, m_TargetRead);
            if (IsIdentNrInDb(m_TargetIdentNr))
            {
                resultOfIdentNr = true;
            }
            else
            {
                dgvTarget.BackgroundColor = Color.Red;//only Destination
                String strMessageLog = "Writing is not allowed!";
                strMessageLog += strCrLf + strCrLf;
                strMessageLog += "Cannot find this target ident number " + m_TargetIdentNr + " in the Database.";
                strMessageLog += strCrLf;
                strMessageLog += "Please contact the service team and write the ident number " + m_TargetIdentNr + " to the email address service@support.example.";
                m_Log.Log(strMessageLog, LogLevelEnum.LOG_ERROR);

                String strMessage = Properties.Resources.Writing_is_not_allowed_;
                strMessage += strCrLf + strCrLf;
                strMessage += string.Format(Properties.Resources.Cannot_find_this_target_ident_number__0__in_the_DB_, m_TargetIdentNr);
                strMessage += strCrLf;
                strMessage += string.Format(Properties.Resources.Please_contact_ZALLENIX_and_write_the_ident_number__0__to_the_email_address_service_west_BrateVan_com_, m_TargetIdentNr);
                MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return resultOfIdentNr;
        }

        /// <summary>
        /// Searches the datasets returned for group id 0 for an exact MatNo match, blocking on the
        /// call; the number is not trimmed, unlike in IsIdentNumberMatchesLicense. A null number
        /// returns false without a request.
        /// </summary>
        private bool IsIdentNrInDb(String targetIdentNr)
        {
            bool resultOfIdentNrInDb = false;
            if (targetIdentNr != null)
            {
                ICollection<MaterialDataset> data = m_ApiClient.MaterialDatasetAsync(Environment.UserName, 0).Result;
                if (data != null)
                {
                    foreach (var dataset in data)
                    {
                        if (dataset.MatNo != null)
                        {
                            if (dataset.MatNo == targetIdentNr)
                            {
                                resultOfIdentNrInDb = true;
                                break;
                            }
                        }
                    }
                }
            }
            return resultOfIdentNrInDb;
        }
        /// <summary>
        /// Checks the numbers in m_TargetRead. Only null fails, and null also results when a field
        /// could not be found; an empty string counts as present.
        /// </summary>
        private bool IsIdentNrAndSerialNrPresent()
        {
            bool returnResult = true;
            String identNr = null, serialNr = null;
            GetIdentNrAndSerialNr(ref identNr, ref serialNr, m_TargetRead);
            if (identNr == null || serialNr == null)
            {
                returnResult = false;
                MessageBox.Show(Properties.Resources.Neither_the_ident_number_nor_serial_number_could_be_null_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return returnResult;
        }

        /// <summary>
        /// Reads the target again (DestSecond) into m_TargetCheck and compares its numbers with the
        /// source's. After an edit of the same tool (level 2 and up, no two-tool copy) serial and
        /// ident number must both match, or the write is refused. After a two-tool copy, or below
        /// level 2, the target must have another serial number and the same ident number, or the
        /// user is asked. With no edit or copy, as for the counter reset, nothing is compared.
        /// </summary>
        private bool CheckSourceAndTargetTools(object sender, EventArgs e)
        {
            bool returnResult = true;
            String strCrLf = "\r\n";
            String sourceData_IdentNr = null, sourceData_SerialNr = null;
            GetIdentNrAndSerialNr(ref sourceData_IdentNr, ref sourceData_SerialNr, m_SourceRead);
            // Called without await; in the DestSecond state the read is synchronous, so
            // m_TargetCheck is filled by the next line.
            btnRead_ClickAsync(sender, e);
            GetIdentNrAndSerialNr(ref m_TargetIdentNr, ref m_TargetSerialNr, m_TargetCheck);

            if (m_AfterEditOkOrDestFirst)
            {
                if (m_UserLevel >= EnumUserLevel.UserLevel2 && !m_CopiedForTwoDevices)
                {
                    // Example: source and target both with serial A1 and equal ident numbers pass;
                    // any difference refuses the write.
                    if (sourceData_SerialNr != m_TargetSerialNr || sourceData_IdentNr != m_TargetIdentNr)
                    {
                        dgvTarget.BackgroundColor = Color.Red;
                        String strMessageLog = "The Source device and target device are not the same.";
                        strMessageLog += strCrLf + strCrLf;
                        strMessageLog += "Source: serial no. " + sourceData_SerialNr;
                        strMessageLog += strCrLf;
                        strMessageLog += "Destination: serial no. " + m_TargetSerialNr;
                        strMessageLog += strCrLf + strCrLf;
                        strMessageLog += "Source: ident no. " + sourceData_IdentNr;
                        strMessageLog += strCrLf;
                        strMessageLog += "Destination: ident no. " + m_TargetIdentNr;
                        strMessageLog += strCrLf + strCrLf;
                        strMessageLog += "Data is not written!";
                        strMessageLog += strCrLf + strCrLf;
                        strMessageLog += "If you want to copy, you must read the target device before editing.";
                        m_Log.Log(strMessageLog.Replace(strCrLf, " "), LogLevelEnum.LOG_ERROR);

                        String strMessage = Properties.Resources.The_source_device_and_target_device_are_not_the_same_;
                        strMessage += strCrLf + strCrLf;
                        strMessage += string.Format(Properties.Resources.Source__serial_no___0_, sourceData_SerialNr);
                        strMessage += strCrLf;
                        strMessage += string.Format(Properties.Resources.Destination__serial_no___0_, m_TargetSerialNr);
                        strMessage += strCrLf + strCrLf;
                        strMessage += string.Format(Properties.Resources.Source__ident_no___0_, sourceData_IdentNr);
                        strMessage += strCrLf;
                        strMessage += string.Format(Properties.Resources.Destination__ident_no___0_, m_TargetIdentNr);
                        strMessage += strCrLf + strCrLf;
                        strMessage += Properties.Resources.Data_is_not_written_;
                        strMessage += strCrLf + strCrLf;
                        strMessage += Properties.Resources.If_you_want_to_copy__you_must_read_the_target_device_before_editing_;
                        MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        returnResult = false;
                    }
                }
                else
                {
                    // Example: source serial A1 and target B2, both with ident 100, pass without a
                    // question; a shared serial number or different ident numbers lead to the
                    // Yes/No question.
                    if (sourceData_SerialNr == m_TargetSerialNr || sourceData_IdentNr != m_TargetIdentNr)
                    {
                        dgvTarget.BackgroundColor = Color.Red;
                        String strMessageLog = "The source and target device have the same serial number, or they have different ident numbers.";
                        strMessageLog += strCrLf + strCrLf;
                        strMessageLog += "Source: serial no. " + sourceData_SerialNr;
                        strMessageLog += strCrLf;
                        strMessageLog += "Destination: serial no. " + m_TargetSerialNr;
                        strMessageLog += strCrLf + strCrLf;
                        strMessageLog += "Source: ident no. " + sourceData_IdentNr;
                        strMessageLog += strCrLf;
                        strMessageLog += "Destination: ident no. " + m_TargetIdentNr;
                        strMessageLog += strCrLf + strCrLf;
                        strMessageLog += "Are you sure to go next in order to copy the source memory to the target memory?";
                        m_Log.Log(strMessageLog.Replace(strCrLf, " "), LogLevelEnum.LOG_ERROR);

                        string strMessage = Properties.Resources.The_source_and_target_device_have_the_same_serial_number__or_they_have_different_ident_numbers_;
                        strMessage += strCrLf + strCrLf;
                        strMessage += string.Format(Properties.Resources.Source__serial_no___0_, sourceData_SerialNr);
                        strMessage += strCrLf;
                        strMessage += string.Format(Properties.Resources.Destination__serial_no___0_, m_TargetSerialNr);
                        strMessage += strCrLf + strCrLf;
                        strMessage += string.Format(Properties.Resources.Source__ident_no___0_, sourceData_IdentNr);
                        strMessage += strCrLf;
                        strMessage += string.Format(Properties.Resources.Destination__ident_no___0_, m_TargetIdentNr);
                        strMessage += strCrLf + strCrLf;
                        strMessage += Properties.Resources.Are_you_sure_to_go_next_in_order_to_copy_the_source_memory_to_the_target_memory_;
                        if (MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            returnResult = false;
                        }
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Compares fields with the same key in both dictionaries; keys present in only one are not
        /// checked. Both empty counts as equal, and exactly one empty as unequal. With
        /// verificationOfWrittenData each difference is also shown in a message box, otherwise it
        /// is only logged at trace level.
        /// </summary>
        public static bool CompareObject(Dictionary<int, ToolMemoryField> dictionary1, Dictionary<int, ToolMemoryField> dictionary2, bool verificationOfWrittenData)
        {
            if (!verificationOfWrittenData)
            {
                m_Log.Log("Compare Object:", LogLevelEnum.LOG_TRACE);
            }
            else
            {
                m_Log.Log("Verification of the written data:", LogLevelEnum.LOG_DETAILED);
            }

            Boolean sourceEqualsTarget = true;
            try
            {
                // Items are paired by key with nested loops, so the work grows with the product of
                // both sizes.
                if (dictionary1.Count != 0 && dictionary2.Count != 0)
                {
                    foreach (var item1 in dictionary1)
                    {
                        foreach (var item2 in dictionary2)
                        {
                            if (item1.Key == item2.Key)
                            {
                                // A null expected value only equals a null actual value.
                                if (item1.Value.Value == null)
                                {
                                    if (item1.Value.Value != item2.Value.Value)
                                    {
                                        sourceEqualsTarget = false;
                                        Object value1 = item1.Value.Value != null ? item1.Value.Value : "NULL";
                                        if (!verificationOfWrittenData)
                                        {
                                            String type1 = item1.Value.Value?.GetType() != null ? item1.Value.Value.GetType().ToString() : "Null";
                                            m_Log.Log($"Object of the FieldNumber: {item1.Key} are different, " +
                                                      $"Value1: {value1}:,\tDataType: {type1}, " +
                                                      $"\tValue2: {item2.Value.Value}, \tDataType: {item2.Value.Value?.GetType()}", LogLevelEnum.LOG_TRACE);
                                        }
                                        else
                                        {
                                            String msg = "Difference: \r\n";
                                            msg += $"Field {item1.Key}: expected: {value1}, actual: {item2.Value.Value}";
                                            m_Log.Log(msg, LogLevelEnum.LOG_ERROR);
                                            msg = string.Format(Properties.Resources.Difference____0_Field__1___expected___2___actual___3_, "\r\n", item1.Key, value1, item2.Value.Value);
                                            MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                    }
                                }
                                else
                                {
                                    // Byte arrays are compared by content, since Equals on arrays
                                    // compares references.
                                    if (item1.Value.Value is byte[])
                                    {
                                        if (item2.Value.Value != null)
                                        {
                                            if (CheckEquality((byte[])item1.Value.Value, (byte[])item2.Value.Value))
                                            {
                                                if (item1.Value.Value.GetType() != item1.Value.Value.GetType())
                                                {
                                                    sourceEqualsTarget = false;
                                                    m_Log.Log($"Object of the FieldNumber: {item1.Key} are identical, but object's type different", LogLevelEnum.LOG_TRACE);
                                                }
                                            }
                                            else
                                            {
                                                sourceEqualsTarget = false;
                                                if (!verificationOfWrittenData)
                                                {
                                                    m_Log.Log($"Object of the FieldNumber: {item1.Key} are different, " +
                                                              $"Value1: {item1.Value.Value},\tDataType: {item1.Value.Value.GetType()}, " +
                                                              $"\tValue2: {item2.Value.Value}, \tDataType: {item2.Value.Value.GetType()}", LogLevelEnum.LOG_TRACE);
                                                }
                                                else
                                                {
                                                    String msg = "Difference: \r\n";
                                                    msg += $"Field {item1.Key}: expected: {item1.Value.Value}, actual: {item2.Value.Value}";
                                                    m_Log.Log(msg, LogLevelEnum.LOG_ERROR);
                                                    msg = string.Format(Properties.Resources.Difference____0_Field__1___expected___2___actual___3_, "\r\n", item1.Key, item1.Value.Value, item2.Value.Value);
                                                    MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            sourceEqualsTarget = false;
                                            ShowMessageIfValueDifferent(verificationOfWrittenData, item1, item2);
                                        }
                                    }
                                    else
                                    {
                                        // Equals on boxed values also compares types, so an int 5
                                        // does not equal a uint 5.
                                        if (item1.Value.Value.Equals(item2.Value.Value))
                                        {
                                            if (item1.Value.Value.GetType() != item1.Value.Value.GetType())
                                            {
                                                sourceEqualsTarget = false;
                                                m_Log.Log($"Object of the FieldNumber: {item1.Key} are identical, but object's type different" , LogLevelEnum.LOG_TRACE);
                                            }
                                        }
                                        else
                                        {
                                            // A difference is accepted when the field is on the
                                            // group's ignore list or both are floats within 0.001.
                                            // Without special settings, no mismatch in this branch
                                            // is counted.
                                            if (m_SpecialSettings != null)
                                            {
                                                List<int> configList = m_SpecialSettings.GetIgnoreVerificationFieldList(m_GroupId);

                                                if (IsParameterCrc(configList, item1.Key) == false)
                                                {
                                                    if (CheckIfFloatRoundingOk(item1.Value.Value, item2.Value.Value) == false)
                                                    {
                                                        sourceEqualsTarget = false;
                                                        ShowMessageIfValueDifferent(verificationOfWrittenData, item1, item2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (dictionary1.Count == 0 && dictionary2.Count == 0)
                {
                    sourceEqualsTarget = true;
                }
                else
                {
                    sourceEqualsTarget = false;
                    m_Log.Log("Comparison failed.", LogLevelEnum.LOG_ERROR);
                }
                return sourceEqualsTarget;
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return sourceEqualsTarget;
            }
        }

        /// <summary>
        /// Logs a field difference at trace level or, for verification, logs it as an error and
        /// shows it. A null actual value is printed as NULL.
        /// </summary>
        private static void ShowMessageIfValueDifferent(bool verificationOfWrittenData, KeyValuePair<int, ToolMemoryField> item1, KeyValuePair<int, ToolMemoryField> item2)
        {
            Object valueAfter = item2.Value.Value != null ? item2.Value.Value : "NULL";
            if (!verificationOfWrittenData)
            {
                String type2 = item2.Value.Value?.GetType() != null ? item2.Value.Value.GetType().ToString() : "NULL";
                m_Log.Log($"Object of the FieldNumber: {item1.Key} are different, " +
                          $"Value1: {item1.Value.Value}:,\tDataType: {item1.Value.Value?.GetType()}, " +
                          $"\tValue2: {valueAfter}, \tDataType: {type2}", LogLevelEnum.LOG_TRACE);
            }
            else
            {
                String msg = "Difference: \r\n";
                msg += $"Field {item1.Key}: expected: {item1.Value.Value}, actual: {valueAfter}";
                m_Log.Log(msg, LogLevelEnum.LOG_ERROR);
                msg = string.Format(Properties.Resources.Difference____0_Field__1___expected___2___actual___3_, "\r\n", item1.Key, item1.Value.Value, valueAfter);
                MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Treats two values as equal when the first is a float and they differ by at most 0.001.
        /// Example: 0.3f and 0.299999f differ by about 0.000001 and pass; 0.3f and 0.302f do not.
        /// If the first value is not a float, the result is false. A second value that Convert
        /// cannot turn into a float is logged and shown, and the result is false.
        /// </summary>
        private static bool CheckIfFloatRoundingOk(Object value1, Object value2)
        {
            Boolean resultOfCheck = false;
            try
            {
                if (value1 != null && value2 != null)
                {
                    if (value1 is float)
                    {//this is the rounding problem 0.3 to 0.299999
                        float valueFirst = Convert.ToSingle(value1);
                        float valueSecond = Convert.ToSingle(value2);
                        if (Math.Abs(valueFirst - valueSecond) <= 0.001)
                        {
                            resultOfCheck = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return resultOfCheck;
        }

        /// <summary>
        /// True when fieldNumber appears in configList; the whole list is scanned even after a
        /// match.
        /// </summary>
        private static Boolean IsParameterCrc(List<int> configList, int fieldNumber)
        {
            Boolean result = false;
            for (int i = 0; i < configList.Count; i++)
            {
                if (fieldNumber == configList[i])
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Compares element by element with the default equality comparer; arrays of different
        /// length are unequal.
        /// </summary>
        private static Boolean CheckEquality<T>(T[] first, T[] second)
        {
            return first.SequenceEqual(second);
        }

        /// <summary>
        /// Collects the definitions of fields 804 to 806 and turns their values into signed 32-bit
        /// numbers with the same bits: each value is converted to uint, then cast to Int32, which
        /// wraps in the default unchecked context. Example: 4294967295 becomes -1, and 10 stays 10.
        /// Values change in place in the dictionary's field objects. A negative or non-numeric
        /// value makes Convert.ToUInt32 throw.
        /// </summary>
        public static void PrepareMinusValueToWrite804To806(ref Dictionary<int, ToolMemoryField> dictionary, ref List<TransducerLib.Models.DataFieldDefinition> definitionOf3Fields, List<TransducerLib.Models.DataFieldDefinition> definitions)
        {
            foreach (var def in definitions)
            {
                if (def.ValueID == 804 || def.ValueID == 805 || def.ValueID == 806)
                {
                    definitionOf3Fields.Add(def);
                }
            }

            foreach (var item in dictionary)
            {
                if (item.Key == 804 || item.Key == 805 || item.Key == 806)
                {
                    uint motorValue = Convert.ToUInt32(item.Value.Value);
                    item.Value.Value = (Int32)motorValue;
                }
            }
        }

        /// <summary>
        /// For field 114 named "Modification Counter" and field 224 named "Max Reverse Torque",
        /// converts the value in m_TargetRead to the CLR type named by the definition's DataType
        /// (UInt16 or byte; UInt32 or UInt16). Key, name and definition must all match. Example: an
        /// int 5 in field 114 with a UInt16 definition becomes (ushort)5. A value too large for the
        /// type, such as 300 for byte, throws OverflowException.
        /// </summary>
        private void CorrectTypeBecauseOfWrongDefInDb()
        {
            foreach (var def in m_Definitions)
            {
                foreach (var item in m_TargetRead)
                {
                    if (item.Key == 114 && item.Value.ValueName == "Modification Counter" && def.ValueID == 114)
                    {
                        if (item.Value.Value != null && def.DataType == TrdMemoryDataType.UInt16 && !(item.Value.Value is UInt16))
                        {
                            item.Value.Value = Convert.ToUInt16(item.Value.Value);
                            m_Log.Log("Filed nr. 114 Convert to ushort", LogLevelEnum.LOG_TRACE);
                        }
                        else if (item.Value.Value != null && def.DataType == TrdMemoryDataType.UInt8 && !(item.Value.Value is byte))
                        {
                            item.Value.Value = Convert.ToByte(item.Value.Value);
                            m_Log.Log("Filed nr. 114 Convert to byte", LogLevelEnum.LOG_TRACE);
                        }
                    }
                    if (item.Key == 224 && item.Value.ValueName == "Max Reverse Torque" && def.ValueID == 224)
                    {
                        if (item.Value.Value != null && def.DataType == TrdMemoryDataType.UInt32 && !(item.Value.Value is UInt32))
                        {
                            item.Value.Value = Convert.ToUInt32(item.Value.Value);
                            m_Log.Log("Filed nr. 224 Convert to Uint32", LogLevelEnum.LOG_TRACE);
                        }
                        else if (item.Value.Value != null && def.DataType == TrdMemoryDataType.UInt16 && !(item.Value.Value is UInt16))
                        {
                            item.Value.Value = Convert.ToUInt16(item.Value.Value);
                            m_Log.Log("Filed nr. 224 Convert to ushort", LogLevelEnum.LOG_TRACE);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For group 16 only, writes fields 804 to 806 a second time after the main write, with the
        /// signed values from PrepareMinusValueToWrite804To806. The copy of m_TargetRead has new
        /// field objects, so m_TargetRead keeps its unsigned values for the verification that
        /// follows.
        /// </summary>
        private void WriteMinusValue(IToolMemoryInterface writer, CancellationToken token, Progress<int> currentProgress)
        {
            if (m_GroupId == 16)
            {
                Dictionary<int, ToolMemoryField> motorDictionary;
                motorDictionary = m_TargetRead.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));

                List<TransducerLib.Models.DataFieldDefinition> definitionOf3Fields = new List<TransducerLib.Models.DataFieldDefinition>();
                PrepareMinusValueToWrite804To806(ref motorDictionary, ref definitionOf3Fields, m_Definitions);

                writer.WriteMemory(definitionOf3Fields, motorDictionary, token, currentProgress);

                m_Log.Log("Motor Parameters with filed nr. 804, 805, 806 were written.", LogLevelEnum.LOG_DETAILED);
            }
        }

        /// <summary>
        /// Sets the service flag in m_TargetRead only when the data to be written differs from the
        /// tool's pre-write state in m_TargetCheck; writing a tool back unchanged leaves the flag
        /// alone.
        /// </summary>
        private void SetServiceFlag()
        {
            if (m_TeldeviaService != null)
            {
                List<int> serviceStampConfigList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                if (!CompareObject(m_TargetCheck, m_TargetRead, false))
                {
                    m_TeldeviaService.SetServiceFlag(serviceStampConfigList, ref m_TargetRead);
                }
            }
        }

        /// <summary>
        /// The service flag and the type corrections change m_TargetRead before the write, so both
        /// are written. The signed fields follow in a second, synchronous write.
        /// </summary>
        private async Task WriteMemoryAsync(IToolMemoryInterface writer)
        {
            Progress<int> currentProgress = new Progress<int>(newVal => { this.PrgProgressBar.Value = newVal; });
            m_AsyncExecCancelSource = new CancellationTokenSource();
            CancellationToken token = m_AsyncExecCancelSource.Token;

            this.ButtonsEnable(FormMain.EnumButtonsEnable.WhileReadingOrWriting);
            this.Cursor = Cursors.WaitCursor;
            this.PrgProgressBar.Value = 0;
            this.Update();

            SetServiceFlag();

            CorrectTypeBecauseOfWrongDefInDb();

            m_Log.Log("Start writing:", LogLevelEnum.LOG_DETAILED);
            // Writes all definitions with the values in m_TargetRead; the returned count is only
            // logged.
            int numberOfValuesWritten = await writer.WriteMemoryAsync(m_Definitions, this.m_TargetRead, token, currentProgress);
            m_Log.Log($"{numberOfValuesWritten} values written.", LogLevelEnum.LOG_DETAILED);
            WriteMinusValue(writer, token, currentProgress);
        }

        /// <summary>
        /// Connect with the server and only change the counter after service
        /// </summary>
        private void btnSCReset_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Reset Maintenance Counter clicked.", LogLevelEnum.LOG_DETAILED);

            if (m_TeldeviaService != null)
            {
                String strMessage = Properties.Resources.Before_resetting_the_service_counter__have_all_the_maintenance_been_done_;
                DialogResult DlgResult = MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (DlgResult == DialogResult.Yes)
                {
                    // The reset starts from the source read, not from any edited data.
                    m_TargetRead = m_SourceRead.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));
                    m_TeldeviaService.ResetTighteningCounterSinceLastService(ref m_TargetRead, m_GroupId);

                    // Write the device maintenance flag with service timestamp 
                    List<int> serviceStampConfigList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                    m_TeldeviaService.StampService(serviceStampConfigList, ref m_TargetRead, true);

                    // The write's check read runs as DestSecond. m_AfterEditOkOrDestFirst is still
                    // false after a source read, so CheckSourceAndTargetTools compares no numbers
                    // here.
                    m_State = FormMain.EnumToolRead.DestSecond;
                    btnWrite_ClickAsync(sender, e);
                }
            }
        }

        /// <summary>
        /// On OK the form is reset, so the next step is a fresh source read.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Settings clicked.", LogLevelEnum.LOG_DETAILED);
            if (m_Groups != null && m_SpecialSettings != null)
            {
                FormSettings frmSettings = new FormSettings(m_Log, m_Groups, m_SpecialSettings);
                if (frmSettings.ShowDialog() == DialogResult.OK)
                {
                    m_Log.Log("Button OK clicked.", LogLevelEnum.LOG_DETAILED);
                    GotoTeldeviaInitialState();
                }
            }
        }

        /// <summary>
        /// Stores the group index and connection settings, so the next start selects them again.
        /// </summary>
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.CloseConnection();
            Properties.Settings.Default.LastMaterialNumber = cmbGroup.SelectedIndex;
            SaveDefaultConnectionSettings();
            Properties.Settings.Default.Save();
            m_Log.Log("Exit", LogLevelEnum.LOG_DETAILED);
        }

        /// <summary>
        /// Only the grid of the step being read turns red; in DestSecond and DestNext neither grid
        /// changes.
        /// </summary>
        private void SetBackgroundColorToRed()
        {
            switch (m_State)
            {
                case FormMain.EnumToolRead.Source:
                    dgvSource.BackgroundColor = Color.Red;
                    break;
                case FormMain.EnumToolRead.DestFirst:
                    dgvTarget.BackgroundColor = Color.Red;
                    break;
            }
        }

        /// <summary>
        /// Sets controls for one phase of the flow. The reset button is changed only for level 1,
        /// except in the after-edit and after-second-read layout, which disables it for every
        /// level.
        /// </summary>
        private void ButtonsEnable(EnumButtonsEnable value)
        {
            switch (value)
            {
                case FormMain.EnumButtonsEnable.Standard:
                    btnRead.Enabled = true;
                    btnWrite.Enabled = false;
                    BtnSettings.Enabled = true;
                    lblComPort.Enabled = true;
                    cmbComPort.Enabled = true;
                    lblIPAndPort.Enabled = true;
                    txtHost.Enabled = true;
                    btnEdit.Enabled = false;
                    btnTriggerCalibration.Enabled = false;
                    btnMotorCalibration.Enabled = false;
                    cmbGroup.Enabled = true;
                    lblGroup.Enabled = true;
                    if (m_UserLevel == FormMain.EnumUserLevel.UserLevel1)
                    {
                        btnSCReset.Enabled = false;
                    }

                    break;
                // ReadMemoryAsync and WriteMemoryAsync set this layout at their start, so no other
                // action or setting change can begin during the operation.
                case FormMain.EnumButtonsEnable.WhileReadingOrWriting:
                    btnRead.Enabled = false;
                    btnWrite.Enabled = false;
                    BtnSettings.Enabled = false;
                    lblComPort.Enabled = false;
                    cmbComPort.Enabled = false;
                    lblIPAndPort.Enabled = false;
                    txtHost.Enabled = false;
                    btnEdit.Enabled = false;
                    btnTriggerCalibration.Enabled = false;
                    btnMotorCalibration.Enabled = false;
                    cmbGroup.Enabled = false;
                    lblGroup.Enabled = false;
                    if (m_UserLevel == FormMain.EnumUserLevel.UserLevel1)
                    {
                        btnSCReset.Enabled = false;
                    }

                    break;
                // After a source read the group is locked, so the definitions cannot change under
                // the data already read.
                case FormMain.EnumButtonsEnable.AfterReading:
                    btnRead.Enabled = true;
                    btnWrite.Enabled = false;
                    BtnSettings.Enabled = true;
                    lblComPort.Enabled = true;
                    cmbComPort.Enabled = true;
                    lblIPAndPort.Enabled = true;
                    txtHost.Enabled = true;
                    btnEdit.Enabled = true;
                    btnTriggerCalibration.Enabled = true;
                    btnMotorCalibration.Enabled = true;
                    cmbGroup.Enabled = false;
                    lblGroup.Enabled = false;
                    if (this.m_UserLevel == FormMain.EnumUserLevel.UserLevel1)
                    {
                        this.btnSCReset.Enabled = true;
                    }

                    break;
                // Read is off here: after a second tool or an edit, Write, Edit and Settings are
                // the ways on.
                case FormMain.EnumButtonsEnable.AfterEditOk:
                case FormMain.EnumButtonsEnable.AfterReadingDest:
                    btnRead.Enabled = false;
                    btnWrite.Enabled = true;
                    BtnSettings.Enabled = true;
                    lblComPort.Enabled = true;
                    cmbComPort.Enabled = true;
                    lblIPAndPort.Enabled = true;
                    txtHost.Enabled = true;
                    btnEdit.Enabled = true;
                    btnTriggerCalibration.Enabled = false;
                    btnMotorCalibration.Enabled = false;
                    cmbGroup.Enabled = false;
                    lblGroup.Enabled = false;
                    btnSCReset.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// This method is async void, so callers cannot await it. The upload may still be running
        /// while the next step goes on, and its errors are reported here instead of reaching the
        /// caller. Nothing is sent unless both the serial and ident number are non-empty. HTTP 500
        /// is reported as an unknown ident number and 400 as an invalid serial number; other status
        /// codes are reported with the API's message.
        /// </summary>
        public static async void WriteCurrentDataToDbAsync(string targetSerialNr, string targetIdentNr, Dictionary<int, ToolMemoryField> dictionary)
        {
            try
            {
                if (!string.IsNullOrEmpty(targetSerialNr) && !string.IsNullOrEmpty(targetIdentNr))
                {
                    // One revision holds the tool's numbers, the program name and version, the
                    // user, the machine and the local time.
                    AssignedDataRevision NewAssignedDataRevision = new AssignedDataRevision
                    {
                        AssigningSwVersion = m_AppName,
                        CreateTime = DateTime.Now,
                        UserName = Environment.UserName,
                        Location = Environment.MachineName,
                        SerialNo = targetSerialNr,
                        MatNo = targetIdentNr
                    };

                    NewAssignedDataRevision.AssignedDataValues = new List<AssignedDataValue>();
                    foreach (var valueOri in dictionary)
                    {
                        string stringOri;
                        // Values that convert to an empty string, null among them, are left out of
                        // the upload.
                        ValuesProcessingForShowingInDb(valueOri, out stringOri);

                        if (!string.IsNullOrEmpty(stringOri))
                            NewAssignedDataRevision.AssignedDataValues.Add(new AssignedDataValue
                            {
                                Value = stringOri,
                                ValueId = valueOri.Key
                            });
                        stringOri = null;
                    }

                    await m_ApiClient.AssignedDataAsync(NewAssignedDataRevision); //all readings saved
                    m_Log.Log("Assigned data is written to the DB under the MatNo: " + targetIdentNr,
                        LogLevelEnum.LOG_DETAILED);
                }
            }
            catch (ApiException aex)
            {
                if (aex.StatusCode == 500)
                {
                    m_Log.Log(
                        "The assigned data was unsuccessfully written to the DB!\r\n Because the ident number: " +
                        targetIdentNr
                        + " cannot be found in the DB.", LogLevelEnum.LOG_ERROR);

                    String strMessage =
                        Properties.Resources.The_assigned_data_was_unsuccessfully_written_to_the_DB_ +
                        "\r\n" + string.Format(Properties.Resources.Because_the_ident_number___0__cannot_be_found_in_the_DB_, targetIdentNr) + "";
                    MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (aex.StatusCode == 400)
                {
                    m_Log.Log(
                        "The assigned data was unsuccessfully written to the DB!\r\n Because the tool serial number: " +
                        targetSerialNr + " is invalid in the DB. Please correct it before writing!",
                        LogLevelEnum.LOG_ERROR);

                    String strMessage =
                       Properties.Resources.The_assigned_data_was_unsuccessfully_written_to_the_DB_ +
                        "\r\n" + string.Format(Properties.Resources.Because_the_serial_number___0__is_invalid_in_the_DB_, targetSerialNr)
                        + "\r\n\r\n" + string.Format(Properties.Resources.Please_correct_it_before_writing_, targetSerialNr);
                    MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    m_Log.Log(aex, LogLevelEnum.LOG_ERROR);
                    MessageBox.Show(Properties.Resources.The_assigned_data_was_unsuccessfully_written_to_the_DB_ + "\r\n" + aex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Turns a field value into the text stored in the database. DateTime uses year-month-day
        /// hour:minute:second with fixed separators, byte arrays become dash-separated hex such as
        /// "0A-FF", and all other values use the invariant culture, so 1.5f gives "1.5" on any
        /// system. Null gives an empty string.
        /// </summary>
        private static void ValuesProcessingForShowingInDb(KeyValuePair<int, ToolMemoryField> valueOri,
            out string stringOri)
        {
            if (valueOri.Value.Value != null && valueOri.Value.Value is DateTime)
            {
                DateTime time = (DateTime)valueOri.Value.Value;
                stringOri = time.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
            }
            else
            {
                if (valueOri.Value.Value != null && valueOri.Value.Value is byte[])
                {
                    stringOri = BitConverter.ToString((byte[])valueOri.Value.Value);
                }
                else
                {
                    stringOri = Convert.ToString(valueOri.Value.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Fills one grid with the fields listed in fieldNumberList, in list order. The first
        /// column is the position in the list, not the field number: for list [12, 7, 5] with field
        /// 7 missing, the rows are numbered 1 and 3. A null value gives an empty cell. An empty
        /// list leaves the grid untouched, not even cleared.
        /// </summary>
        private void BuildContentInDataGridView(FormMain.EnumToolRead sourceOrTarget, Dictionary<int, ToolMemoryField> sourceOrTargetValue, List<int> fieldNumberList)
        {
            try
            {
                if (fieldNumberList.Count != 0)
                {
                    List<Object> valueList = new List<Object>();
                    string[] valueRow = Array.Empty<string>();

                    for (int n = 0; n < fieldNumberList.Count; n++)
                    {
                        foreach (KeyValuePair<int, ToolMemoryField> item in sourceOrTargetValue)
                        {
                            if (item.Key == fieldNumberList[n])
                            {
                                valueRow = new string[] { (n + 1).ToString(), item.Value.ValueName, item.Value.Value?.ToString() };
                                valueList.Add(valueRow);
                            }
                        }
                    }

                    IEnumerator<Object> enumerator = valueList.GetEnumerator();

                    if (sourceOrTarget == FormMain.EnumToolRead.Source)
                    {
                        dgvSource.Rows.Clear();
                        while (enumerator.MoveNext())
                        {
                            string[] strLine = (string[])enumerator.Current;
                            dgvSource.Rows.Add(strLine);
                        }
                    }
                    else
                    {
                        dgvTarget.Rows.Clear();
                        while (enumerator.MoveNext())
                        {
                            string[] strLine = (string[])enumerator.Current;
                            dgvTarget.Rows.Add(strLine);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Close Com by teldevia-local and server-teldevia
        /// </summary>
        private void CloseConnection()
        {
            if (m_Transducer != null)
            {
                // The measurement handler stays attached while the transducer is in measure mode.
                if (m_Transducer.MeasureMode == false)
                {
                    m_Transducer.MeasurementDataReceived -= this.OnMeasurementDataReceived;
                }
            }

            // The close runs on a pool thread and is not awaited; the 100 ms sleep briefly blocks
            // the UI thread but does not wait for the close to end.
            Task.Run(() =>
            {
                m_Transducer?.CloseConnection();
                m_TeldeviaInterface?.CloseConnection();
            });
            Thread.Sleep(100);
        }

        /// <summary>
        /// Stores the COM index, -1 when none is selected, together with the host and port.
        /// </summary>
        private void SaveDefaultConnectionSettings()
        {
            Properties.Settings.Default.LastUsedCom = cmbComPort.SelectedIndex;

            SaveDefaultHostPort();

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// A new port makes the reads invalid, so the flow starts over. InitializationCommMethods
        /// uses the saved index, which cmbComPort_Leave updates when focus moves away, as it does
        /// when Read is clicked.
        /// </summary>
        private void cmbComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            GotoTeldeviaInitialState();
        }

        /// <summary>
        /// Returns the form to the start of the flow: grids and flags cleared, state Source, and
        /// Read labelled for the source. m_ComPort = -1, an empty host and port 0 make the next
        /// InitializationCommMethods build a new connection. The connection objects are closed but
        /// kept.
        /// </summary>
        private void GotoTeldeviaInitialState()
        {
            try
            {
                PrgProgressBar.Value = 0;
                dgvSource.BackgroundColor = m_DataGridSourceBackColor;
                dgvSource.Rows.Clear();
                dgvTarget.BackgroundColor = m_DataGridTargetBackColor;
                dgvTarget.Rows.Clear();
                m_AfterEditOkOrDestFirst = false;
                m_CopiedForTwoDevices = false;

                m_SourceInDbRecorded = false;
                m_TargetSerialNr = null;
                m_TargetIdentNr = null;

                m_State = FormMain.EnumToolRead.Source;
                btnRead.Text = Properties.Resources._Read_Source_Tool_Memory;

                m_MaterialGroupIndexChanged = false;
                m_ReadingOrWritingExceptionOccurs = false;
                m_UsedHost = "";
                m_PortNumber = 0;
                m_ComPort = -1;

                CloseConnection();
                ButtonsEnable(FormMain.EnumButtonsEnable.Standard);
                this.Cursor = Cursors.Default;
                this.Update();
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.LOG_ERROR);
                MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Returns true when the caller must stop. That happens when the ident or serial field
        /// number is not set or not found (the form is then reset), or when the user answers No to
        /// a warning that both numbers are null or that the ident number is a factory default.
        /// Without special settings it returns false.
        /// </summary>
        public bool CheckPlausibilityOfIdentAndSerialNrToBreak(Dictionary<int, ToolMemoryField> dictionary)
        {
            Boolean result = false;
            String identNr = null, serialNr = null;
            if (m_SpecialSettings != null)
            {
                if (GetIdentNrAndSerialNr(ref identNr, ref serialNr, dictionary)) 
                {
                    if (identNr == null && serialNr == null)
                    {
                        String strLog = "Device not recognized.\r\n\r\nThe identification number and the serial number are empty.";
                        m_Log.Log(strLog.Replace("\r\n", " "), LogLevelEnum.LOG_ERROR);
                        String strMessage = string.Format(Properties.Resources.Device_not_recognized__0_The_identification_number_and_the_serial_number_are_empty_, "\r\n\r\n");
                        ShowQuestionAndAllowPlausibility(ref result, strMessage);
                    }
                    else if(m_SpecialSettings.IsStringFactoryDefaultValue(identNr))
                    {
                        String strLog = "Device not recognized.\r\n\r\nThe identification number is a factory default value.";
                        m_Log.Log(strLog.Replace("\r\n", " "), LogLevelEnum.LOG_DETAILED);
                        String strMessage = string.Format(Properties.Resources.Device_not_recognized__0_The_identification_number_is_a_factory_default_value_, "\r\n\r\n");
                        ShowQuestionAndAllowPlausibility(ref result, strMessage);
                    }
                }
                else
                {
                    result = true;
                    GotoTeldeviaInitialState();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the ident and serial number from the fields whose numbers sit at positions 4 and 5
        /// of m_SpecialFunctionFieldList, so a non-empty list needs at least six entries. Values
        /// are converted with ToString; a null value gives null. A missing field leaves its ref
        /// argument unchanged, shows a message and makes the result false. An empty list gives
        /// false without a message.
        /// </summary>
        public static bool GetIdentNrAndSerialNr(ref String identNr, ref String serialNr, Dictionary<int, ToolMemoryField> dictionary)
        {
            bool resultOk = true;
            bool identNrInTargetRead = false, serialNrInTargetRead = false;
            if (m_SpecialFunctionFieldList.Count != 0)
            {
                if (m_SpecialFunctionFieldList[4] != 0)
                {
                    foreach (KeyValuePair<int, ToolMemoryField> item in dictionary)
                    {
                        if (item.Key == m_SpecialFunctionFieldList[4])
                        {
                            identNr = item.Value.Value?.ToString();
                            identNrInTargetRead = true;
                        }
                    }
                    if (!identNrInTargetRead)
                    {
                        String msg = Properties.Resources.The_field_number_of_the_ident_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_;
                        MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        resultOk = false;
                    }
                }
                else
                {
                    String msg = Properties.Resources.The_field_number_of_the_ident_number_is_not_predefined_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_;
                    MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    resultOk = false;
                }

                if (m_SpecialFunctionFieldList[5] != 0)
                {
                    foreach (KeyValuePair<int, ToolMemoryField> item in dictionary)
                    {
                        if (item.Key == m_SpecialFunctionFieldList[5])
                        {
                            serialNr = item.Value.Value?.ToString();
                            serialNrInTargetRead = true;
                        }
                    }

                    if (!serialNrInTargetRead)
                    {
                        String msg = Properties.Resources.The_field_number_of_the_serial_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_;
                        MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        resultOk = false;
                    }
                }
                else
                {
                    String msg = Properties.Resources.The_field_number_of_the_serial_number_is_not_predefined_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_;
                    MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    resultOk = false;
                }
            }
            else
            {
                resultOk = false;
            }
            return resultOk;
        }

        /// <summary>
        /// Asks whether to go on, only in the Source and DestFirst states; No resets the form and
        /// sets result to true, meaning stop. In other states nothing is shown and result is
        /// unchanged.
        /// </summary>
        private void ShowQuestionAndAllowPlausibility(ref bool result, string strMessage)
        {
            switch (m_State)
            {
                case FormMain.EnumToolRead.Source:
                    strMessage += "\r\n\r\n" + Properties.Resources.Are_you_sure_to_continue_;
                    if (MessageBox.Show(strMessage, MessageBoxCaption,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        GotoTeldeviaInitialState();
                        result = true;
                    }
                    break;
                case FormMain.EnumToolRead.DestFirst:
                    strMessage += "\r\n\r\n" + Properties.Resources.Are_you_sure_to_go_next_in_order_to_copy_the_source_memory_to_the_target_memory_;
                    if (MessageBox.Show(strMessage, MessageBoxCaption,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        GotoTeldeviaInitialState();
                        result = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// True when the trimmed ident number is a MatNo in the group's datasets, or when the
        /// number is a factory default value. A null number also passes. Without special settings
        /// the result is false.
        /// </summary>
        private bool IsIdentNumberMatchesLicense(string identNr)
        {
            Boolean resultOfIdentNr = false;
            if (m_SpecialSettings != null)
            {
                if (identNr != null)
                {
                    if (m_MaterialDatasetGroup != null)
                    {
                        foreach (var dataset in m_MaterialDatasetGroup)
                        {
                            if (dataset.MatNo != null)
                            {
                                if (dataset.MatNo == identNr.Trim()) 
                                {
                                    resultOfIdentNr = true;
                                    return resultOfIdentNr;
                                }
                            }
                        }
                    }
                    if (m_SpecialSettings.IsStringFactoryDefaultValue(identNr))//Default value "New item, PRODUCTION" 
                    {
                        resultOfIdentNr = true;
                    }
                }
                else
                {
                    resultOfIdentNr = true;
                }
            }
            return resultOfIdentNr;
        }

        /// <summary>
        /// Saved at once, because InitializationCommMethods takes the port from this saved value,
        /// not from the box.
        /// </summary>
        private void cmbComPort_Leave(object sender, EventArgs e)
        {
            Properties.Settings.Default.LastUsedCom = cmbComPort.SelectedIndex;
            Properties.Settings.Default.Save();
        }

        private void txtHost_Leave(object sender, EventArgs e)
        {
            SaveDefaultHostPort();
        }

        /// <summary>
        /// Every change of the host text, each keystroke included, resets the flow; the new host is
        /// saved only on Leave.
        /// </summary>
        private void txtHost_TextChanged(object sender, EventArgs e)
        {
            GotoTeldeviaInitialState();
        }

        /// <summary>
        /// Save user's last using Host and Port
        /// </summary>
        private void SaveDefaultHostPort()
        {
            if (txtHost.Text != "")
            {
                // Examples: "dev1:9910" stores host dev1 and port 9910, "dev1:" stores the host
                // and keeps the saved port, and "dev1" sets port 9900. Only the first two parts of
                // a text with more colons are used.
                if (txtHost.Text.Contains(':'))
                {
                    string[] hostAndPort = txtHost.Text.Split(':');
                    Properties.Settings.Default.LastUsedHost = hostAndPort[0];
                    if (hostAndPort[1] != "")
                    {
                        // A port that is not a whole number from 0 to 65535 makes Convert.ToUInt16
                        // throw.
                        Properties.Settings.Default.LastUsedPortNumber = Convert.ToUInt16(hostAndPort[1]);
                    }
                }
                else
                {
                    Properties.Settings.Default.LastUsedHost = txtHost.Text;
                    Properties.Settings.Default.LastUsedPortNumber = 9900;
                }
            }
            else
            {
                Properties.Settings.Default.LastUsedHost = "";
                Properties.Settings.Default.LastUsedPortNumber = 9900;
            }
            Properties.Settings.Default.Save();
        }
        
        /// <summary>
        /// Runs only for group 6 and only with a TELDEVIA connection left from the source read. The
        /// device is read again, and calibration starts only when its serial and ident number equal
        /// those of the source read, so a tool swapped since then is refused.
        /// </summary>
        private async void btnTriggerCalibration_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button calibrate trigger clicked.", LogLevelEnum.LOG_DETAILED);

            // The group id is parsed again from the combo text, as in
            // VisibilityOfToolGroupSpecialButtons.
            if (6 == Convert.ToInt32(cmbGroup.Text.Substring(0, cmbGroup.Text.IndexOf(" -", StringComparison.Ordinal))))
            {
                if (m_TeldeviaInterface != null)
                {
                    String identNr = null, serialNr = null;
                    GetIdentNrAndSerialNr(ref identNr, ref serialNr, m_SourceRead);

                    try
                    {
                        this.Cursor = Cursors.WaitCursor;
                        this.PrgProgressBar.Value = 0;
                        dgvSource.BackgroundColor = m_DataGridSourceBackColor;
                        this.Update();

                        Progress<int> currentProgress = new Progress<int>(newVal => { this.PrgProgressBar.Value = newVal; });
                        m_AsyncExecCancelSource = new CancellationTokenSource();
                        CancellationToken token = m_AsyncExecCancelSource.Token;

                        // This can replace m_TeldeviaInterface when the host changed or after a
                        // retried error; the read below uses whichever object the field now holds.
                        bool initializationOk = InitializationCommMethods();
                        if (initializationOk)
                        {
                            Dictionary<int, ToolMemoryField> CaliSourceRead;

                            // Reads every defined field without changing m_State or the grids.
                            CaliSourceRead = await m_TeldeviaInterface.ReadMemoryAsync(m_Definitions, token, currentProgress, false); //read all trigger calibration parameters

                            if (CaliSourceRead.Count != 0)
                            {
                                m_ReadingOrWritingExceptionOccurs = false;
                                String identNrCali = null, serialNrCali = null;
                                GetIdentNrAndSerialNr(ref identNrCali, ref serialNrCali, CaliSourceRead);

                                // Two null numbers on each side also count as equal.
                                if (serialNrCali == serialNr && identNrCali == identNr)
                                {
                                    this.Cursor = Cursors.Default;
                                    this.Update();
                                    FormTriggerCalibration frmTriggerCalibration = new FormTriggerCalibration(m_Log, m_TeldeviaInterface, identNrCali);
                                    // Only Cancel resets the form; any other result keeps the
                                    // source read for the next steps.
                                    if (frmTriggerCalibration.ShowDialog() == DialogResult.Cancel)
                                    {
                                        GotoTeldeviaInitialState();
                                    }
                                }
                                else
                                {
                                    String strMessageLog = "The tool has been exchanged. Calibration is canceled.";
                                    String strMessage = Properties.Resources.The_tool_has_been_exchanged__Calibration_is_canceled_ ;
                                    m_Log.Log(strMessageLog, LogLevelEnum.LOG_ERROR);
                                    MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    GotoTeldeviaInitialState();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CloseConnection();
                        String strMessage = ex.Message;
                        this.Cursor = Cursors.Default;
                        m_Log.Log(strMessage, LogLevelEnum.LOG_ERROR);
                        strMessage += "\r\n\r\n";
                        strMessage += Properties.Resources.Retry_;
                        DialogResult messageResult = MessageBox.Show(strMessage, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (messageResult == DialogResult.Yes)
                        {
                            m_ReadingOrWritingExceptionOccurs = true;
                            // The retry calls this handler again without await.
                            btnTriggerCalibration_Click(sender, e);
                        }
                        else
                        {
                            GotoTeldeviaInitialState();
                        }
                    }          
                }
            }
        }

        /// <summary>
        /// Closes the open connection before the dialog opens; the dialog gets the same TELDEVIA
        /// object, the source read and the definitions. It opens only when a TELDEVIA connection
        /// object exists, and Cancel resets the form.
        /// </summary>
        private void btnMotorCalibration_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button calibrate encoder clicked.", LogLevelEnum.LOG_DETAILED);
            CloseConnection();
            if (m_TeldeviaInterface != null)
            {
                if (m_Definitions != null)
                {
                    FormEncoderCalibration frmEncoderCalibration = new FormEncoderCalibration(m_ApiClient, m_Log, m_TeldeviaInterface, m_MaterialDatasetGroup, m_SourceRead, m_SpecialFunctionFieldList, m_Definitions, m_LogWrapper);
                    if (frmEncoderCalibration.ShowDialog() == DialogResult.Cancel)
                    {
                        GotoTeldeviaInitialState();
                    }
                }
            }
        }
    }
}
