/*
 * Guides the user through calibrating a connected tool's two trigger channels and two push
 * buttons, then writes the derived switch limits to the tool and reads them back to check them.
 * Calibration is a state machine on m_State, and OK advances it one state at a time. One
 * background loop at a time, chosen by the m_Poll flags, reads live values on the UI thread into a
 * ten-slot ring buffer. Each measurement waits a second, rejects zero or unstable readings,
 * averages the buffer and passes the mean to CheckPlausibility, which stores the min/max bands
 * that ProcessSwitchData finally copies into the write dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZALLENIX.MelnoFen;
using TransducerLib;
using TransducerLib.Models;
using ToolServiceInterface.Properties;

namespace ToolServiceInterface
{
    public partial class FormTriggerCalibration : Form
    {
        /// <summary>
        /// Receives each step, error and plausibility debug line. English text goes to the log,
        /// while the user sees the localized Resources strings.
        /// </summary>
        private readonly LogBuch m_Log;
        private const string MessageBoxCaption = "Tool Service Interface";

        /// <summary>
        /// All memory reads and the final write go through this object synchronously. While a
        /// polling loop drives it, the calls run on the UI thread through Invoke.
        /// </summary>
        private readonly TeldeviaToolMemoryAccess m_TeldeviaInterface;
        /// <summary>
        /// Replaced with a fresh source before each memory access. Only its token is passed on, to
        /// ReadMemory and WriteMemory.
        /// </summary>
        private CancellationTokenSource m_AsyncExecCancelSource;

        /// <summary>
        /// Field definitions for the memory blocks. FormTriggerCalibration_Load builds them before
        /// Calibration first runs, and every read and the write depend on them, so they must exist
        /// before any tool access.
        /// </summary>
        private List<DataFieldDefinition> m_ButtonStateDefinitions = [];
        private List<DataFieldDefinition> m_TriggerDefinitions = [];
        private List<DataFieldDefinition> m_Button1Definitions = [];
        private List<DataFieldDefinition> m_Button2Definitions = [];
        private List<DataFieldDefinition> m_SwitchLimitDefinitions = [];

        /// <summary>
        /// Calibration steps in the order OK walks them. btnOK_Click and the self-advancing steps
        /// use m_State++, so member order is the flow, and inserting a member shifts every step
        /// after it. Before* states prepare a step and wait for OK. R, M and P states measure the
        /// released, middle and pressed positions.
        /// </summary>
        private enum EnumProcess
        {
            Initialization,
            BeginCalibration,
            BeforeRTrigger,
            RTrigger,
            MTrigger,
            PTrigger,
            BeforeRPushButton1,
            RPushButton1,
            PPushButton1,
            BeforeRPushButton2,
            RPushButton2,
            PPushButton2,
            WriteCalibrationValue
        };

        /// <summary>
        /// Starts at Initialization, so the first Calibration call from Load reads the tool and
        /// prepares the form. After a write it is set back to Initialization.
        /// </summary>
        private EnumProcess m_State = EnumProcess.Initialization;

        /// <summary>
        /// m_PollTrigger runs the trigger loop, m_PollPushB1 the button 1 loop and m_PollPushB2 the
        /// button 2 loop. Each loop returns when its flag is false.
        /// </summary>
        private bool m_PollTrigger = true;
        private bool m_PollPushB1 = true;
        private bool m_PollPushB2 = true;
        /// <summary>
        /// Each position has a measured mean (m_Value...) and a band written to the tool
        /// (m_MinValue.../m_MaxValue...). Only CheckPlausibility sets them and the InitStep methods
        /// clear them. Trigger 1 reads lower as it is pressed, so its checks require each later
        /// position below the earlier one.
        /// </summary>
        private uint m_ValueTrigger1Released;      // trigger 1 – released
        private uint m_MinValueTrigger1Released;
        private uint m_MaxValueTrigger1Released;

        private uint m_ValueTrigger1Middle;        // trigger 1 – middle
        private uint m_MinValueTrigger1Middle;
        private uint m_MaxValueTrigger1Middle;

        private uint m_ValueTrigger1Pressed;       // trigger 1 – pressed
        private uint m_MinValueTrigger1Pressed;
        private uint m_MaxValueTrigger1Pressed;

        /// <summary>
        /// Trigger 2 moves the opposite way to trigger 1. Its pressed readings must be above the
        /// released one, and its bands are built upward from there.
        /// </summary>
        private uint m_ValueTrigger2Released;      // trigger 2 – released
        private uint m_MinValueTrigger2Released;
        private uint m_MaxValueTrigger2Released;

        private uint m_ValueTrigger2Middle;        // trigger 2 – middle
        private uint m_MinValueTrigger2Middle;
        private uint m_MaxValueTrigger2Middle;

        private uint m_ValueTrigger2Pressed;       // trigger 2 – pressed
        private uint m_MinValueTrigger2Pressed;
        private uint m_MaxValueTrigger2Pressed;

        /// <summary>
        /// Push buttons read lower when pressed. PPushButton1 and PPushButton2 require the pressed
        /// mean to be below the released mean.
        /// </summary>
        private uint m_ValuePushB1Released;        // push button 1 – released
        private uint m_MinValuePushB1Released;
        private uint m_MaxValuePushB1Released;

        private uint m_ValuePushB1Pressed;         // push button 1 – pressed
        private uint m_MinValuePushB1Pressed;
        private uint m_MaxValuePushB1Pressed;

        private uint m_ValuePushB2Released;        // push button 2 – released
        private uint m_MinValuePushB2Released;
        private uint m_MaxValuePushB2Released;

        private uint m_ValuePushB2Pressed;         // push button 2 – pressed
        private uint m_MinValuePushB2Pressed;
        private uint m_MaxValuePushB2Pressed;

        /// <summary>
        /// These are ring buffers of the last ten live readings: trigger 1, trigger 2, button 1 and
        /// button 2 in that order. Each is filled by the polling loop of its m_Poll flag.
        /// </summary>
        private uint[] m_LiveData1 = new uint[10];
        private uint[] m_LiveData2 = new uint[10];
        private uint[] m_LiveData3 = new uint[10];
        private uint[] m_LiveData4 = new uint[10];
        /// <summary>
        /// Selects the looser pistol thresholds in CheckPlausibility. It is set from matNo in
        /// Initialization or by the type radio buttons, and read again at every plausibility check.
        /// </summary>
        private bool m_PistolToolType = false;

        /// <summary>
        /// Button-state block read at Initialization or taken over from the last-saved dialog.
        /// BeginCalibration does nothing while it is empty, and stops the calibration when
        /// LoadTwoValuesAndCheck finds it unset.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_ButtonStateRead = new();

        /// <summary>
        /// Switch-limit block as read before calibration. It serves as the reference for
        /// CheckIfTheTargetToolChanged and as the template the write dictionary is copied from, so
        /// fields not calibrated here are written back with these values.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_SwitchLimitRead = new();
        /// <summary>
        /// Built fresh in WriteCalibrationValue from m_SwitchLimitRead, then filled by
        /// ProcessSwitchData before WriteMemory.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_SwitchLimitWrite = new();
        /// <summary>
        /// The switch-limit block read back after WriteMemory. Compare checks it against
        /// m_SwitchLimitWrite to confirm the write.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_SwitchLimitCheck = new();
        private Dictionary<int, ToolMemoryField> m_ButtonStateCheck = new();

        /// <summary>
        /// Only CheckToolType reads this value, to choose the tool type during Initialization.
        /// </summary>
        private readonly string m_MatNo;

        /// <summary>
        /// Only stores the collaborators. Nothing touches the tool until Load runs Calibration.
        /// </summary>
        public FormTriggerCalibration(LogBuch log, TeldeviaToolMemoryAccess reader, string matNo)
        {
            InitializeComponent();

            m_Log = log;
            m_TeldeviaInterface = reader;
            m_MatNo = matNo;
        }

        /// <summary>
        /// Builds every definition list before Calibration runs the Initialization state, which
        /// reads the tool with two of them.
        /// </summary>
        private void FormTriggerCalibration_Load(object sender, EventArgs e)
        {
            Text = Resources.Calibration_of_Start_Switch___Buttons;

            TriggerCaliDefinitions calidefs = new TriggerCaliDefinitions();
            m_ButtonStateDefinitions = calidefs.CreateButtonStateDef();
            m_TriggerDefinitions = calidefs.CreateTriggerDef();           
            m_Button1Definitions = calidefs.CreateButton1Def();
            m_Button2Definitions = calidefs.CreateButton2Def();
            m_SwitchLimitDefinitions = calidefs.CreateSwitchLimitDef();

            // m_State is still Initialization at this point, so this call reads the tool and
            // prepares the form for the first OK.
            Calibration(sender, e);
        }

        /// <summary>
        /// Clearing the flags makes each polling loop return at its next check, both in the task
        /// and inside a queued read. Close goes through Invoke, so this also works when a
        /// measurement task or an error path calls it.
        /// </summary>
        private void CancelOrClose()
        {
            m_PollTrigger = false;
            m_PollPushB1 = false;
            m_PollPushB2 = false;

            Invoke(new Action(() => { Close(); }));
        }

        /// <summary>
        /// Also reached by Escape, because the designer sets this button as the form's
        /// CancelButton.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Cancel clicked.");
            // Logs the interrupted step only once the calibration has moved past Initialization.
            if (m_State != EnumProcess.Initialization)
                m_Log.Log($"The calibration process: {m_State} is stopped.");

            CancelOrClose();
        }

        /// <summary>
        /// Catches the system close command and routes it through CancelOrClose, so polling stops
        /// before the form closes. That message is not passed to the base handler; every other
        /// message is.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            const int SYSCOMMAND = 0x0112;
            const int CLOSE = 0xF060;

            if (message.Msg == SYSCOMMAND && (int)message.WParam == CLOSE)
            {
                if (m_State != EnumProcess.Initialization)
                    m_Log.Log($"Calibration process {m_State} is stopped.");

                CancelOrClose();
            }
            else base.WndProc(ref message);
        }

        /// <summary>
        /// Disables all three step groups, and with them the Repeat buttons and value boxes inside
        /// each group.
        /// </summary>
        private void DisableSteps()
        {
            grpStep1.Enabled = false;
            grpStep2.Enabled = false;
            grpStep3.Enabled = false;
        }

        /// <summary>
        /// Resets step 1 for a new measurement. The UI part runs through Invoke because this method
        /// is called from measurement tasks (via PlausibilityFailed) as well as from the UI thread.
        /// The fields are cleared on the calling thread.
        /// </summary>
        private void InitStep1()
        {
            Invoke(new Action(() =>
            {
                // With only grpStep1 enabled, btnRepeat2 and btnRepeat3 cannot be clicked during
                // this step.
                grpStep1.BackColor = SystemColors.ControlLightLight;
                grpStep1.Enabled = true;
                grpStep2.Enabled = false;
                grpStep3.Enabled = false;

                txtTrigger1Released.Text = null;
                txtTrigger1Released.BackColor = SystemColors.Control;

                txtTrigger2Released.Text = null;
                txtTrigger2Released.BackColor = SystemColors.Control;

                txtTrigger1Middle.Text = null;
                txtTrigger1Middle.BackColor = SystemColors.Control;

                txtTrigger2Middle.Text = null;
                txtTrigger2Middle.BackColor = SystemColors.Control;

                txtTrigger1Pressed.Text = null;
                txtTrigger1Pressed.BackColor = SystemColors.Control;

                txtTrigger2Pressed.Text = null;
                txtTrigger2Pressed.BackColor = SystemColors.Control;
            }));

            // All eighteen trigger fields return to zero, so a repeated step cannot mix bands from
            // an earlier attempt. PTrigger without the middle position reads
            // m_MaxValueTrigger1Released, so RTrigger must set it again before PTrigger runs.
            m_ValueTrigger1Released = 0;
            m_ValueTrigger2Released = 0;
            m_MaxValueTrigger1Released = 0;
            m_MinValueTrigger2Released = 0;

            m_ValueTrigger1Middle = 0;
            m_ValueTrigger2Middle = 0;
            m_MinValueTrigger1Released = 0;
            m_MaxValueTrigger1Middle = 0;
            m_MaxValueTrigger2Released = 0;
            m_MinValueTrigger2Middle = 0;
            m_MaxValueTrigger2Middle = 0;
            m_MinValueTrigger2Pressed = 0;

            m_ValueTrigger1Pressed = 0;
            m_ValueTrigger2Pressed = 0;
            m_MinValueTrigger1Middle = 0;
            m_MinValueTrigger1Pressed = 0;
            m_MaxValueTrigger1Pressed = 0;
            m_MaxValueTrigger2Pressed = 0;
        }

        /// <summary>
        /// Does the same reset for button 1 and is likewise reachable from measurement tasks. All
        /// six button 1 fields are cleared.
        /// </summary>
        private void InitStep2()
        {
            Invoke(new Action(() =>
            {
                grpStep2.BackColor = SystemColors.ControlLightLight;
                grpStep1.Enabled = false;
                grpStep2.Enabled = true;
                grpStep3.Enabled = false;

                txtPushB1Released.Text = null;
                txtPushB1Released.BackColor = SystemColors.Control;

                txtPushB1Pressed.Text = null;
                txtPushB1Pressed.BackColor = SystemColors.Control;
            }));

            m_ValuePushB1Released = 0;
            m_MaxValuePushB1Released = 0;

            m_ValuePushB1Pressed = 0;
            m_MinValuePushB1Released = 0;
            m_MinValuePushB1Pressed = 0;
            m_MaxValuePushB1Pressed = 0;
        }

        /// <summary>
        /// Does the same reset for button 2, clearing all six button 2 fields and enabling only
        /// grpStep3.
        /// </summary>
        private void InitStep3()
        {
            Invoke(new Action(() =>
            {
                grpStep3.BackColor = SystemColors.ControlLightLight;
                grpStep1.Enabled = false;
                grpStep2.Enabled = false;
                grpStep3.Enabled = true;

                txtPushB2Released.Text = null;
                txtPushB2Released.BackColor = SystemColors.Control;

                txtPushB2Pressed.Text = null;
                txtPushB2Pressed.BackColor = SystemColors.Control;
            }));

            m_ValuePushB2Released = 0;
            m_MaxValuePushB2Released = 0;

            m_ValuePushB2Pressed = 0;
            m_MinValuePushB2Released = 0;
            m_MinValuePushB2Pressed = 0;
            m_MaxValuePushB2Pressed = 0;
        }

        /// <summary>
        /// Copies the bands into m_SwitchLimitWrite by field key. Keys 15 to 26 take trigger 1,
        /// then trigger 2, as min/max pairs for released, middle and pressed. Keys 3 to 6 take
        /// button 1 and keys 7 to 10 take button 2. Only entries already in the dictionary are set,
        /// so any other key keeps the value copied from m_SwitchLimitRead.
        /// </summary>
        private void ProcessSwitchData()
        {
            foreach (var entry in m_SwitchLimitWrite)
            {
                if (entry.Key == 15)
                    entry.Value.Value = m_MinValueTrigger1Released;
                else if (entry.Key == 16)
                    entry.Value.Value = m_MaxValueTrigger1Released;
                else if (entry.Key == 17)
                    entry.Value.Value = m_MinValueTrigger1Middle;
                else if (entry.Key == 18)
                    entry.Value.Value = m_MaxValueTrigger1Middle;
                else if (entry.Key == 19)
                    entry.Value.Value = m_MinValueTrigger1Pressed;
                else if (entry.Key == 20)
                    entry.Value.Value = m_MaxValueTrigger1Pressed;
                else if (entry.Key == 21)
                    entry.Value.Value = m_MinValueTrigger2Released;
                else if (entry.Key == 22)
                    entry.Value.Value = m_MaxValueTrigger2Released;
                else if (entry.Key == 23)
                    entry.Value.Value = m_MinValueTrigger2Middle;
                else if (entry.Key == 24)
                    entry.Value.Value = m_MaxValueTrigger2Middle;
                else if (entry.Key == 25)
                    entry.Value.Value = m_MinValueTrigger2Pressed;
                else if (entry.Key == 26)
                    entry.Value.Value = m_MaxValueTrigger2Pressed;

                else if (entry.Key == 3)
                    entry.Value.Value = m_MinValuePushB1Released;
                else if (entry.Key == 4)
                    entry.Value.Value = m_MaxValuePushB1Released;
                else if (entry.Key == 5)
                    entry.Value.Value = m_MinValuePushB1Pressed;
                else if (entry.Key == 6)
                    entry.Value.Value = m_MaxValuePushB1Pressed;

                else if (entry.Key == 7)
                    entry.Value.Value = m_MinValuePushB2Released;
                else if (entry.Key == 8)
                    entry.Value.Value = m_MaxValuePushB2Released;
                else if (entry.Key == 9)
                    entry.Value.Value = m_MinValuePushB2Pressed;
                else if (entry.Key == 10)
                    entry.Value.Value = m_MaxValuePushB2Pressed;

            }
        }

        /// <summary>
        /// Restarts step 1 from the released position. Trigger polling keeps running because
        /// m_PollTrigger is still true. The button sits in grpStep1 and is disabled while a
        /// measurement runs.
        /// </summary>
        private void btnRepeat1_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Repeat Step1 clicked.");
            InitStep1();

            m_State = EnumProcess.BeforeRTrigger;
            Calibration(sender, e);
        }

        /// <summary>
        /// Restarts step 2. Button 1 polling continues in the loop that PTrigger started.
        /// </summary>
        private void btnRepeat2_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Repeat Step2 clicked.");
            InitStep2();

            m_State = EnumProcess.BeforeRPushButton1;
            Calibration(sender, e);
        }

        /// <summary>
        /// Restarts step 3. Button 2 polling continues in the loop that PPushButton1 started.
        /// </summary>
        private void btnRepeat3_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Repeat Step3 clicked.");
            InitStep3();

            m_State = EnumProcess.BeforeRPushButton2;
            Calibration(sender, e);
        }

        /// <summary>
        /// The exception text is logged as-is, and the user sees it followed by the localized
        /// connection hints. Closing the message box stops the polling loops and closes the form.
        /// </summary>
        private void ConnectionProblemHappened(Exception ex)
        {
            string msg = ex.Message;
            m_Log.Log(msg, LogLevelEnum.Error);

            msg += @"

";
            msg += Resources.Please_check_the_connection_;
            msg += @"
";
            msg += Resources.Calibration_is_off_;

            DialogResult result = MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // The box has only an OK button, so a connection error ends the calibration here.
            if (result == DialogResult.OK) { CancelOrClose(); }
        }

        /// <summary>
        /// Logs the English message, then shows the localized one and closes the calibration
        /// through CancelOrClose. It is called from the measurement task, and CancelOrClose's
        /// Invoke carries the close to the UI thread.
        /// </summary>
        private void MeasuredValuesIsZero()
        {
            string msg = $"The measured value is invalid, please check the connection.{Environment.NewLine}{Environment.NewLine}Calibration is off.";
            m_Log.Log(msg, LogLevelEnum.Error);
            msg = Resources.The_measured_value_is_invalid_;
            msg += @"

";
            msg += Resources.Please_check_the_connection_;
            msg += @"
";
            msg += Resources.Calibration_is_off_;

            DialogResult result = MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            if (result == DialogResult.OK) { CancelOrClose(); }
        }

        /// <summary>
        /// Returns true when any of the first ten slots holds 0. The buffers start as all zeros, so
        /// a slot the polling loop has not yet written, or a reading whose text failed to parse,
        /// counts as invalid. For example, nine readings of 3200 plus one untouched slot give true.
        /// </summary>
        private bool IfMeasuredValuesIsZero(uint[] data)
        {
            bool ifZero = false;
            for (int i = 0; i < 10; i++)
            {
                if (data[i] == 0)
                {
                    ifZero = true;
                    break;
                }
            }

            return ifZero;
        }

        /// <summary>
        /// Starts the trigger polling loop on a worker task and returns at once. Each pass reads
        /// the trigger block on the UI thread and shows keys 0 and 1 in txtLiveValue1/2. It then
        /// parses those boxes into m_LiveData1/2 at index k. k advances only when key 0 was read
        /// and wraps from 10 to 0, so ten reads fill slots 1 to 9 and then 0. A pass without key 0
        /// rewrites the current slot.
        /// </summary>
        private void UpdateLiveValue1And2()
        {
            try
            {
                Task.Run(() =>
                {
                    int k = 0;
                    while (true)
                    {
                        if (!m_PollTrigger)
                            return;

                        // ReadMemory and the textbox updates run on the UI thread through Invoke.
                        // The task drives the loop; m_PollTrigger is checked again inside, as it may
                        // be cleared while the read is queued.
                        Invoke(new Action(() =>
                        {
                            if (!m_PollTrigger) return;
                            // Progress reports from the read are discarded.
                            var onNewProgress = new Progress<int>(newVal => { });
                            // Each read creates a new cancellation source and overwrites the
                            // shared field that the measurement states and the write also use.
                            m_AsyncExecCancelSource = new CancellationTokenSource();
                            var cToken = m_AsyncExecCancelSource.Token;

                            Dictionary<int, ToolMemoryField> dataTrigger = new Dictionary<int, ToolMemoryField>();

                            try
                            {
                                // If the read throws, the dictionary stays empty and no box
                                // changes on this pass. ConnectionProblemHappened has by then
                                // already cleared the flags and started closing the form.
                                dataTrigger = m_TeldeviaInterface.ReadMemory(m_TriggerDefinitions, cToken, onNewProgress);
                            }
                            catch (Exception ex)
                            {
                                ConnectionProblemHappened(ex);
                            }

                            foreach (var entry in dataTrigger)
                            {
                                if (entry.Key == 0)
                                {
                                    txtLiveValue1.Text = $"{entry.Value.Value}";
                                    k++;
                                }
                                if (entry.Key == 1) txtLiveValue2.Text = $"{entry.Value.Value}";
                            }
                        }));
                        // Runs after Invoke has returned, so it sees the increment made on the UI
                        // thread. The wrap keeps k inside the ten-slot buffer.
                        if (k == 10) k = 0;

                        uint value1 = 0;
                        uint value2 = 0;
                        // A failed parse leaves 0, which IfMeasuredValuesIsZero later rejects.
                        uint.TryParse(txtLiveValue1.Text, out value1);
                        uint.TryParse(txtLiveValue2.Text, out value2);

                        // The buffer is written from this task thread while the measurement tasks
                        // read it after their one-second wait.
                        m_LiveData1[k] = value1;
                        m_LiveData2[k] = value2;
                    }
                });
            }
            catch (Exception ex1)
            {
                m_Log.Log(ex1, LogLevelEnum.Error);
                MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Button 1 version of the trigger loop. Key 2 of the button 1 block goes to txtLiveValue3
        /// and m_LiveData3, with the same k ring indexing. It runs while m_PollPushB1 is true.
        /// </summary>
        private void UpdateLiveValue3()
        {
            try
            {
                Task.Run(() =>
                {
                    int k = 0;
                    while (true)
                    {
                        if (!m_PollPushB1)
                            return;

                        Invoke(new Action(() =>
                        {
                            if (!m_PollPushB1) return;
                            var onNewProgress = new Progress<int>(newVal => { });
                            m_AsyncExecCancelSource = new CancellationTokenSource();
                            var cToken = m_AsyncExecCancelSource.Token;

                            Dictionary<int, ToolMemoryField> dataBtn = new Dictionary<int, ToolMemoryField>();
                            try
                            {
                                dataBtn = m_TeldeviaInterface.ReadMemory(m_Button1Definitions, cToken, onNewProgress);
                            }
                            catch (Exception ex)
                            {
                                ConnectionProblemHappened(ex);
                            }

                            foreach (var entry in dataBtn)
                            {
                                if (entry.Key == 2)
                                {
                                    txtLiveValue3.Text = $"{entry.Value.Value}";
                                    k++;
                                }
                            }
                        }));
                        if (k == 10) k = 0;

                        uint value1 = 0;
                        uint.TryParse(txtLiveValue3.Text, out value1);

                        m_LiveData3[k] = value1;
                    }
                });
            }
            catch (Exception ex1)
            {
                m_Log.Log(ex1, LogLevelEnum.Error);
                MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Button 2 version of the loop. Key 3 of the button 2 block goes to txtLiveValue4 and
        /// m_LiveData4, with the same ring indexing, while m_PollPushB2 is true.
        /// </summary>
        private void UpdateLiveValue4()
        {
            try
            {
                Task.Run(() =>
                {
                    int k = 0;
                    while (true)
                    {
                        if (!m_PollPushB2) return;

                        Invoke(new Action(() =>
                        {
                            if (!m_PollPushB2) return;
                            var onNewProgress = new Progress<int>(newVal => { });
                            m_AsyncExecCancelSource = new CancellationTokenSource();
                            var cToken = m_AsyncExecCancelSource.Token;

                            Dictionary<int, ToolMemoryField> dataBtn = new Dictionary<int, ToolMemoryField>();

                            try
                            {
                                dataBtn = m_TeldeviaInterface.ReadMemory(m_Button2Definitions, cToken, onNewProgress);
                            }
                            catch (Exception ex)
                            {
                                ConnectionProblemHappened(ex);
                            }
                            foreach (var entry in dataBtn)
                            {
                                if (entry.Key == 3)
                                {
                                    txtLiveValue4.Text = $"{entry.Value.Value}";
                                    k++;
                                }
                            }
                        }));
                        if (k == 10) k = 0;

                        uint value2 = 0;
                        uint.TryParse(txtLiveValue4.Text, out value2);

                        m_LiveData4[k] = value2;
                    }
                });
            }
            catch (Exception ex1)
            {
                m_Log.Log(ex1, LogLevelEnum.Error);
                MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Runs on the UI thread after a successful measurement and gives back every control that
        /// DisableButtonsAfterOk took. Focusing OK lets Enter, the form's AcceptButton, advance to
        /// the next state. Repeat buttons inside disabled groups still cannot be used.
        /// </summary>
        private void EnableButtons()
        {
            btnRepeat1.Enabled = true;
            btnRepeat2.Enabled = true;
            btnRepeat3.Enabled = true;
            btnOK.Enabled = true;
            btnOK.Focus();
            btnLastSavedV.Enabled = true;
            btnCancel.Enabled = true;
            Update();
        }

        /// <summary>
        /// Runs before a measurement task starts, so OK, Repeat, last-saved and Cancel cannot be
        /// used during the one-second sampling and checks. Update repaints the disabled state at
        /// once.
        /// </summary>
        private void DisableButtonsAfterOk()
        {
            btnRepeat1.Enabled = false;
            btnRepeat2.Enabled = false;
            btnRepeat3.Enabled = false;
            btnOK.Enabled = false;
            btnLastSavedV.Enabled = false;
            btnCancel.Enabled = false;
            Update();
        }

        /// <summary>
        /// Returns 0 for an unknown type, 1 for EA or ES and 2 for EP, taken from the third and
        /// fourth characters of the trimmed matNo. For example, " 12EP345 " trims to "12EP345",
        /// yields "EP" and returns 2. A null value or fewer than four characters gives 0 without a
        /// log line. Any other pair gives 0 and is logged.
        /// </summary>
        private byte CheckToolType(string matNo)
        {
            byte toolType = 0;
            // The ?. operator turns a null matNo into null, so this is only a null check.
            if (matNo?.Trim() != null)
            {
                if (matNo.Trim().Length >= 4)
                {
                    // Substring(2, 2) takes the characters at index 2 and 3 of the trimmed text.
                    string toolname = matNo.Trim().Substring(2, 2);
                    if (toolname == "EA" || toolname == "ES")
                        toolType = 1;
                    else if (toolname == "EP")
                        toolType = 2;

                    m_Log.Log("The EldaTor type for calibration is identified: ..." + toolname + "...");
                }
            }

            return toolType;
        }

        /// <summary>
        /// Runs the work of the current m_State. btnOK_Click advances the state first. States that
        /// continue without waiting for the user (BeginCalibration, a passed PTrigger or
        /// PPushButton1) increment the state and call this method again. Measurement states return
        /// at once and finish on a worker task, sending results back through Invoke. sender and e
        /// are only passed on to the checks that call back into this method.
        /// </summary>
        private void Calibration(object sender, EventArgs e)
        {
            switch (m_State)
            {
                case EnumProcess.Initialization:
                    // Step 1: Check tool connection, read the already possibly set calibration values.
                    m_Log.Log("Initialization: read calibration values in Tool.");

                    try
                    {
                        // All three polling flags start out true. Clearing them here keeps every
                        // loop from running until BeginCalibration sets m_PollTrigger and starts one.
                        m_PollTrigger = false;
                        m_PollPushB1 = false;
                        m_PollPushB2 = false;

                        DisableSteps();
                        txtInstruction.Text = Resources.Start_calibration;
                        // chkMiddle can be changed only until BeginCalibration hides it. After
                        // that its Checked value is fixed and decides, in RTrigger and PTrigger,
                        // whether the middle position is measured.
                        chkMiddle.BackColor = Color.LightGreen;
                        lblMiddle.ForeColor = SystemColors.ControlDark;
                        // The middle boxes start hidden to match an unchecked chkMiddle;
                        // chkMiddle_CheckedChanged shows them when it is checked.
                        txtTrigger1Middle.Visible = false;
                        txtTrigger2Middle.Visible = false;

                        // Type 0 leaves the type radio group visible with normal preselected, so
                        // the user can switch to pistol until BeginCalibration hides the group.
                        // Types 1 and 2 fix the type and hide it.
                        byte toolType = CheckToolType(m_MatNo);
                        switch (toolType)
                        {
                            case 0:
                                rdoNormal.Checked = true;
                                rdoNormal.BackColor = Color.LightGreen;
                                grpCalibrationType.BackColor = SystemColors.ControlLightLight;
                                break;
                            // Type 1 relies on m_PistolToolType keeping its initial false.
                            case 1:
                                Text = Resources.Calibration_of_Start_Switch___Buttons + " " + Resources._____EA_ES____Tool_;

                                grpCalibrationType.Visible = false;
                                break;
                            case 2:
                                Text = Resources.Calibration_of_Start_Switch___Buttons + " " + Resources._____EP____Tool_;
                                grpCalibrationType.Visible = false;
                                m_PistolToolType = true;
                                break;
                        }

                        // The tool is read only while either block is empty, so blocks already
                        // loaded are kept as the reference and not read again.
                        if (m_ButtonStateRead.Count == 0 || m_SwitchLimitRead.Count == 0)
                        {
                            var onNewProgress = new Progress<int>(newVal => { });
                            m_AsyncExecCancelSource = new CancellationTokenSource();
                            var cToken = m_AsyncExecCancelSource.Token;
                            try
                            {
                                Cursor = Cursors.WaitCursor;
                                // Both reads share one token. If the first read throws, the second
                                // is skipped and the form closes through
                                // ConnectionProblemHappened.
                                m_ButtonStateRead = m_TeldeviaInterface.ReadMemory(m_ButtonStateDefinitions, cToken, onNewProgress);
                                m_SwitchLimitRead = m_TeldeviaInterface.ReadMemory(m_SwitchLimitDefinitions, cToken, onNewProgress);
                            }
                            catch (Exception ex)
                            {
                                // The cursor is reset before ConnectionProblemHappened, which
                                // blocks on its message box until the user confirms.
                                Cursor = Cursors.Default;
                                ConnectionProblemHappened(ex);
                            }
                        }

                        Cursor = Cursors.Default;
                        // The next OK moves to BeginCalibration.
                        btnOK.Enabled = true;
                        btnOK.Focus();
                        Update();
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                case EnumProcess.BeginCalibration:
                    try
                    {
                        m_Log.Log("Process begins: check the button stable time and button state.");
                        // Hiding the type group and chkMiddle fixes the tool type and the
                        // middle-position choice for the rest of the run.
                        grpCalibrationType.Visible = false;
                        chkMiddle.BackColor = SystemColors.Control;
                        chkMiddle.Visible = false;

                        // With an empty button-state block, this case does nothing and m_State
                        // stays BeginCalibration.
                        if (m_ButtonStateRead.Count != 0)
                        {
                            // LoadTwoValuesAndCheck defines what counts as set; a tool that fails
                            // it is not calibrated and the form closes.
                            if (LoadTwoValuesAndCheck())
                            {
                                Cursor = Cursors.Default;

                                // Starts the trigger loop now, so the ring buffers are already
                                // filling while the user holds the trigger released during
                                // BeforeRTrigger.
                                m_PollTrigger = true;
                                m_PollPushB1 = false;
                                m_PollPushB2 = false;
                                UpdateLiveValue1And2();

                                // Moves straight on to BeforeRTrigger without another OK.
                                m_State++;
                                Calibration(sender, e);
                            }
                            else
                            {
                                string msg = "This tool is not initialized. Please do the initialization before Calibration.";
                                m_Log.Log(msg, LogLevelEnum.Error);

                                msg = Resources.This_tool_is_not_initialized__Please_do_the_initialization_before_Calibration_;
                                MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                // Close is called directly here. The polling flags are still false
                                // from Initialization, so no loop is running.
                                Close();
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }


                    break;
                case EnumProcess.BeforeRTrigger:
                    // Step 2: Calculation of trigger switch limit values.
                    try
                    {
                        // InitStep1 and the Invoke below let this case run from the UI thread or
                        // from a measurement task. PlausibilityFailed reruns it from the task.
                        InitStep1();

                        Invoke(new Action(() =>
                        {
                            // Yellow marks the position that the next OK will measure.
                            txtTrigger1Released.BackColor = Color.Yellow;
                            txtTrigger2Released.BackColor = Color.Yellow;
                            txtInstruction.Text = Resources.Start_switch_____zero_position;

                            // Last-saved and Cancel are enabled explicitly, because a failed
                            // measurement can return here after DisableButtonsAfterOk turned them
                            // off.
                            btnLastSavedV.Enabled = true;
                            btnCancel.Enabled = true;

                            btnOK.Enabled = true;
                            btnOK.Focus();
                            Update();
                        }));
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                case EnumProcess.RTrigger:
                    // Released!
                    try
                    {
                        m_Log.Log("Process begins: Release the start switch.");
                        // These assignments keep the trigger loop running but do not start one.
                        // For the triggers, only BeginCalibration starts a loop.
                        m_PollTrigger = true;
                        m_PollPushB1 = false;
                        m_PollPushB2 = false;

                        // OK is disabled before this handler returns and stays disabled until the
                        // measurement succeeds (EnableButtons) or restarts the step, so a second
                        // click or Enter cannot advance the state twice.
                        DisableButtonsAfterOk();

                        Task.Run(() =>
                        {
                            // Gives the polling loop one second to push readings of the held
                            // position into m_LiveData1 and m_LiveData2 before they are judged.
                            Thread.Sleep(1000);

                            // Only trigger 1's buffer is checked for zeros and stability. Trigger
                            // 2's mean is used as it stands.
                            if (!IfMeasuredValuesIsZero(m_LiveData1))
                            {
                                // If the readings are unstable, CheckStabilityOfLiveValue has
                                // already shown a message and rerun this state, so a false result
                                // just ends this task.
                                bool ifStable = CheckStabilityOfLiveValue(sender, e, m_LiveData1);

                                if (ifStable)
                                {
                                    // Means are rounded with Math.Round's default to-even rule.
                                    // For example, ten readings summing to 32005 give 3200.5,
                                    // which rounds to 3200.
                                    uint value1ofTriggerMean = Convert.ToUInt32(Math.Round(Mean(m_LiveData1), 0));
                                    uint value2ofTriggerMean = Convert.ToUInt32(Math.Round(Mean(m_LiveData2), 0));

                                    // m_State is still RTrigger here, so the released limits are
                                    // computed and stored. On failure the check itself restarts
                                    // the step.
                                    bool ifPlausible = CheckPlausibility(sender, e, m_State, value1ofTriggerMean, value2ofTriggerMean);

                                    if (ifPlausible)
                                    {
                                        Invoke(new Action(() =>
                                        {
                                            txtTrigger1Released.Text = $"{value1ofTriggerMean}";
                                            txtTrigger2Released.Text = $"{value2ofTriggerMean}";
                                            txtTrigger1Released.BackColor = Color.LightGreen;
                                            txtTrigger2Released.BackColor = Color.LightGreen;
                                            EnableButtons();
                                            // When the middle position is chosen, the state stays
                                            // RTrigger and the next OK goes to MTrigger. Otherwise
                                            // the state is advanced here, so the next OK skips
                                            // MTrigger and runs PTrigger.
                                            if (chkMiddle.Checked)
                                            {
                                                txtTrigger1Middle.BackColor = Color.Yellow;
                                                txtTrigger2Middle.BackColor = Color.Yellow;
                                                txtInstruction.Text = Resources.Start_switch_____middle_position;
                                            }
                                            else
                                            {
                                                m_State++;
                                                txtTrigger1Pressed.BackColor = Color.Yellow;
                                                txtTrigger2Pressed.BackColor = Color.Yellow;
                                                txtInstruction.Text = Resources.Start_switch_____final_position;
                                            }

                                            Update();
                                        }));

                                    }
                                }

                            }
                            else
                            {
                                // Any zero slot ends the calibration through MeasuredValuesIsZero
                                // instead of repeating the step.
                                MeasuredValuesIsZero();
                            }
                        });
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    break;

                case EnumProcess.MTrigger:
                    try
                    {
                        m_Log.Log("Process begins: Press the star switch to the middle.");
                        m_PollTrigger = true;
                        m_PollPushB1 = false;
                        m_PollPushB2 = false;

                        // Uses the same sampling pattern as RTrigger, for the middle position.
                        // Success leaves m_State at MTrigger, so the next OK measures PTrigger.
                        DisableButtonsAfterOk();
                        Task.Run(() =>
                        {
                            Thread.Sleep(1000);

                            if (!IfMeasuredValuesIsZero(m_LiveData1))
                            {
                                bool ifStable = CheckStabilityOfLiveValue(sender, e, m_LiveData1);

                                if (ifStable)
                                {
                                    uint value1ofTriggerMean = Convert.ToUInt32(Math.Round(Mean(m_LiveData1), 0));
                                    uint value2ofTriggerMean = Convert.ToUInt32(Math.Round(Mean(m_LiveData2), 0));

                                    bool ifPlausible = CheckPlausibility(sender, e, m_State, value1ofTriggerMean, value2ofTriggerMean);

                                    if (ifPlausible)
                                    {
                                        Invoke(new Action(() =>
                                        {
                                            txtTrigger1Middle.Text = $"{value1ofTriggerMean}";
                                            txtTrigger2Middle.Text = $"{value2ofTriggerMean}";
                                            txtTrigger1Middle.BackColor = Color.LightGreen;
                                            txtTrigger2Middle.BackColor = Color.LightGreen;
                                            EnableButtons();
                                            // Marks the pressed boxes as the next position to
                                            // measure.
                                            txtTrigger1Pressed.BackColor = Color.Yellow;
                                            txtTrigger2Pressed.BackColor = Color.Yellow;
                                            txtInstruction.Text = Resources.Start_switch_____final_position;

                                            Update();
                                        }));
                                    }
                                }
                            }
                            else { MeasuredValuesIsZero(); }

                        });
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                case EnumProcess.PTrigger:
                    try
                    {
                        m_Log.Log("Process begins: Press the start switch to the end.");
                        m_PollTrigger = true;
                        m_PollPushB1 = false;
                        m_PollPushB2 = false;

                        DisableButtonsAfterOk();
                        Task.Run(() =>
                        {
                            Thread.Sleep(1000);

                            if (!IfMeasuredValuesIsZero(m_LiveData1))
                            {
                                bool ifStable = CheckStabilityOfLiveValue(sender, e, m_LiveData1);

                                if (ifStable)
                                {
                                    uint value1ofTriggerMean = Convert.ToUInt32(Math.Round(Mean(m_LiveData1), 0));
                                    uint value2ofTriggerMean = Convert.ToUInt32(Math.Round(Mean(m_LiveData2), 0));

                                    bool ifPlausible = CheckPlausibility(sender, e, m_State, value1ofTriggerMean, value2ofTriggerMean);

                                    if (ifPlausible)
                                    {                                       
                                        Invoke(new Action(() =>
                                        {
                                            txtTrigger1Pressed.Text = $"{value1ofTriggerMean}";
                                            txtTrigger2Pressed.Text = $"{value2ofTriggerMean}";
                                            txtTrigger1Pressed.BackColor = Color.LightGreen;
                                            txtTrigger2Pressed.BackColor = Color.LightGreen;
                                            // The green group shows that step 1 is done.
                                            // btnRepeat1 is hidden so the step cannot be repeated
                                            // from here on.
                                            grpStep1.BackColor = Color.MediumSeaGreen;

                                            EnableButtons();
                                            btnRepeat1.Visible = false;

                                            // Hands polling from the triggers to button 1. The
                                            // trigger loop sees its flag false and returns, and a
                                            // new button 1 loop starts.
                                            m_PollTrigger = false;
                                            m_PollPushB1 = true;
                                            m_PollPushB2 = false;
                                            UpdateLiveValue3();

                                            // Advances to BeforeRPushButton1 and runs it at once
                                            // on the UI thread, still inside this Invoke.
                                            m_State++;
                                            Calibration(sender, e);
                                        }));
                                    }
                                }
                            }
                            else { MeasuredValuesIsZero(); }
                        });
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                case EnumProcess.BeforeRPushButton1:
                    // Step 3: Calculation of button 1 limit values.
                    try
                    {
                        // Runs after PTrigger, and also from PlausibilityFailed or btnRepeat2 to
                        // restart step 2.
                        InitStep2();

                        Invoke(new Action(() =>
                        {
                            txtPushB1Released.BackColor = Color.Yellow;
                            txtInstruction.Text = Resources.Do_not_press_button__1;

                            btnLastSavedV.Enabled = true;
                            btnCancel.Enabled = true;

                            btnOK.Enabled = true;
                            btnOK.Focus();
                            Update();
                        }));
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                case EnumProcess.RPushButton1:
                    // Released!
                    try
                    {
                        m_Log.Log("Process begins: Release the button #1.");
                        m_PollTrigger = false;
                        m_PollPushB1 = true;
                        m_PollPushB2 = false;

                        DisableButtonsAfterOk();
                        Task.Run(() =>
                        {
                            Thread.Sleep(1000);

                            if (!IfMeasuredValuesIsZero(m_LiveData3))
                            {
                                bool ifStable = CheckStabilityOfLiveValue(sender, e, m_LiveData3);

                                if (ifStable)
                                {
                                    uint value1ofPushButton1Mean = Convert.ToUInt32(Math.Round(Mean(m_LiveData3), 0));

                                    // The button 1 mean travels in value1, and this 0 fills the
                                    // unused value2. CheckPlausibility reads only value1 in the
                                    // button 1 states.
                                    uint value2 = 0;
                                    bool ifPlausible = CheckPlausibility(sender, e, m_State, value1ofPushButton1Mean, value2);
                                    if (ifPlausible)
                                    {
                                        Invoke(new Action(() =>
                                        {
                                            txtPushB1Released.Text = $"{value1ofPushButton1Mean}";
                                            txtPushB1Released.BackColor = Color.LightGreen;

                                            EnableButtons();
                                            txtPushB1Pressed.BackColor = Color.Yellow;
                                            txtInstruction.Text = Resources.Press_button__1;

                                            Update();
                                        }));
                                    }

                                }
                            }
                            else { MeasuredValuesIsZero(); }
                        });
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    break;

                case EnumProcess.PPushButton1:
                    try
                    {
                        m_Log.Log("Process begins: Press the button #1.");
                        m_PollTrigger = false;
                        m_PollPushB1 = true;
                        m_PollPushB2 = false;

                        DisableButtonsAfterOk();
                        Task.Run(() =>
                        {
                            Thread.Sleep(1000);

                            if (!IfMeasuredValuesIsZero(m_LiveData3))
                            {
                                bool ifStable = CheckStabilityOfLiveValue(sender, e, m_LiveData3);

                                if (ifStable)
                                {
                                    uint value1ofPushButton1Mean = Convert.ToUInt32(Math.Round(Mean(m_LiveData3), 0));

                                    uint value2 = 0;
                                    bool ifPlausible = CheckPlausibility(sender, e, m_State, value1ofPushButton1Mean, value2);

                                    if (ifPlausible)
                                    {
                                        Invoke(new Action(() =>
                                        {
                                            txtPushB1Pressed.Text = $"{value1ofPushButton1Mean}";
                                            txtPushB1Pressed.BackColor = Color.LightGreen;
                                            grpStep2.BackColor = Color.MediumSeaGreen;

                                            EnableButtons();
                                            btnRepeat2.Visible = false;

                                            // Hands polling over to button 2, the same way the
                                            // trigger step handed it to button 1, then advances to
                                            // BeforeRPushButton2.
                                            m_PollTrigger = false;
                                            m_PollPushB1 = false;
                                            m_PollPushB2 = true;
                                            UpdateLiveValue4();

                                            m_State++;
                                            Calibration(sender, e);
                                        }));
                                    }

                                }
                            }
                            else { MeasuredValuesIsZero(); }
                        });
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;
                case EnumProcess.BeforeRPushButton2:
                    // Step 4: Calculation of button 2 limit values.
                    try
                    {
                        InitStep3();

                        Invoke(new Action(() =>
                        {
                            txtPushB2Released.BackColor = Color.Yellow;
                            txtInstruction.Text = Resources.Do_not_press_button__2;

                            btnLastSavedV.Enabled = true;
                            btnCancel.Enabled = true;

                            btnOK.Enabled = true;
                            btnOK.Focus();
                            Update();
                        }));
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                case EnumProcess.RPushButton2:
                    // Released!
                    try
                    {
                        m_Log.Log("Process begins: Release the button #2.");
                        m_PollTrigger = false;
                        m_PollPushB1 = false;
                        m_PollPushB2 = true;

                        DisableButtonsAfterOk();
                        Task.Run(() =>
                        {
                            Thread.Sleep(1000);

                            if (!IfMeasuredValuesIsZero(m_LiveData4))
                            {
                                bool ifStable = CheckStabilityOfLiveValue(sender, e, m_LiveData4);

                                if (ifStable)
                                {
                                    uint value2ofPushButton2Mean = Convert.ToUInt32(Math.Round(Mean(m_LiveData4), 0));

                                    // The button 2 mean travels in value2, the opposite slot from
                                    // button 1, and this 0 fills value1.
                                    uint value1 = 0;
                                    bool ifPlausible = CheckPlausibility(sender, e, m_State, value1, value2ofPushButton2Mean);

                                    if (ifPlausible)
                                    {
                                        Invoke(new Action(() =>
                                        {
                                            txtPushB2Released.Text = $"{value2ofPushButton2Mean}";
                                            txtPushB2Released.BackColor = Color.LightGreen;

                                            EnableButtons();
                                            txtPushB2Pressed.BackColor = Color.Yellow;
                                            txtInstruction.Text = Resources.Press_button__2;

                                            Update();
                                        }));
                                    }
                                }
                            }
                            else { MeasuredValuesIsZero(); }
                        });
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    break;

                case EnumProcess.PPushButton2:
                    // Press!
                    try
                    {
                        m_Log.Log("Process begins: Press the button #2.");
                        m_PollTrigger = false;
                        m_PollPushB1 = false;
                        m_PollPushB2 = true;

                        DisableButtonsAfterOk();
                        Task.Run(() =>
                        {
                            Thread.Sleep(1000);

                            if (!IfMeasuredValuesIsZero(m_LiveData4))
                            {
                                bool ifStable = CheckStabilityOfLiveValue(sender, e, m_LiveData4);

                                if (ifStable)
                                {
                                    uint value2ofPushButton2Mean = Convert.ToUInt32(Math.Round(Mean(m_LiveData4), 0));

                                    uint value1 = 0;
                                    bool ifPlausible = CheckPlausibility(sender, e, m_State, value1, value2ofPushButton2Mean);

                                    if (ifPlausible)
                                    {
                                        Invoke(new Action(() =>
                                        {
                                            txtPushB2Pressed.Text = $"{value2ofPushButton2Mean}";
                                            txtPushB2Pressed.BackColor = Color.LightGreen;
                                            grpStep3.BackColor = Color.MediumSeaGreen;

                                            // All step groups are disabled and all polling stops.
                                            // The next OK runs WriteCalibrationValue.
                                            DisableSteps();

                                            EnableButtons();
                                            btnRepeat3.Visible = false;

                                            m_PollTrigger = false;
                                            m_PollPushB1 = false;
                                            m_PollPushB2 = false;
                                            txtInstruction.Text = Resources.Calibration_is_completed__save_;

                                            Update();
                                        }));
                                    }
                                }
                            }
                            else { MeasuredValuesIsZero(); }
                        });

                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    break;

                case EnumProcess.WriteCalibrationValue:
                    // Save!
                    try
                    {
                        m_Log.Log("Process begins: Writing the calibration values to tool...");
                        // Nothing is written unless the tool still holds the switch limits read at
                        // the start, or those taken over from the last-saved dialog.
                        if (!CheckIfTheTargetToolChanged())
                        {

                            // Copies the read block into new ToolMemoryField objects.
                            // ProcessSwitchData can then set values without changing
                            // m_SwitchLimitRead, which stays the reference.
                            m_SwitchLimitWrite = m_SwitchLimitRead.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));
                            Cursor = Cursors.WaitCursor;
                            var onNewProgress = new Progress<int>(newVal => { });

                            m_AsyncExecCancelSource = new CancellationTokenSource();

                            var cToken = m_AsyncExecCancelSource.Token;

                            // Must follow the copy, because it sets only keys already present in
                            // m_SwitchLimitWrite.
                            ProcessSwitchData();
                            try
                            {
                                // WriteMemory receives the same definitions that were used to read
                                // the block. Both blocks are then read back for verification.
                                m_TeldeviaInterface.WriteMemory(m_SwitchLimitDefinitions, m_SwitchLimitWrite, cToken, onNewProgress);

                                m_ButtonStateCheck = m_TeldeviaInterface.ReadMemory(m_ButtonStateDefinitions, cToken, onNewProgress);
                                m_SwitchLimitCheck = m_TeldeviaInterface.ReadMemory(m_SwitchLimitDefinitions, cToken, onNewProgress);
                            }
                            catch (Exception ex)
                            {
                                Cursor = Cursors.Default;
                                ConnectionProblemHappened(ex);
                            }

                            // If the write or read-back threw, ConnectionProblemHappened has
                            // already closed the form and m_SwitchLimitCheck is still empty, so no
                            // result is shown.
                            if (m_SwitchLimitCheck.Count != 0)
                            {
                                // Compare shows its own list of differing fields before the
                                // overall result is shown here.
                                var result = Compare(m_SwitchLimitWrite, m_SwitchLimitCheck);

                                if (!result)
                                {
                                    m_Log.Log("Calibration NOT successfully completed", LogLevelEnum.Warning);
                                    txtInstruction.Text = Resources.Calibration_NOT_successfully_completed;
                                    // The red or green instruction stays visible until the user
                                    // confirms the box; then the form closes.
                                    txtInstruction.BackColor = Color.Red;
                                }
                                else
                                {
                                    m_Log.Log("Calibration successfully completed");
                                    txtInstruction.Text = Resources.Calibration_is_successfully_completed;
                                    txtInstruction.BackColor = Color.MediumSeaGreen;
                                }
                                DialogResult messageCompare = MessageBox.Show(Resources.Close_calibration_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                if (messageCompare == DialogResult.OK) { Close(); }
                            }
                        }
                        else
                        {
                            m_Log.Log("Calibration NOT successfully completed", LogLevelEnum.Warning);
                            txtInstruction.Text = Resources.Calibration_NOT_successfully_completed;
                            txtInstruction.BackColor = Color.Red;

                            DialogResult message = MessageBox.Show(Resources.Close_calibration_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            if (message == DialogResult.OK) { Close(); }

                        }

                        // Initialization
                        m_State = EnumProcess.Initialization;
                        Cursor = Cursors.Default;

                        Update();
                    }
                    catch (Exception ex1)
                    {
                        m_Log.Log(ex1, LogLevelEnum.Error);
                        MessageBox.Show(ex1.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    break;
            }
        }

        /// <summary>
        /// "Changed" means the switch-limit block read now differs from m_SwitchLimitRead, which
        /// holds the values read at start or taken over from the last-saved dialog. A failed read
        /// counts as changed, so nothing is written to a tool that was not checked.
        /// </summary>
        private bool CheckIfTheTargetToolChanged()
        {
            bool ifChanged = false;

            Cursor = Cursors.WaitCursor;

            var onNewProgress = new Progress<int>(newVal => { });

            m_AsyncExecCancelSource = new CancellationTokenSource();

            var cToken = m_AsyncExecCancelSource.Token;

            Dictionary<int, ToolMemoryField> newSwitchLimitCheck = new Dictionary<int, ToolMemoryField>();
            try
            {
                newSwitchLimitCheck = m_TeldeviaInterface.ReadMemory(m_SwitchLimitDefinitions, cToken, onNewProgress);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                ConnectionProblemHappened(ex);
                // ConnectionProblemHappened has closed the form by now, and returning true stops
                // WriteCalibrationValue from writing.
                ifChanged = true;
            }

            // An empty read that did not throw skips the comparison and leaves the result false.
            if (newSwitchLimitCheck.Count != 0)
            {
                var isSameTool = CompareTool(m_SwitchLimitRead, newSwitchLimitCheck);

                if (!isSameTool)
                {
                    ifChanged = true;
                }
                else
                {
                    ifChanged = false;
                }
            }

            return ifChanged;
        }

        /// <summary>
        /// OK, or Enter as the form's AcceptButton, is the way forward: it increments m_State and
        /// runs the new state. For example, from BeforeRTrigger it runs RTrigger, the
        /// released-position measurement.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            m_Log.Log("OK clicked.");

            m_State++;
            Calibration(sender, e);
        }

        /// <summary>
        /// Checks keys 0 and 31 of the button-state block. A field counts as unset when its value
        /// is null or its text is empty or "0". The result is true when either field is set, or
        /// when a key is absent, because the flags start true. For example, key 0 = 0 with key 31 =
        /// 5 passes, while both 0 fails.
        /// </summary>
        private bool LoadTwoValuesAndCheck()
        {
            bool isStableTimeSet = true;
            bool isButtonsStateSet = true;
            foreach (var entry in m_ButtonStateRead)
            {
                if (entry.Key == 0)
                {
                    string stableTime = entry.Value.Value?.ToString();
                    if ((stableTime == "") || (stableTime == "0") || entry.Value.Value == null)
                    {
                        isStableTimeSet = false;
                    }
                }
                
                if (entry.Key == 31)
                {
                    string buttonsState = entry.Value.Value?.ToString();
                    if ((buttonsState == "") || (buttonsState == "0") || entry.Value.Value == null)
                    {
                        isButtonsStateSet = false;
                    }
                }
            }

            return isStableTimeSet || isButtonsStateSet;
        }

        /// <summary>
        /// Verifies the write field by field. For each key present in both dictionaries, the value
        /// in dictionary1 is compared by its Equals with the value in dictionary2. Keys present in
        /// only one dictionary are not examined. Differences are gathered into one log entry and
        /// one localized message box. Two empty dictionaries count as equal and one empty
        /// dictionary as a failure.
        /// </summary>
        public bool Compare(Dictionary<int, ToolMemoryField> dictionary1, Dictionary<int, ToolMemoryField> dictionary2)
        {
            var content = "";
            var logText = "";

            m_Log.Log("Verification of the written data:");

            bool ifEqual = true;
            try
            {
                if (dictionary1.Count != 0 && dictionary2.Count != 0)
                {
                    foreach (var entry in dictionary1)
                    {
                        foreach (var entrynew in dictionary2)
                        {
                            if (entry.Key == entrynew.Key)
                            {
                                // A null expected value matches only a null read-back value.
                                if (entry.Value.Value == null)
                                {
                                    if (entry.Value.Value != entrynew.Value.Value)
                                    {
                                        ifEqual = false;
                                        var expected = entry.Value.Value != null ? entry.Value.Value : "NULL";
                                        logText += $@"Difference: Field {entry.Value.ValueName}: expected: {expected}, actual: {entrynew.Value.Value}";
                                        logText += "\r\n";

                                        content += string.Format(Resources.Difference____0_Field__1___expected___2___actual___3_, Environment.NewLine, entry.Value.ValueName, expected, entrynew.Value.Value);
                                        content += "\r\n";
                                    }
                                }
                                else
                                {
                                    // The written value's own Equals decides, so the read-back
                                    // value must compare equal under that value's type.
                                    if (entry.Value.Value.Equals(entrynew.Value.Value))
                                    {
                                        if (entry.Value.Value.GetType() != entry.Value.Value.GetType())
                                        {
                                            ifEqual = false;
                                            m_Log.Log(" Field: " + entry.Value.ValueName + " are identical, but object's type different", LogLevelEnum.Debug);
                                        }
                                    }
                                    else
                                    {
                                        ifEqual = false;
                                        var actual = entrynew.Value.Value != null ? entrynew.Value.Value : "NULL";
                                        logText += $@"Difference: Field {entry.Value.ValueName}: expected: {entry.Value.Value}, actual: {actual}";
                                        logText += "\r\n";

                                        content += string.Format(Resources.Difference____0_Field__1___expected___2___actual___3_, Environment.NewLine, entry.Value.ValueName, entry.Value.Value, actual);
                                        content += "\r\n";
                                    }
                                }                                
                            }
                        }
                    }

                    if (!ifEqual)
                    {
                        m_Log.Log(logText, LogLevelEnum.Error);
                        MessageBox.Show(content, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else if (dictionary1.Count == 0 && dictionary2.Count == 0)
                {
                    ifEqual = true;
                }
                else
                {
                    ifEqual = false;
                    m_Log.Log("Comparison failed.", LogLevelEnum.Error);
                }

                return ifEqual;
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.Error);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return ifEqual;
            }
        }

        /// <summary>
        /// Uses the same key-matching rules as Compare, but reports no field details: any
        /// difference shows one localized message that the tool has been exchanged. It is called
        /// from CheckIfTheTargetToolChanged with the block read at the start as dictionary1.
        /// </summary>
        public bool CompareTool(Dictionary<int, ToolMemoryField> dictionary1, Dictionary<int, ToolMemoryField> dictionary2)
        {
            m_Log.Log("Check if the tool changed.");

            bool ifEqual = true;
            try
            {
                if (dictionary1.Count != 0 && dictionary2.Count != 0)
                {
                    foreach (var entry in dictionary1)
                    {
                        foreach (var entrynew in dictionary2)
                        {
                            if (entry.Key == entrynew.Key)
                            {
                                if (entry.Value.Value == null)
                                {
                                    if (entry.Value.Value != entrynew.Value.Value)
                                    {
                                        ifEqual = false;
                                    }
                                }
                                else
                                {
                                    if (entry.Value.Value.Equals(entrynew.Value.Value))
                                    {
                                        if (entry.Value.Value.GetType() != entry.Value.Value.GetType())
                                        {
                                            ifEqual = false;
                                        }                                        
                                    }
                                    else
                                    {
                                        ifEqual = false;
                                    }
                                }
                            }
                        }
                    }

                    if (!ifEqual)
                    {
                        var content = "The tool has been exchanged. Calibration failed.";
                        var message = Resources.The_tool_has_been_exchanged__Calibration_failed_;

                        m_Log.Log(content, LogLevelEnum.Error);

                        MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else if (dictionary1.Count == 0 && dictionary2.Count == 0)
                {
                    ifEqual = true;
                }
                else
                {
                    ifEqual = false;
                    m_Log.Log("Comparison failed.", LogLevelEnum.Error);
                }
                return ifEqual;
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.Error);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return ifEqual;
            }
        }

        /// <summary>
        /// Mean absolute deviation of the buffer. For 3190, 3210 and eight readings of 3200, the
        /// mean is 3200 and the deviation is (10 + 10) / 10 = 2. Each uint minus the double mean is
        /// computed as a double, so readings below the mean do not wrap. An empty array gives 0.
        /// </summary>
        private static double AbsoluteAverageDeviation(uint[] data)
        {
            double sum = 0;
            var mean = Mean(data);

            for (var i = 0; i < data.Length; i++)
            {
                sum += Math.Abs(data[i] - mean);
            }

            return data.Length == 0 ? 0 : sum / data.Length;
        }

        /// <summary>
        /// Sums as uint and divides as double. Ten readings of 3200 sum to 32000 and give 3200.0.
        /// </summary>
        private static double Mean(uint[] data)
        {
            uint sum = 0;
            for (var i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }

            return (double)sum / data.Length;
        }

        /// <summary>
        /// A buffer is stable when its mean absolute deviation is at most 20. Above that, a message
        /// from the measurement task asks the user to hold the position, and OK reruns Calibration
        /// in the same state, which samples again.
        /// </summary>
        private bool CheckStabilityOfLiveValue(object sender, EventArgs e, uint[] data)
        {
            m_Log.Log("Check stability of live values.");

            bool ifStable = false;
            if (AbsoluteAverageDeviation(data) > 20)
            {
                string msg = "No stable measurement possible.";
                msg += @"

";
                msg += "Maintain the position of the start switch/button.";
                msg += @"
";
                msg += "Repeat measurement with OK.";
                m_Log.Log(msg, LogLevelEnum.Error);

                msg = Resources.No_stable_measurement_is_possible_;
                msg += @"

";
                msg += Resources.Maintain_the_position_of_the_start_switch___button_;
                msg += @"
";
                msg += Resources.Repeat_measurement_with_OK_;
                DialogResult result = MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // Rerunning with m_State unchanged repeats this measurement with a fresh second of
                // readings, while this call returns false to the original task.
                if (result == DialogResult.OK) { Calibration(sender, e); }
            }
            else { ifStable = true; }

            return ifStable;
        }

        /// <summary>
        /// After the user confirms, moves m_State back to the Before state of the current step,
        /// clears that step, then runs Calibration, which prepares the step and re-enables OK. A
        /// failed middle or pressed trigger reading therefore also discards step 1's released
        /// reading.
        /// </summary>
        private void PlausibilityFailed(object sender, EventArgs e, EnumProcess state)
        {
            string msg = "Plausibility error!";
            msg += @"
";
            msg += "Measured values are not within the permissible range.";
            msg += @"

";
            msg += "The measurement will be repeated from the beginning.";
            m_Log.Log(msg, LogLevelEnum.Error);

            msg = Resources.Plausibility_error_;
            msg += @"
";
            msg += Resources.Measured_values_are_not_within_the_permissible_range_;
            msg += @"

";
            msg += Resources.The_measurement_will_be_repeated_from_the_beginning_;
            DialogResult result = MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            if (result == DialogResult.OK)
            {
                switch (state)
                {
                    case EnumProcess.RTrigger:
                        InitStep1();
                        m_State = EnumProcess.BeforeRTrigger;
                        break;
                    case EnumProcess.MTrigger:
                        InitStep1();
                        m_State = EnumProcess.BeforeRTrigger;
                        break;
                    case EnumProcess.PTrigger:
                        InitStep1();
                        m_State = EnumProcess.BeforeRTrigger;
                        break;
                    case EnumProcess.RPushButton1:
                        InitStep2();
                        m_State = EnumProcess.BeforeRPushButton1;
                        break;
                    case EnumProcess.PPushButton1:
                        InitStep2();
                        m_State = EnumProcess.BeforeRPushButton1;
                        break;
                    case EnumProcess.RPushButton2:
                        InitStep3();
                        m_State = EnumProcess.BeforeRPushButton2;
                        break;
                    case EnumProcess.PPushButton2:
                        InitStep3();
                        m_State = EnumProcess.BeforeRPushButton2;
                        break;
                }

                m_Log.Log($"Button OK clicked, go back to the begin of the step: {m_State}.");
            }

            // Also runs if the box returns anything other than OK; in that case the current state
            // reruns unchanged.
            Calibration(sender, e);
        }

        /// <summary>
        /// Checks a measured mean against fixed windows or against earlier positions of the same
        /// step. On success it stores the mean and the limits derived from it. On failure it calls
        /// PlausibilityFailed, which restarts the step, and returns false. value1 carries trigger 1
        /// or button 1, and value2 carries trigger 2 or button 2.
        /// </summary>
        private bool CheckPlausibility(object sender, EventArgs e, EnumProcess state, uint value1, uint value2)
        {
            m_Log.Log("Check plausibility of live values.");

            bool ifPlausible = false;
            switch (state)
            {
                case EnumProcess.RTrigger:
                    // Released window, bounds exclusive: trigger 1 between 3100 and 3300, trigger
                    // 2 between 900 and 1200. For example, 3200 and 1000 pass, setting trigger 1's
                    // released maximum to 3700 and trigger 2's released minimum to 500.
                    if (3100 < value1 && value1 < 3300 && 900 < value2 && value2 < 1200)
                    {
                        m_ValueTrigger1Released = value1;
                        m_ValueTrigger2Released = value2;
                        m_MaxValueTrigger1Released = m_ValueTrigger1Released + 500;
                        m_MinValueTrigger2Released = m_ValueTrigger2Released - 500;

                        ifPlausible = true;
                    }
                    else
                    {
                        PlausibilityFailed(sender, e, state);
                    }
                    break;

                case EnumProcess.MTrigger:
                    // 30% of the travel range: The diff between the released and pressed values of the trigger values
                    if ((value1 < m_ValueTrigger1Released) && (value2 > m_ValueTrigger2Released))
                    {
                        // Example: released 3200, middle 2600, travel 600. The minimum is 3200 -
                        // 180 = 3020, the maximum 2600 + 180 = 2780, and the gap 240. The gap is
                        // 40% of the travel, so normal tools need about 200 counts of travel and
                        // pistols about 100.
                        uint minValueTrigger1Middle = Convert.ToUInt32(Math.Round(m_ValueTrigger1Released - (m_ValueTrigger1Released - value1) * 0.3, 0));
                        uint maxValueTrigger1Middle = Convert.ToUInt32(Math.Round(value1 + (m_ValueTrigger1Released - value1) * 0.3, 0));
                        uint diffPlus = minValueTrigger1Middle - maxValueTrigger1Middle;                        

                        m_Log.Log($"Gap middle-released: {diffPlus}", LogLevelEnum.Debug);

                        // The non-short-circuit & and | only combine plain booleans here, so they
                        // give the same result as && and ||.
                        if (((diffPlus >= 80) & (m_PistolToolType == false)) | ((diffPlus >= 40) & (m_PistolToolType == true)))
                        {
                            m_ValueTrigger1Middle = value1;
                            m_ValueTrigger2Middle = value2;
                            m_MinValueTrigger1Released = minValueTrigger1Middle;
                            m_MaxValueTrigger1Middle = maxValueTrigger1Middle;
                            // Trigger 2 gets a band of ±10 around its middle reading, with one
                            // count between neighbouring bands. For 1400, the released maximum is
                            // 1389, the middle band 1390 to 1410 and the pressed minimum 1411.
                            m_MaxValueTrigger2Released = value2 - 10 - 1;
                            m_MinValueTrigger2Middle = value2 - 10;
                            m_MaxValueTrigger2Middle = value2 + 10;
                            m_MinValueTrigger2Pressed = value2 + 10 + 1;

                            ifPlausible = true;
                        }
                        else
                        {
                            PlausibilityFailed(sender, e, state);
                        }
                    }
                    else
                    {
                        PlausibilityFailed(sender, e, state);
                    }
                    break;

                case EnumProcess.PTrigger:
                    // chkMiddle chooses the rule. With a middle reading, the pressed limits build
                    // on it. Without one, the middle bands are placed between the released and
                    // pressed readings.
                    if (chkMiddle.Checked == true)
                    {
                        if ((value1 < m_ValueTrigger1Middle) && (value2 > m_ValueTrigger2Middle))
                        {
                            // From middle reading M and pressed reading P, the middle minimum is M
                            // minus 30% of (M - P), and the value stored as the pressed maximum is
                            // P plus 50%, leaving a 20% gap. Example: M 2600, P 2000 give 2420 and
                            // 2300, a gap of 120, which passes for both tool types.
                            uint minValueTrigger1Middle = Convert.ToUInt32(Math.Round(m_ValueTrigger1Middle - (m_ValueTrigger1Middle - value1) * 0.3, 0));
                            uint maxValueTrigger1Middle = Convert.ToUInt32(Math.Round(value1 + (m_ValueTrigger1Middle - value1) * 0.5, 0));
                            uint diffMinus = minValueTrigger1Middle - maxValueTrigger1Middle;                            

                            m_Log.Log($"Gap middle-pressed: {diffMinus}", LogLevelEnum.Debug);
                            if (((diffMinus >= 80) & (m_PistolToolType == false)) | ((diffMinus >= 40) & (m_PistolToolType == true)))
                            {
                                m_ValueTrigger1Pressed = value1;
                                m_ValueTrigger2Pressed = value2;
                                m_MinValueTrigger1Middle = minValueTrigger1Middle;
                                // Trigger 1's pressed band reaches 300 below its reading, and
                                // trigger 2's reaches 500 above its reading, because the triggers
                                // move in opposite directions.
                                m_MinValueTrigger1Pressed = value1 - 300;
                                m_MaxValueTrigger1Pressed = maxValueTrigger1Middle;
                                m_MaxValueTrigger2Pressed = value2 + 500;

                                ifPlausible = true;
                            }
                            else
                            {
                                PlausibilityFailed(sender, e, state);
                            }
                        }
                        else
                        {
                            PlausibilityFailed(sender, e, state);
                        }
                    }
                    else
                    {
                        // Trigger-value limits for the pressed-value of trigger 1.
                        if ((value1 < m_ValueTrigger1Released) && (value2 > m_ValueTrigger2Released))
                        {
                            // diff spans from the released maximum (released + 500) down to 300
                            // below the pressed reading. For released 3200 and pressed 2000 it is
                            // 3700 - 1700 = 2000, the travel plus 800.
                            uint diff = m_MaxValueTrigger1Released - (value1 - 300);

                            uint minValueTrigger1Released = 0;
                            uint maxValueTrigger1Middle = 0;
                            uint minValueTrigger1Middle = 0;
                            uint maxValueTrigger1Pressed = 0;
                            // Band edges are fractions of diff below the released maximum. Normal,
                            // diff 2000: 3140, 3040, 2640 and 2480, so the released-middle gap is
                            // 5% of diff (100) and the middle-pressed gap 8% (160). Pistol: 2900,
                            // 2800, 2520 and 2400, with gaps of 5% and 6%.
                            if (m_PistolToolType == true)
                            {
                                minValueTrigger1Released = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.4, 0));
                                maxValueTrigger1Middle = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.45, 0));
                                minValueTrigger1Middle = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.59, 0));
                                maxValueTrigger1Pressed = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.65, 0));
                            }
                            else
                            {
                                minValueTrigger1Released = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.28, 0));
                                maxValueTrigger1Middle = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.33, 0));
                                minValueTrigger1Middle = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.53, 0));
                                maxValueTrigger1Pressed = Convert.ToUInt32(Math.Round(m_MaxValueTrigger1Released - diff * 0.61, 0));
                            }

                            uint diffPlus = minValueTrigger1Released - maxValueTrigger1Middle;
                            uint diffMinus = minValueTrigger1Middle - maxValueTrigger1Pressed;

                            // Both gaps must reach 85 counts for normal tools (diff about 1700,
                            // travel about 900) or 65 for pistols (diff about 1300, travel about
                            // 500).
                            if (((diffPlus >= 85 && diffMinus >= 85) & (m_PistolToolType == false)) | ((diffPlus >= 65 && diffMinus >= 65) & (m_PistolToolType == true)))
                            {
                                m_ValueTrigger1Pressed = value1;
                                m_MinValueTrigger1Released = minValueTrigger1Released;
                                m_MaxValueTrigger1Middle = maxValueTrigger1Middle;
                                m_MinValueTrigger1Middle = minValueTrigger1Middle;
                                m_MaxValueTrigger1Pressed = maxValueTrigger1Pressed;
                                m_MinValueTrigger1Pressed = value1 - 300;

                                // Trigger-value limits for the pressed-value of trigger 2: Note, due to the formers min/max a value of 500 is the range.
                                var travelTrigger2 = value2 - m_ValueTrigger2Released;
                               
                                m_ValueTrigger2Pressed = value2;
                                // Trigger 2 has no middle reading on this path, so its middle
                                // point is set 40% of the way from released to pressed. Released
                                // 1000 and pressed 2000 give 1400, and the ±10 bands follow as in
                                // MTrigger.
                                m_ValueTrigger2Middle = Convert.ToUInt32(Math.Round(m_ValueTrigger2Released + travelTrigger2 * 0.4, 0));
                                m_MaxValueTrigger2Released = m_ValueTrigger2Middle - 10 - 1;
                                m_MinValueTrigger2Middle = m_ValueTrigger2Middle - 10;
                                m_MaxValueTrigger2Middle = m_ValueTrigger2Middle + 10;
                                m_MinValueTrigger2Pressed = m_ValueTrigger2Middle + 10 + 1;
                                m_MaxValueTrigger2Pressed = value2 + 500;

                                ifPlausible = true;
                            }
                            else
                            {
                                PlausibilityFailed(sender, e, state);
                            }
                        }
                        else
                        {
                            PlausibilityFailed(sender, e, state);
                        }
                    }

                    break;

                // Released window for button 1: normal tools between 2600 and 3000 exclusive,
                // pistols above 3200 with no upper bound. For example, 2800 passes and sets the
                // released maximum to 3300.
                case EnumProcess.RPushButton1:
                    // Trigger-value limits for the released-value of push button 1: Note, due to the formers min/max a value of 500 is the range.
                    if (((2600 < value1 && value1 < 3000) & (m_PistolToolType == false)) | ((value1 > 3200) & (m_PistolToolType == true)))
                    {
                        m_ValuePushB1Released = value1;
                        m_MaxValuePushB1Released = value1 + 500;

                        ifPlausible = true;
                    }
                    else
                    {
                        PlausibilityFailed(sender, e, state);
                    }
                    break;

                // A pressed button must read lower than when released. An equal or higher reading
                // fails before any difference is computed.
                case EnumProcess.PPushButton1:
                    // Trigger-value limits for the pressed-value of push button 1: Note, due to the formers min/max a value of 500 is the range.
                    if (m_ValuePushB1Released > value1)
                    {
                        uint diffPlus = m_ValuePushB1Released - value1;

                        m_Log.Log($"Difference released-pressed of push button 1: {diffPlus}", LogLevelEnum.Debug);

                        // Normal buttons need at least 500 counts of travel; pistols need 40.
                        if (((diffPlus >= 500) & (m_PistolToolType == false)) | ((diffPlus >= 40) & (m_PistolToolType == true)))
                        {
                            m_ValuePushB1Pressed = value1;
                            // The released minimum sits 70% of the travel below the released
                            // reading, and the pressed maximum 25% above the pressed reading,
                            // leaving 5% between them. Example: released 2800, pressed 2000,
                            // travel 800 give bands of 2240 to 3300 and 1500 to 2200.
                            m_MinValuePushB1Released = Convert.ToUInt32(Math.Round(m_ValuePushB1Released - (m_ValuePushB1Released - value1) * 0.7, 0));
                            m_MinValuePushB1Pressed = value1 - 500;
                            m_MaxValuePushB1Pressed = Convert.ToUInt32(Math.Round(value1 + (m_ValuePushB1Released - value1) * 0.25, 0));

                            ifPlausible = true;
                        }
                        else
                        {
                            PlausibilityFailed(sender, e, state);
                        }
                    }
                    else
                    {
                        PlausibilityFailed(sender, e, state);

                    }
                    break;

                case EnumProcess.RPushButton2:
                    // Trigger-value limits for the released-value of push button 2: Note, due to the formers min/max a value of 500 is the range.
                    if (((2600 < value2 && value2 < 3000) & (m_PistolToolType == false)) | ((value2 > 3200) & (m_PistolToolType == true)))
                    {
                        // Button 2's released window matches button 1's and is applied to value2,
                        // where RPushButton2 passes its mean.
                        m_ValuePushB2Released = value2;
                        m_MaxValuePushB2Released = value2 + 500;

                        ifPlausible = true;
                    }
                    else
                    {
                        PlausibilityFailed(sender, e, state);
                    }
                    break;

                case EnumProcess.PPushButton2:
                    // Trigger-value limits for the pressed-value of push button 2: Note, due to the formers min/max a value of 500 is the range.
                    if (m_ValuePushB2Released > value2)
                    {
                        // Uses the same travel thresholds and band fractions as button 1, applied
                        // to value2.
                        uint diffPlus = m_ValuePushB2Released - value2;
                        m_Log.Log($"Difference released-pressed of push button 2: {diffPlus}", LogLevelEnum.Debug);
                        if (((diffPlus >= 500) & (m_PistolToolType == false)) | ((diffPlus >= 40) & (m_PistolToolType == true)))
                        {
                            m_ValuePushB2Pressed = value2;
                            m_MinValuePushB2Released = Convert.ToUInt32(Math.Round(m_ValuePushB2Released - (m_ValuePushB2Released - value2) * 0.7, 0));
                            m_MinValuePushB2Pressed = value2 - 500;
                            m_MaxValuePushB2Pressed = Convert.ToUInt32(Math.Round(value2 + (m_ValuePushB2Released - value2) * 0.25, 0));

                            ifPlausible = true;
                        }
                        else
                        {
                            PlausibilityFailed(sender, e, state);

                        }
                    }
                    else
                    {
                        PlausibilityFailed(sender, e, state);

                    }
                    break;
            }

            return ifPlausible;
        }

        /// <summary>
        /// Every close path, including a completed write, sets the form's DialogResult to Cancel.
        /// </summary>
        private void FormTriggerCalibration_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            m_Log.Log("Calibration Exit");
        }

        /// <summary>
        /// Opens the last-saved values dialog with the blocks read at the start. On OK, its
        /// ButtonStateRead and SwitchLimitRead replace them, becoming the reference for the
        /// tool-change check and the template for the write. Any other result closes the
        /// calibration.
        /// </summary>
        private void btnLastSavedV_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Last Saved Values clicked.");

            using FormTriggerCalibrationValue lastCaliValue = new FormTriggerCalibrationValue(m_Log, m_TeldeviaInterface, m_ButtonStateRead, m_SwitchLimitRead);
            var result = lastCaliValue.ShowDialog();
            if (result == DialogResult.OK)
            {
                m_ButtonStateRead = lastCaliValue.ButtonStateRead;
                m_SwitchLimitRead = lastCaliValue.SwitchLimitRead;
            }
            else { CancelOrClose(); }
        }

        /// <summary>
        /// Reachable only while the type group is visible, that is for type 0 before
        /// BeginCalibration. Both radio states and colours are set explicitly, and the flag set
        /// last is what CheckPlausibility reads.
        /// </summary>
        private void rdoNormal_MouseClick(object sender, MouseEventArgs e)
        {
            m_Log.Log("The EldaTor type for Calibration: ...EA/ES... is chosen.");
            rdoNormal.Checked = true;
            rdoNormal.BackColor = Color.LightGreen;

            rdoPistol.Checked = false;
            rdoPistol.BackColor = SystemColors.ControlLightLight;

            Text = Resources.Calibration_of_Start_Switch___Buttons + " " + Resources._____EA_ES____Tool_;
            Update();
            m_PistolToolType = false;
        }

        /// <summary>
        /// Pistol counterpart of rdoNormal_MouseClick. It sets m_PistolToolType, which selects the
        /// looser pistol thresholds in every later plausibility check.
        /// </summary>
        private void rdoPistol_MouseClick(object sender, MouseEventArgs e)
        {
            m_Log.Log("The EldaTor type for Calibration: ...EP... is chosen.");
            rdoPistol.Checked = true;
            rdoPistol.BackColor = Color.LightGreen;

            rdoNormal.Checked = false;
            rdoNormal.BackColor = SystemColors.ControlLightLight;

            Text = Resources.Calibration_of_Start_Switch___Buttons + " " + Resources._____EP____Tool_;
            Update();
            m_PistolToolType = true;
        }

        /// <summary>
        /// Only changes visibility and colours. The choice takes effect when RTrigger and PTrigger
        /// read chkMiddle.Checked.
        /// </summary>
        private void chkMiddle_CheckedChanged(object sender, EventArgs e)
        {
            if (chkMiddle.Checked == true)
            {
                txtTrigger1Middle.Visible = true;
                txtTrigger2Middle.Visible = true;
                chkMiddle.ForeColor = SystemColors.ControlText;
                lblMiddle.ForeColor = SystemColors.ControlText;
            }
            else
            {
                txtTrigger1Middle.Visible = false;
                txtTrigger2Middle.Visible = false;
                chkMiddle.ForeColor = SystemColors.ControlDark;
                lblMiddle.ForeColor = SystemColors.ControlDark;
            }
        }
    }
}
