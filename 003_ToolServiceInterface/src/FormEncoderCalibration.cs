/*
 * Runs an encoder calibration on a servo device from a WinForms dialog. The user picks a material
 * number and enters a serial number, and Start drives a blocking state machine through these
 * steps: connect, load default parameters, fill the EEPROM, convert parameters, clear and check
 * errors, run MotId, read the calibration value, write it with the other fields, and verify by
 * read-back. At load, field definitions keyed by group and item are copied into flat KO
 * addressing, and one-register lists are built for the registers the steps read or poll. Every
 * step goes through the shared m_TeldeviaInterface, and m_CheckValue and m_WriteValue carry the
 * pre-write read, the values to write and the read-back between steps.
 */
using ZALLENIX.MelnoFen;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TransducerLib;
using TransducerLib.Models;
using ToolServiceInterface.Properties;

namespace ToolServiceInterface
{
    /// <summary>
    /// All device access runs synchronously on the UI thread. The form stays responsive only
    /// through Update() in SetStatus and Application.DoEvents between states, and the Thread.Sleep
    /// calls in the polling loops block it.
    /// </summary>
    public class FormEncoderCalibration : Form
    {
        #region "Constants Messages"

        private const string MessageBoxCaption = "Tool Service Interface";

        #endregion

        #region "Constants"

        /// <summary>
        /// One per working state, StateConnect through StateVerify, eleven in all. Each of them
        /// calls IncreaseProcessBar once, so a run that passes every step ends at 100%.
        /// </summary>
        private const int CALIBRATION_STEP_NUMBER = 11;
        /// <summary>
        /// Budget in ms for the load-defaults bit to clear. With SERVO_CHECK_INTERVAL at 500 this
        /// allows six polls after the write.
        /// </summary>
        private const int SERVO_SET_FLAG_TIMEOUT = 3000;
        /// <summary>
        /// Tested together with SDO_WARNING_MASK in the KO 50 status word by CheckServoErrors;
        /// either bit set counts as failure.
        /// </summary>
        private const int SDO_ERROR_MASK = 0x20000;
        private const int SDO_WARNING_MASK = 0x10000;
        /// <summary>
        /// Written into KO 48, not KO 50. It shares its bit value with SDO_WARNING_MASK but lives
        /// in a different register.
        /// </summary>
        private const int SDO_CLEAR_SERVO_ERRORS = 0x10000;
        /// <summary>
        /// Also written into KO 48; SetAndCheckServoFlag then waits for the device to clear the bit
        /// again.
        /// </summary>
        private const int SDO_LOAD_DEFAULT_PARAMETERS_RAM = 0x8000000;
        /// <summary>
        /// Tested in KO 50 by DoMotId. While this bit is set, or while the whole status word is
        /// zero, MotId counts as still running.
        /// </summary>
        private const int SDO_MOT_ID_MASK = 0x8000000;
        /// <summary>
        /// These KO numbers are flat addresses as produced by ConvertGroupAndItemToKoNo. For
        /// example, 50 is group 4, item 3 ((3 &lt;&lt; 4) | 2), and 163 is group 11, item 4 ((10
        /// &lt;&lt; 4) | 3).
        /// </summary>
        private const int SERVO_KO_STATUS = 50;
        private const int SERVO_KO_MOT_ID = 26;
        private const int SERVO_KO_CALIBRATION_VALUE = 163;
        private const int SERVO_KO_SAVE_PARAM_REG = 48;
        private const int SERVO_KO_ERROR_WORD_1 = 112;
        private const int SERVO_KO_ERROR_WORD_2 = 113;
        /// <summary>
        /// Value written to KO 26 to start MotId.
        /// </summary>
        private const int SERVO_START_MOT_ID = 1;
        /// <summary>
        /// Sleep between polls in SetAndCheckServoFlag and DoMotId, and also the amount taken off
        /// their budget per poll. Only the sleeps are counted, not the time the reads take.
        /// </summary>
        private const int SERVO_CHECK_INTERVAL = 500;
        /// <summary>
        /// MotId budget: 90000 / 500 allows up to 180 polls of KO 50.
        /// </summary>
        private const int SERVO_WAIT_TIME = 90000;
        /// <summary>
        /// With one 500 ms interval, the clear-errors bit gets exactly one poll after the write. If
        /// that poll still sees the bit, one sleep follows and the method returns false.
        /// </summary>
        private const int CLEAR_SERVO_ERRORS_TIMEOUT = 500;
        /// <summary>
        /// Number of bytes filled with 0xFF and written to the encoder chip starting at address 0.
        /// </summary>
        private const int EEPROM_INIT_SIZE = 4096;

        #endregion

        #region "Variables"

        /// <summary>
        /// Default back colour of grpState, captured at load so that StatusWait can restore it
        /// after a red or yellow status.
        /// </summary>
        private Color m_GrpStateBackColor;
        private readonly LogBuch m_Log;
        private readonly ZallenixPdClient m_ApiClient;
        /// <summary>
        /// Fills the material number combo at load. When this is null, the combo items are left as
        /// they are.
        /// </summary>
        private readonly ICollection<MaterialDataset> m_MaterialDataset;
        /// <summary>
        /// Set by CheckIfMatNoInDb with the full material list returned by the API.
        /// </summary>
        private ICollection<MaterialDataset> m_MaterialDatasetAll;
        /// <summary>
        /// Entries at indexes 4 and 5 hold the field numbers that ShowIdentNrAndSerialNr uses to
        /// find the ident and serial number.
        /// </summary>
        private readonly List<int> m_SpecialFunctionFieldList;
        /// <summary>
        /// Values read before the form opened. They supply the displayed ident and serial number
        /// and the key 6102 value kept on rewrite.
        /// </summary>
        private readonly Dictionary<int, ToolMemoryField> m_OriginalValue;
        private string m_TargetSerialNr;
        private string m_TargetIdentNr;
        /// <summary>
        /// Stays null until GetOriginalManufacturingDate finds key 6102. The value is written back
        /// as read.
        /// </summary>
        private object m_ManufacturingDate;
        /// <summary>
        /// Steps completed in the current run; reset at the start of EncoderCalibration.
        /// </summary>
        private int m_Progress;
        /// <summary>
        /// Bit-to-text table for the 64-bit servo error word, filled by InitServoErrors at load.
        /// </summary>
        private readonly List<ServoError> m_ServoErrors = new List<ServoError>();
        /// <summary>
        /// Current step of the state machine. btnCancel_Click also reads it to decide whether to
        /// ask before closing.
        /// </summary>
        private EnumState m_CalibrationState = EnumState.StateConnect;
        /// <summary>
        /// Field definitions as passed in, addressed by group and item. They drive the full read,
        /// the write and the verify of the device fields.
        /// </summary>
        private readonly List<DataFieldDefinition> m_Definitions;
        /// <summary>
        /// Values written by ApplyCalibrationValue; VerifyValues compares them with m_CheckValue.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_WriteValue = new Dictionary<int, ToolMemoryField>();
        /// <summary>
        /// Holds the pre-write read taken in ApplyCalibrationValue, then the read-back from
        /// ReadParameters, which overwrites it.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_CheckValue = new Dictionary<int, ToolMemoryField>();
        /// <summary>
        /// Copies of m_Definitions whose MemoryAddress and ValueID are replaced by KO numbers;
        /// built in ProcessGroupAndItemToKoNo.
        /// </summary>
        private List<DataFieldDefinition> m_DefinitionsConvertToKoNo = new List<DataFieldDefinition>();
        /// <summary>
        /// Subset of the converted definitions with KO 480 or below, read and written back by
        /// ConvertParameters.
        /// </summary>
        private readonly List<DataFieldDefinition> m_DefinitionsConvertToKoNoTill480 = new List<DataFieldDefinition>();
        /// <summary>
        /// One-register definition lists. ReadMemory and WriteMemory take lists, so each register
        /// polled or written alone gets its own list.
        /// </summary>
        private readonly List<DataFieldDefinition> m_KoNo26Definition = new List<DataFieldDefinition>();
        private readonly List<DataFieldDefinition> m_KoNo48Definition = new List<DataFieldDefinition>();
        private readonly List<DataFieldDefinition> m_KoNo50Definition = new List<DataFieldDefinition>();
        private readonly List<DataFieldDefinition> m_KoNo163Definition = new List<DataFieldDefinition>();
        private readonly List<DataFieldDefinition> m_KoNo112And113Definitions = new List<DataFieldDefinition>();
        /// <summary>
        /// Single encoder-chip block definition, created on first use by
        /// CreateEncoderEepromDefinition.
        /// </summary>
        private readonly List<DataFieldDefinition> m_EncoderEepromDefinition = new List<DataFieldDefinition>();
        /// <summary>
        /// Replaced by a fresh source at the start of each device helper; only its token is handed
        /// to ReadMemory and WriteMemory.
        /// </summary>
        private CancellationTokenSource m_AsyncExecCancelSource;
        private readonly ILogger m_LogWrapper;

        /// <summary>
        /// Not readonly because Connect replaces the instance passed to the constructor with a new
        /// one built from the saved host and port.
        /// </summary>
        private TeldeviaToolMemoryAccess m_TeldeviaInterface;

        #endregion

        #region "Controls"

        /// <summary>
        /// Its text is passed to ApplyCalibrationValue as the serial number for key 6101.
        /// </summary>
        internal TextBox txtSerialNoMotorCali;
        private Label lblSerialNoMotorCali;
        /// <summary>
        /// Read-only; shows the value read from KO 163 as soon as the read succeeds.
        /// </summary>
        internal TextBox txtNewCalibrationValue;
        private Label lblNewCalibrationValue;
        private Button btnCancel;
        private Label lbDefaultValueFromDB;
        /// <summary>
        /// Its text is the material number used for every default-value lookup in the API.
        /// </summary>
        internal ComboBox CmbDefaultValueMaterialNo;
        /// <summary>
        /// Its back colour signals the status set by SetStatus: sea green for ok, red for error,
        /// yellow for warning, the original colour while waiting.
        /// </summary>
        private GroupBox grpState;
        internal TextBox txtCalibrationState;
        internal ProgressBar prgProgressbarCalibration;
        internal TextBox txtProcent;
        private Button btnStart;
        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// Stores the collaborators only; no device or API traffic happens until Load and Start.
        /// sourceRead is an in parameter, which for a reference type only stops the parameter from
        /// being reassigned, so the dictionary itself is kept by reference.
        /// </summary>
        public FormEncoderCalibration(ZallenixPdClient apiClient, LogBuch log, TeldeviaToolMemoryAccess reader, ICollection<MaterialDataset> materialDatasets, in Dictionary<int, ToolMemoryField> sourceRead, List<int> specialSettingsList, List<DataFieldDefinition> definitions, ILogger logWrapper)
        {
            InitializeComponent();
            m_Log = log;
            m_ApiClient = apiClient;
            m_MaterialDataset = materialDatasets;
            m_OriginalValue = sourceRead;
            m_SpecialFunctionFieldList = specialSettingsList;
            m_Definitions = definitions;
            m_LogWrapper = logWrapper;
            // Kept until Connect replaces it, so CloseConnection acts on this instance if the form
            // closes before any run.
            m_TeldeviaInterface = reader;
        }

        #region " Form Event "

        /// <summary>
        /// Prepares the display and the definition lists. The order matters because the special
        /// lists are searched in the converted list.
        /// </summary>
        void FormEncoderCalibration_Load(object sender, EventArgs e)
        {
            m_GrpStateBackColor = grpState.BackColor;

            ShowIdentNrAndSerialNr();
            txtProcent.Text = @"0%";
            txtCalibrationState.Text = Resources.Wait_for_starting___;


            // CreateSpecialKoNoDefinitions looks up KO 48, 50 and 163 in the converted list, so
            // this call must come first.
            ProcessGroupAndItemToKoNo();
            CreateSpecialKoNoDefinitions();
            // Called once per form; each call appends another 64 entries.
            InitServoErrors();
        }

        #endregion

        #region "Functions"

        /// <summary>
        /// Copies every definition into a new object, so the caller's list keeps its group and item
        /// addressing, and then rewrites the copies to flat KO addressing.
        /// </summary>
        private void ProcessGroupAndItemToKoNo()
        {
            m_DefinitionsConvertToKoNo = new List<DataFieldDefinition>(m_Definitions.ConvertAll(e => new DataFieldDefinition
            {
                ValueID = e.ValueID,
                ValueName = e.ValueName,
                GroupNr = e.GroupNr,
                ItemNr = e.ItemNr,
                Chip = e.Chip,
                DataType = e.DataType,
                DataLength = e.DataLength,
                MemoryAddress = e.MemoryAddress,
                ValidationRegEx = e.ValidationRegEx,
                UserLevel = e.UserLevel,
                KeepInRepairMode = e.KeepInRepairMode,
                CopyToNew = e.CopyToNew
            }));

            foreach (DataFieldDefinition def in m_DefinitionsConvertToKoNo)
            {
                // A missing group or item becomes 0 here before the conversion.
                var group = (uint)def.GroupNr.GetValueOrDefault();
                var item = (uint)def.ItemNr.GetValueOrDefault();

                def.MemoryAddress = ConvertGroupAndItemToKoNo(group, item);
                // ValueID and MemoryAddress both become the KO number, matching the shape of the
                // definitions built in CreateSpecialKoNoDefinitions.
                def.ValueID = def.MemoryAddress;
                // Group, item and chip are cleared, leaving MemoryAddress as the definition's only
                // address.
                def.GroupNr = null;
                def.ItemNr = null;
                def.Chip = null;
            }
        }
        /// <summary>
        /// Packs group and item into one number: (group − 1) shifted left by 4, OR (item − 1) in
        /// the low four bits. For example, group 11, item 4 gives (10 &lt;&lt; 4) | 3 = 163, and
        /// group 4, item 1 gives 48. The result is unique only for items 1 to 16, because OR is
        /// used rather than addition.
        /// </summary>
        private int ConvertGroupAndItemToKoNo(uint group, uint item)
        {
            return (int)((group - 1) << 4 | (item - 1));
        }

        /// <summary>
        /// KO 26, 112 and 113 are always synthesized as 4-byte Int32 definitions. KO 48 and 163
        /// come only from the converted definitions, so their lists stay empty if no definition has
        /// that address. KO 50 comes from the definitions, or is synthesized when none matches.
        /// </summary>
        private void CreateSpecialKoNoDefinitions()
        {
            var koNo26 = new DataFieldDefinition
            {
                MemoryAddress = SERVO_KO_MOT_ID,
                ValueName = @"servo KO MOT ID",
                ValueID = SERVO_KO_MOT_ID,
                DataLength = 4,
                DataType = TrdMemoryDataType.Int32,
                Chip = null
            };

            m_KoNo26Definition.Add(koNo26);

            foreach (var item in m_DefinitionsConvertToKoNo)
            {
                // Stops at the first match, so each of these lists holds at most one entry.
                if (item.MemoryAddress == SERVO_KO_SAVE_PARAM_REG)
                {
                    m_KoNo48Definition.Add(item);
                    break;
                }
            }

            foreach (var item in m_DefinitionsConvertToKoNo)
            {
                if (item.MemoryAddress == SERVO_KO_STATUS)
                {
                    m_KoNo50Definition.Add(item);
                    break;
                }
            }

            if (m_KoNo50Definition.Count == 0)
            {
                var koNo50 = new DataFieldDefinition
                {
                    MemoryAddress = SERVO_KO_STATUS,
                    ValueName = @"servo KO status",
                    ValueID = SERVO_KO_STATUS,
                    DataLength = 4,
                    DataType = TrdMemoryDataType.Int32,
                    Chip = null
                };

                m_KoNo50Definition.Add(koNo50);
            }

            var koNo112 = new DataFieldDefinition
            {
                MemoryAddress = SERVO_KO_ERROR_WORD_1,
                ValueName = @"servo KO error word 1",
                ValueID = SERVO_KO_ERROR_WORD_1,
                DataLength = 4,
                DataType = TrdMemoryDataType.Int32,
                Chip = null
            };

            m_KoNo112And113Definitions.Add(koNo112);

            var koNo113 = new DataFieldDefinition
            {
                MemoryAddress = SERVO_KO_ERROR_WORD_2,
                ValueName = @"servo KO error word 2",
                ValueID = SERVO_KO_ERROR_WORD_2,
                DataLength = 4,
                DataType = TrdMemoryDataType.Int32,
                Chip = null
            };

            m_KoNo112And113Definitions.Add(koNo113);

            foreach (var item in m_DefinitionsConvertToKoNo)
            {
                if (item.MemoryAddress == SERVO_KO_CALIBRATION_VALUE)
                {
                    m_KoNo163Definition.Add(item);
                    break;
                }
            }

            foreach (var item in m_DefinitionsConvertToKoNo)
            {
                // The bound is inclusive, so a definition at exactly 480 is read and written by
                // ConvertParameters.
                if (item.MemoryAddress <= 480)
                {
                    m_DefinitionsConvertToKoNoTill480.Add(item);
                }
            }
        }

        /// <summary>
        /// Only the first call creates the block. Later calls with another address or length leave
        /// the existing definition unchanged.
        /// </summary>
        private void CreateEncoderEepromDefinition(int address, int len)
        {
            if (m_EncoderEepromDefinition.Count == 0)
            {
                var encodeEeprom = new DataFieldDefinition
                {
                    Chip = @"encoder",
                    MemoryAddress = address,
                    DataLength = len
                };

                m_EncoderEepromDefinition.Add(encodeEeprom);
            }
        }

        /// <summary>
        /// Linear scan for key 6102. If the key is absent, m_ManufacturingDate keeps whatever it
        /// held, which is null on first use.
        /// </summary>
        private void GetOriginalManufacturingDate()
        {
            foreach (var item in m_OriginalValue)
            {
                if (item.Key == 6102)
                {
                    m_ManufacturingDate = item.Value.Value;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the material combo from the datasets, then sets the combo text and the serial box
        /// from the original values whose keys match list entries 4 and 5.
        /// </summary>
        private void ShowIdentNrAndSerialNr()
        {
            if (m_MaterialDataset != null)
            {
                CmbDefaultValueMaterialNo.Items.Clear();
                foreach (var item in m_MaterialDataset)
                {
                    CmbDefaultValueMaterialNo.Items.Add(item.MatNo);

                }
            }

            foreach (var entry in m_OriginalValue)
            {
                // The check runs once for each original entry; a zero field number at either index
                // skips both lookups.
                if (m_SpecialFunctionFieldList.Count != 0)
                {
                    if (m_SpecialFunctionFieldList[4] != 0 && m_SpecialFunctionFieldList[5] != 0)
                    {
                        GetIdentNrAndSerialNrFromMotor(entry, m_SpecialFunctionFieldList[4], m_SpecialFunctionFieldList[5]);
                    }
                }
            }
        }

        /// <summary>
        /// Called once per original entry, so the control text ends up with the value of the
        /// matching key, if one exists.
        /// </summary>
        private void GetIdentNrAndSerialNrFromMotor(KeyValuePair<int, ToolMemoryField> value, int? fieldNrOfIdentNr,
            int? fieldNrOfSerialNr)
        {
            if (value.Key == fieldNrOfIdentNr)
            {
                CmbDefaultValueMaterialNo.Text = value.Value.Value?.ToString();
            }

            if (value.Key == fieldNrOfSerialNr)
            {
                txtSerialNoMotorCali.Text = value.Value.Value?.ToString();
            }
        }

        /// <summary>
        /// Creating the access object is the connection attempt. Any exception from it is logged,
        /// shown in a dialog and turned into false.
        /// </summary>
        private bool Connect()
        {
            var ret = false;
            try
            {
                // Host and port come from the saved settings, the same values that
                // EncoderCalibration shows in its status text.
                m_TeldeviaInterface = new TeldeviaToolMemoryAccess(
                    m_LogWrapper,
                    host: Settings.Default.LastUsedHost,
                    port: Settings.Default.LastUsedPortNumber);
                ret = true;
            }
            catch (Exception ex)
            {
                m_Log.Log(ex);
                MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        /// <summary>
        /// Sets the load-defaults bit in KO 48 and waits up to 3000 ms for the device to clear it.
        /// </summary>
        private bool LoadDefaultParameters()
        {
            return SetAndCheckServoFlag(SDO_LOAD_DEFAULT_PARAMETERS_RAM, SERVO_SET_FLAG_TIMEOUT);
        }

        /// <summary>
        /// Read-modify-write of KO 48: reads the word, ORs in flag, writes it back, then polls
        /// until the bit is clear. With timeout 3000, each poll that still sees the bit sleeps 500
        /// ms and subtracts 500; after six such polls the budget is 0 and the result is false. The
        /// first poll that sees the bit clear returns true. A null value or an empty read at any
        /// point also gives false.
        /// </summary>
        private bool SetAndCheckServoFlag(uint flag, int timeout)
        {
            var ret = false;
            var retryTimeoutMs = timeout;
            // Progress sink required by the interface; its reports are ignored.
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;
            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_KoNo48Definition, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                if (fieldDictionary.First().Value.Value == null)
                {
                    m_Log.Log($"Servo read error request failed", LogLevelEnum.Error);
                    return false;
                }

                m_Log.Log($"Set flag 0x{flag:X8}", LogLevelEnum.Info);

                // The whole word as read is kept, so other bits already set in KO 48 are written
                // back unchanged.
                var value = Convert.ToUInt32(fieldDictionary.First().Value.Value);
                value |= flag;

                // New ToolMemoryField objects are built, so changing the value to write does not
                // alter the fields just read.
                var writeDictionary = fieldDictionary.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));

                // Only the first entry changes, since the KO 48 list holds at most one definition.
                writeDictionary.First().Value.Value = value;
                m_TeldeviaInterface.WriteMemory(m_KoNo48Definition, writeDictionary, ct, progress);

                do
                {
                    fieldDictionary = m_TeldeviaInterface.ReadMemory(m_KoNo48Definition, ct, progress);

                    if (fieldDictionary.Count != 0)
                    {
                        if (fieldDictionary.First().Value.Value == null)
                        {
                            m_Log.Log($"Poll flag failed  0x{flag:X8}", LogLevelEnum.Error);
                            // Setting the budget to 0 ends the loop with ret still false.
                            retryTimeoutMs = 0;
                        }
                        else
                        {
                            value = Convert.ToUInt32(fieldDictionary.First().Value.Value);
                            // While the bit is still set, the request is treated as pending.
                            if ((value & flag) != 0)
                            {
                                Thread.Sleep(SERVO_CHECK_INTERVAL);
                                retryTimeoutMs -= SERVO_CHECK_INTERVAL;
                            }
                            else
                            {
                                m_Log.Log($"Flag not set 0x{flag:X8}", LogLevelEnum.Info);
                                retryTimeoutMs = 0;
                                ret = true;
                            }
                        }
                    }
                    else
                    {
                        m_Log.Log($"Poll flag failed  0x{flag:X8}", LogLevelEnum.Error);
                        retryTimeoutMs = 0;
                    }

                } while (retryTimeoutMs > 0);
            }
            else
            {
                m_Log.Log($"Servo read error request failed", LogLevelEnum.Error);
            }

            return ret;
        }

        /// <summary>
        /// Reads the encoder block first and fails if that read returns nothing. It then writes
        /// 4096 bytes of 0xFF in place of the first value, reusing the keys from the read. True
        /// means the write call returned; the data is not checked.
        /// </summary>
        private bool InitEepromFirstReadAndWrite()
        {
            var ret = false;
            var content = new byte[EEPROM_INIT_SIZE];
            for (var i = 0; i < content.Length; i++)
            {
                content[i] = 0xFF;
            }

            CreateEncoderEepromDefinition(0, content.Length);
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_EncoderEepromDefinition, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                if (fieldDictionary.First().Value.Value == null)
                {
                    m_Log.Log($"Read EEPROM request failed", LogLevelEnum.Error);
                    return false;
                }

                var writeDictionary = fieldDictionary.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));

                writeDictionary.First().Value.Value = content;
                m_TeldeviaInterface.WriteMemory(m_EncoderEepromDefinition, writeDictionary, ct, progress);
                ret = true;
            }
            else
            {
                m_Log.Log($"Read EEPROM request failed", LogLevelEnum.Error);
            }

            return ret;
        }
        /// <summary>
        /// Writes the 0xFF block under key 0, then reads it back. Success needs only a non-null
        /// first value from the read; the bytes themselves are not compared.
        /// </summary>
        private bool InitEepromFirstWriteAndRead()
        {
            var ret = false;
            var content = new byte[EEPROM_INIT_SIZE];
            for (var i = 0; i < content.Length; i++)
            {
                content[i] = 0xFF;
            }
            CreateEncoderEepromDefinition(0, content.Length);
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var writeDictionary = new Dictionary<int, ToolMemoryField> { { 0, new ToolMemoryField(content, "") } };

            m_TeldeviaInterface.WriteMemory(m_EncoderEepromDefinition, writeDictionary, ct, progress);

            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_EncoderEepromDefinition, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                if (fieldDictionary.First().Value.Value == null)
                {
                    m_Log.Log($"Read EEPROM request failed", LogLevelEnum.Error);
                    return false;
                }

                ret = true;
            }
            else
            {
                m_Log.Log($"Read EEPROM request failed", LogLevelEnum.Error);
            }

            return ret;
        }

        /// <summary>
        /// Writes 4096 bytes of 0xFF to the encoder chip from address 0, under key 0 with an empty
        /// value name. It returns true whenever WriteMemory returns without throwing, since no
        /// read-back follows. The StateInitEeprom step uses it.
        /// </summary>
        private bool InitEeprom()
        {
            var ret = false;
            var content = new byte[EEPROM_INIT_SIZE];
            for (var i = 0; i < content.Length; i++)
            {
                content[i] = 0xFF;
            }

            CreateEncoderEepromDefinition(0, content.Length);
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var writeDictionary = new Dictionary<int, ToolMemoryField> { { 0, new ToolMemoryField(content, "") } };

            m_TeldeviaInterface.WriteMemory(m_EncoderEepromDefinition, writeDictionary, ct, progress);
            ret = true;

            return ret;
        }

        /// <summary>
        /// Loads the database defaults for the selected material, reads every KO up to 480,
        /// replaces each read value whose KO matches a default, and writes the whole set back.
        /// Fields without a matching default are written back as read.
        /// </summary>
        private bool ConvertParameters()
        {
            var ret = false;
            // Blocking .Result on the UI thread. An API failure surfaces as an AggregateException,
            // which the catch in EncoderCalibration turns into the retry prompt.
            var defaultValue = m_ApiClient.DefaultDataValueAsync(Environment.UserName, CmbDefaultValueMaterialNo.Text.Trim()).Result;

            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_DefinitionsConvertToKoNoTill480, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                var writeDictionary = fieldDictionary.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));

                foreach (var entry in writeDictionary)
                {
                    foreach (var item in defaultValue)
                    {
                        // Default ValueIDs are decimal group-and-item numbers: the last two digits
                        // are the item and the rest is the group. For example, 1104 splits into
                        // group 11, item 4 and converts to KO (10 << 4) | 3 = 163. IDs with fewer
                        // than three digits cannot hold both parts and are skipped.
                        var valueIdText = item.ValueID.ToString();

                        if (valueIdText.Length < 3)
                            continue;

                        var itemNr = Convert.ToUInt16(valueIdText.Substring(valueIdText.Length - 2));
                        var group = Convert.ToUInt16(valueIdText.Substring(0, valueIdText.Length - 2));
                        var koNo = ConvertGroupAndItemToKoNo(group, itemNr);

                        if (koNo != entry.Key)
                            continue;

                        // An empty default leaves the read value in place and is only logged.
                        if (item.DefaultValue.Trim() != "")
                        {
                            // Every matched default is converted to UInt32, whatever the data type
                            // of the field.
                            entry.Value.Value = Convert.ToUInt32(item.DefaultValue.Trim());
                        }
                        else
                        {
                            m_Log.Log($"{item.ValueID}: default value from DB is {item.DefaultValue}", LogLevelEnum.Info);
                        }
                    }
                }

                // Writes back every field that was read, changed or not.
                m_TeldeviaInterface.WriteMemory(m_DefinitionsConvertToKoNoTill480, writeDictionary, ct, progress);
                ret = true;
            }
            else
            {
                m_Log.Log($"Read servo request failed", LogLevelEnum.Error);
            }

            return ret;
        }

        /// <summary>
        /// Sets the clear-errors bit in KO 48 with a 500 ms budget, so a single poll decides the
        /// result.
        /// </summary>
        private bool ClearServoErrors()
        {
            return SetAndCheckServoFlag(SDO_CLEAR_SERVO_ERRORS, CLEAR_SERVO_ERRORS_TIMEOUT);
        }

        /// <summary>
        /// Reads KO 50 and returns true only when both the error bit and the warning bit are clear.
        /// A failed read also returns false, which the calling states treat like a servo error.
        /// </summary>
        private bool CheckServoErrors()
        {
            var ret = false;
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_KoNo50Definition, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                if (fieldDictionary.First().Value.Value == null)
                {
                    m_Log.Log($"Servo read error request failed", LogLevelEnum.Error);
                    return false;
                }

                var value = Convert.ToUInt32(fieldDictionary.First().Value.Value);
                if ((value & SDO_ERROR_MASK) != 0 || (value & SDO_WARNING_MASK) != 0)
                {
                    m_Log.Log($"Servo has error / warning", LogLevelEnum.Error);
                }
                else
                {
                    m_Log.Log($"No servo errors / warnings", LogLevelEnum.Info);
                    ret = true;
                }
            }
            else
            {
                m_Log.Log($"Servo read error request failed", LogLevelEnum.Error);
            }

            return ret;
        }

        /// <summary>
        /// Each entry pairs one bit of the combined error word with a four-digit code and a text
        /// for the log and the status line.
        /// </summary>
        private void AddServoError(ulong error, uint number, string text)
        {
            var servoError = new ServoError
            {
                Error = error,
                Number = number,
                Text = text
            };

            m_ServoErrors.Add(servoError);
        }

        /// <summary>
        /// One entry per bit, from 0x1 up to 0x8000000000000000, 64 in all. GetServoErrors walks
        /// them in this order, which is also the order of the text it builds.
        /// </summary>
        public void InitServoErrors()
        {
            AddServoError(0x0000000001, 0x2110, @"Motor temperature low");
            AddServoError(0x0000000002, 0x2100, @"Motor temperature high");
            AddServoError(0x0000000004, 0x2010, @"Power stage temperature high");
            AddServoError(0x0000000008, 0x2000, @"Power stage temperature low");
            AddServoError(0x0000000010, 0x4510, @"BISS encoder");
            AddServoError(0x0000000020, 0x4010, @"Angle not plausible");
            AddServoError(0x0000000040, 0x4000, @"Internal angle error");
            AddServoError(0x0000000080, 0x4500, @"Error resolver");
            AddServoError(0x0000000100, 0x3400, @"Error 4.5V");
            AddServoError(0x0000000200, 0x3100, @"Error 12V");
            AddServoError(0x0000000400, 0x3010, @"24V to low");
            AddServoError(0x0000000800, 0x3000, @"24V too high");
            AddServoError(0x0000001000, 0x3610, @"Offset current");
            AddServoError(0x0000002000, 0x3600, @"Overcurrent power stage");
            AddServoError(0x0000004000, 0x3510, @"Power stage voltage too low");
            AddServoError(0x0000008000, 0x3500, @"Power stage voltage too high");
            AddServoError(0x0000010000, 0x3210, @"48V nok");
            AddServoError(0x0000020000, 0x0000, @"Battery voltage low");
            AddServoError(0x0000040000, 0x2600, @"Motor I2T 100%");
            AddServoError(0x0000080000, 0x2500, @"Servo I2T 100%");
            AddServoError(0x0000100000, 0x2210, @"Temperature too low");
            AddServoError(0x0000200000, 0x2200, @"Temperature too high");
            AddServoError(0x0000400000, 0x3300, @"Voltage too low");
            AddServoError(0x0000800000, 0x3310, @"Error DRV8301");
            AddServoError(0x0001000000, 0x2620, @"Motor I2T 80%");
            AddServoError(0x0002000000, 0x2520, @"Servo I2T 80%");
            AddServoError(0x0004000000, 0x2120, @"Temperature 10°C below max");
            AddServoError(0x0008000000, 0x2020, @"Power stage temperature too high");
            AddServoError(0x0010000000, 0x4200, @"0x4200");
            AddServoError(0x0020000000, 0x0000, @"---");
            AddServoError(0x0040000000, 0x3700, @"Error isolation");
            AddServoError(0x0080000000, 0x4900, @"IP shutoff");
            AddServoError(0x0100000000, 0x0000, @"---");
            AddServoError(0x0200000000, 0x4800, @"Power supply not ready");
            AddServoError(0x0400000000, 0x4100, @"Timeout quickstop");
            AddServoError(0x0800000000, 0x4720, @"Power stage voltage low");
            AddServoError(0x1000000000, 0x4710, @"Power stage voltage low");
            AddServoError(0x2000000000, 0x4700, @"STO not plausible");
            AddServoError(0x4000000000, 0x3650, @"Motor cable broken");
            AddServoError(0x8000000000, 0x4550, @"Error MOTID");
            AddServoError(0x10000000000, 0x1310, @"SSIO timeout");
            AddServoError(0x20000000000, 0x1300, @"Error ssio");
            AddServoError(0x40000000000, 0x4600, @"Start signal wrong");
            AddServoError(0x80000000000, 0x0000, @"");
            AddServoError(0x100000000000, 0x3120, @"5V too low");
            AddServoError(0x200000000000, 0x3130, @"5V too high");
            AddServoError(0x400000000000, 0x3800, @"Short circuit power supply");
            AddServoError(0x800000000000, 0x3910, @"48V too low");
            AddServoError(0x1000000000000, 0x3900, @"48V too high");
            AddServoError(0x2000000000000, 0x3250, @"48V error");
            AddServoError(0x4000000000000, 0x3260, @"Short circuit 48V");
            AddServoError(0x8000000000000, 0x3270, @"Short circuit 380V");
            AddServoError(0x10000000000000, 0x1220, @"Timeout node guard");
            AddServoError(0x20000000000000, 0x1210, @"CAN node number error");
            AddServoError(0x40000000000000, 0x1200, @"CAN communication error");
            AddServoError(0x80000000000000, 0x1500, @"RS232 error");
            AddServoError(0x100000000000000, 0x1110, @"0x1110");
            AddServoError(0x200000000000000, 0x1100, @"0x1100");
            AddServoError(0x400000000000000, 0x1050, @"Unknown device type");
            AddServoError(0x800000000000000, 0x1040, @"Calc error");
            AddServoError(0x1000000000000000, 0x1030, @"State machine error");
            AddServoError(0x2000000000000000, 0x1020, @"Stack overflow");
            AddServoError(0x4000000000000000, 0x1010, @"CRC error");
            AddServoError(0x8000000000000000, 0x1000, @"Init error");
        }

        /// <summary>
        /// Reads KO 112 and 113 and combines them into one 64-bit word, 112 as the low 32 bits and
        /// 113 as the high 32. It appends the code and text of each set bit to errorString,
        /// separated by " / ". For example, word 1 = 0x22 and word 2 = 0 give "0x2100 - Motor
        /// temperature high / 0x4010 - Angle not plausible". It returns false only when the read
        /// fails.
        /// </summary>
        private bool GetServoErrors(ref string errorString)
        {
            var ret = false;
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_KoNo112And113Definitions, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                if (fieldDictionary.First().Value.Value == null)
                {
                    m_Log.Log($"Servo read error request failed", LogLevelEnum.Error);
                    return false;
                }

                ret = true;
                ulong errorWord1 = 0;
                ulong errorWord2 = 0;

                foreach (var entry in fieldDictionary)
                {
                    if (entry.Key == SERVO_KO_ERROR_WORD_1)
                    {
                        errorWord1 = Convert.ToUInt64(entry.Value.Value);
                    }

                    if (entry.Key == SERVO_KO_ERROR_WORD_2)
                    {
                        errorWord2 = Convert.ToUInt64(entry.Value.Value);
                    }
                }

                var errorWord = errorWord1;
                errorWord |= (errorWord2 << 32);

                for (var i = 0; i < m_ServoErrors.Count(); i++)
                {
                    // An entry matches when all of its bits are set in the word; each entry holds
                    // one bit, so this is a single-bit test.
                    if ((m_ServoErrors[i].Error & errorWord) == m_ServoErrors[i].Error)
                    {
                        m_Log.Log($"Servo error [0x{m_ServoErrors[i].Number:X4}] - {m_ServoErrors[i].Text}", LogLevelEnum.Error);
                        errorString += $"{(errorString == "" ? "" : " / ")}0x{m_ServoErrors[i].Number:X4} - {m_ServoErrors[i].Text}";
                    }
                }
            }
            else
            {
                m_Log.Log($"Servo read error request failed", LogLevelEnum.Error);
            }

            return ret;
        }

        /// <summary>
        /// Writes 1 to KO 26 to start MotId, then polls the KO 50 status word every 500 ms for up
        /// to 90000 ms. A zero status or a set 0x8000000 bit counts as still running, and any other
        /// value ends the wait with success. A failed read ends it with false.
        /// </summary>
        private bool DoMotId()
        {
            var ret = false;
            var retryTimeoutMs = SERVO_WAIT_TIME;
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_KoNo26Definition, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                if (fieldDictionary.First().Value.Value == null)
                {
                    m_Log.Log($"MotId request failed", LogLevelEnum.Error);
                    return false;
                }

                var writeDictionary = fieldDictionary.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));

                writeDictionary.First().Value.Value = SERVO_START_MOT_ID;
                m_TeldeviaInterface.WriteMemory(m_KoNo26Definition, writeDictionary, ct, progress);

                m_Log.Log($"Check MotId ready flag", LogLevelEnum.Info);

                do
                {
                    // Polls the status register KO 50, not KO 26, which was the one written.
                    fieldDictionary = m_TeldeviaInterface.ReadMemory(m_KoNo50Definition, ct, progress);

                    if (fieldDictionary.Count != 0)
                    {
                        if (fieldDictionary.First().Value.Value == null)
                        {
                            m_Log.Log($"Poll MotId flag failed", LogLevelEnum.Error);
                            retryTimeoutMs = 0;
                        }
                        else
                        {

                            var value = Convert.ToUInt32(fieldDictionary.First().Value.Value);
                            if (value == 0 || (value & SDO_MOT_ID_MASK) != 0)
                            {
                                Thread.Sleep(SERVO_CHECK_INTERVAL);
                                retryTimeoutMs -= SERVO_CHECK_INTERVAL;
                            }
                            else
                            {
                                m_Log.Log($"Mot Id ready", LogLevelEnum.Info);
                                retryTimeoutMs = 0;
                                ret = true;
                            }
                        }
                    }
                    else
                    {
                        m_Log.Log($"Poll MotId flag failed", LogLevelEnum.Error);
                        retryTimeoutMs = 0;
                    }

                } while (retryTimeoutMs > 0);
            }
            else
            {
                m_Log.Log($"MotId request failed", LogLevelEnum.Error);
            }
            return ret;
        }

        /// <summary>
        /// Reads KO 163 and hands the value out through calibrationValue. On failure the ref value
        /// is left as it was, which is 0 when called from EncoderCalibration.
        /// </summary>
        private bool ReadCalibrationValue(ref uint calibrationValue)
        {
            var ret = false;
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            var fieldDictionary = m_TeldeviaInterface.ReadMemory(m_KoNo163Definition, ct, progress);

            if (fieldDictionary.Count != 0)
            {
                if (fieldDictionary.First().Value.Value == null)
                {
                    m_Log.Log($"Read calibration value failed", LogLevelEnum.Error);
                    return false;
                }

                calibrationValue = Convert.ToUInt32(fieldDictionary.First().Value.Value);
                m_Log.Log($"Calibration value: {calibrationValue} ", LogLevelEnum.Info);
                ret = true;
            }
            else
            {
                m_Log.Log($"Read calibration value failed", LogLevelEnum.Error);
            }

            return ret;
        }


        /// <summary>
        /// Builds m_WriteValue from the pre-write read in m_CheckValue. Database defaults for
        /// matching fields are applied first, then fixed overrides for keys 1104, 6101 and 6102.
        /// Must run after m_CheckValue has been filled.
        /// </summary>
        private void PrepareValueToWrite(string serialNr, uint calibrationValue)
        {
            string defaultSn = null;

            // Same blocking default-value lookup as in ConvertParameters; a failure propagates to
            // the catch in EncoderCalibration.
            var defaultValue = m_ApiClient.DefaultDataValueAsync(Environment.UserName, CmbDefaultValueMaterialNo.Text.Trim()).Result;

            m_WriteValue = m_CheckValue.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));

            foreach (var field in m_WriteValue)
            {
                foreach (var defaultEntry in defaultValue)
                {
                    // A default applies only when its ValueID equals both the field key and a
                    // definition's ValueID; the definition supplies the data type.
                    foreach (var def in m_Definitions)
                    {
                        if (defaultEntry.ValueID != field.Key || field.Key != def.ValueID)
                            continue;

                        switch (def.DataType)
                        {
                            case TrdMemoryDataType.String:
                                // String defaults are applied even when empty. Int32 defaults keep
                                // the read value when blank.
                                field.Value.Value = defaultEntry.DefaultValue.Trim();
                                break;
                            case TrdMemoryDataType.Int32:
                                if (defaultEntry.DefaultValue.Trim() != "")
                                {
                                    field.Value.Value = Convert.ToUInt32(defaultEntry.DefaultValue.Trim());
                                }

                                break;
                            // An unrecognized data type shows one dialog per match and leaves the
                            // value unchanged.
                            default:
                                // Das Datenformat aus der DataFieldDefinitionAsync für diese Gruppe kann nicht erkannt werden.
                                // The data format defined in the DataFieldDefinitionAsync for this group cannot be recognized.
                                MessageBox.Show(
                                    $@"{Resources.Field_number_} {field.Key}.{"\r\n"}{Resources.This_data_type_defined_in_the_DataFieldDefinitionAsync_for_this_group_cannot_be_recognized_}",
                                    MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                        }

                        // The default serial number is remembered only when key 6101 has both a
                        // matching field and a matching definition.
                        if (defaultEntry.ValueID == 6101)
                        {
                            defaultSn = defaultEntry.DefaultValue.Trim();
                        }
                    }
                }
            }

            // These overrides run after all defaults, so for these keys they take precedence over
            // the database values.
            foreach (var item in m_WriteValue)
            {
                // Key 1104 receives the value read from KO 163; by the split used in
                // ConvertParameters, 1104 is group 11, item 4, which converts to KO 163.
                if (item.Key == 1104)
                {
                    item.Value.Value = calibrationValue;
                }

                if (item.Key == 6101)
                {
                    // A blank serial falls back to the database default; if there is none, null is
                    // written.
                    if (serialNr.Trim() == "")
                    {
                        item.Value.Value = defaultSn;
                        if (defaultSn != null)
                        {
                            m_Log.Log(@"Use default serial nr from Db: " + defaultSn, LogLevelEnum.Debug);
                        }
                    }
                    else
                    {
                        item.Value.Value = serialNr;
                    }
                }

                if (item.Key == 6102)
                {
                    // Keeps the value read before the form opened. Only when it is absent is the
                    // current time used.
                    GetOriginalManufacturingDate();
                    if (m_ManufacturingDate != null)
                    {
                        item.Value.Value = m_ManufacturingDate;
                    }
                    else
                    {
                        // Formatting and then parsing drops the fractional seconds from the
                        // current local time.
                        item.Value.Value = DateTime.Parse(DateTime.Now.ToString(@"yyyy'-'MM'-'dd' 'HH':'mm':'ss"));
                    }
                }
            }
        }

        /// <summary>
        /// Reads every defined field as the base for writing and builds m_WriteValue from it. The
        /// values are written only when FormMain.GetIdentNrAndSerialNr finds a non-empty serial
        /// number in them; otherwise the method returns false without writing. After the main
        /// write, a second write sends the values and definitions prepared by
        /// FormMain.PrepareMinusValueToWrite804To806.
        /// </summary>
        private bool ApplyCalibrationValue(string serialNr, uint calibrationValue)
        {
            var ret = false;
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            // read in the fields to verify later on
            m_CheckValue = m_TeldeviaInterface.ReadMemory(m_Definitions, ct, progress);

            if (m_CheckValue.Count != 0)
            {
                PrepareValueToWrite(serialNr, calibrationValue);
                FormMain.GetIdentNrAndSerialNr(ref m_TargetIdentNr, ref m_TargetSerialNr, m_WriteValue);

                // just to double check if its a valid controller
                if (!string.IsNullOrEmpty(m_TargetSerialNr))
                {
                    // Now try and write the new (modified) values to the controller
                    m_TeldeviaInterface.WriteMemory(m_Definitions, m_WriteValue, ct, progress);

                    // A separate copy, so the helper can change values and definitions without
                    // touching m_WriteValue, which VerifyValues compares later.
                    var minusValues = m_WriteValue.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));
                    var minusDefinitions = new List<DataFieldDefinition>();

                    FormMain.PrepareMinusValueToWrite804To806(ref minusValues, ref minusDefinitions, m_Definitions);
                    m_TeldeviaInterface.WriteMemory(minusDefinitions, minusValues, ct, progress);
                    m_Log.Log(@"Motor Parameters with field nr. 804, 805, 806 were written.", LogLevelEnum.Info);

                    ret = true;
                }
            }
            else
            {
                m_Log.Log($"Read eelib request failed", LogLevelEnum.Error);
            }

            return ret;
        }

        /// <summary>
        /// Reads all defined fields again into m_CheckValue, replacing the pre-write read. It
        /// passes the read values, ident and serial number to FormMain.WriteCurrentDataToDbAsync.
        /// </summary>
        private bool ReadParameters()
        {
            var ret = false;
            var progress = new Progress<int>(newVal =>
            {
                /* do nothing */
            });

            m_AsyncExecCancelSource = new CancellationTokenSource();
            var ct = m_AsyncExecCancelSource.Token;

            m_CheckValue = m_TeldeviaInterface.ReadMemory(m_Definitions, ct, progress);

            if (m_CheckValue.Count != 0)
            {
                FormMain.GetIdentNrAndSerialNr(ref m_TargetIdentNr, ref m_TargetSerialNr, m_CheckValue);
                FormMain.WriteCurrentDataToDbAsync(m_TargetSerialNr, m_TargetIdentNr, m_CheckValue);
                ret = true;
            }
            else
            {
                m_Log.Log($"Read eelib request failed", LogLevelEnum.Error);
            }

            return ret;
        }

        /// <summary>
        /// Compares what was written with what was read back. ApplyCalibrationValue and
        /// ReadParameters must both have run, in that order.
        /// </summary>
        private bool VerifyValues()
        {
            var ret = false;
            if (FormMain.CompareObject(m_WriteValue, m_CheckValue, true))
            {
                ret = true;
            }

            return ret;
        }

        #endregion

        #region "Functions Controls"

        /// <summary>
        /// message goes to the log and localizedMessage to the dialog. Update() repaints at once
        /// because the calling step blocks the UI thread. Warnings are logged at error level.
        /// </summary>
        private void SetStatus(string message, string localizedMessage, EnumStatus status)
        {
            switch (status)
            {
                case EnumStatus.StatusWait:
                    m_Log.Log(message, LogLevelEnum.Info);
                    // Restores the colour captured at load, so a wait step that follows an error
                    // or warning looks neutral again.
                    grpState.BackColor = m_GrpStateBackColor;
                    break;
                case EnumStatus.StatusOk:
                    grpState.BackColor = Color.SeaGreen;
                    m_Log.Log(message, LogLevelEnum.Info);
                    break;
                case EnumStatus.StatusError:
                    grpState.BackColor = Color.Red;
                    m_Log.Log(message, LogLevelEnum.Error);
                    break;
                case EnumStatus.StatusWarning:
                    grpState.BackColor = Color.Yellow;
                    m_Log.Log(message, LogLevelEnum.Error);
                    break;
                default:
                    throw new NotImplementedException($"Case for status {status} not implemented!");
            }

            txtCalibrationState.Text = localizedMessage;
            Update();
        }

        /// <summary>
        /// The Windows progress bar animates increases but draws decreases at once, so the value is
        /// set one past the target and then stepped back. At Maximum there is no room above, so
        /// Maximum is raised by one for the overshoot and then restored. For example, with Maximum
        /// 11, step 11 sets Maximum 12, Value 12, Maximum 11 and then Value 11.
        /// </summary>
        private void IncreaseProcessBar()
        {
            m_Progress++;
            if (m_Progress == prgProgressbarCalibration.Maximum)
            {
                prgProgressbarCalibration.Maximum = m_Progress + 1;
                prgProgressbarCalibration.Value = m_Progress + 1;
                prgProgressbarCalibration.Maximum = m_Progress;
            }
            else
            {
                prgProgressbarCalibration.Value = m_Progress + 1;
            }

            prgProgressbarCalibration.Value = m_Progress;
        }

        /// <summary>
        /// Each pass of the loop runs one state, sets the next one, updates the percentage and
        /// pumps messages. The loop ends once the state is StateIdle, which the error and finish
        /// states set, as does Cancel during DoEvents. Any exception closes the connection and
        /// offers a retry that starts over from StateConnect.
        /// </summary>
        private void EncoderCalibration()
        {
            uint calibrationValue = 0;

            prgProgressbarCalibration.Maximum = CALIBRATION_STEP_NUMBER;
            prgProgressbarCalibration.Minimum = 0;
            prgProgressbarCalibration.Value = 0;
            m_Progress = 0;

            // Every run starts by connecting, which replaces any earlier connection object.
            m_CalibrationState = EnumState.StateConnect;
            Cursor = Cursors.WaitCursor;

            txtNewCalibrationValue.Text = "";

            // Start, material and serial inputs stay disabled until an error re-enables them; on
            // success the form closes instead.
            EnableComponents(false);

            try
            {
                do
                {
                    string host;
                    ushort port;
                    switch (m_CalibrationState)
                    {
                        case EnumState.StateConnect:
                            host = Settings.Default.LastUsedHost;
                            port = Settings.Default.LastUsedPortNumber;
                            if (!Connect())
                            {
                                SetStatus(
                                    $@"Unable to connect to Host {host}, port {port}",
                                    string.Format(Resources.Unable_to_connect_to_Host__0___port__1_, host, port),
                                    EnumStatus.StatusError);
                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(
                                    $@"Connecting to Host {host}, port {port}",
                                    string.Format(Resources.Connecting_to_Host___0___port___1_, host, port),
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateLoadDefaultServoParameters;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateLoadDefaultServoParameters:
                            SetStatus(@"Load default servo parameters",
                                Resources.Load_default_servo_parameters,
                                EnumStatus.StatusWait);
                            if (!LoadDefaultParameters())
                            {
                                SetStatus(@"Unable to load default servo parameters",
                                    Resources.Unable_to_load_default_servo_parameters,
                                    EnumStatus.StatusError);
                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"Default servo parameters were loaded",
                                    Resources.Default_servo_parameters_were_loaded,
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateInitEeprom;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateInitEeprom:
                            SetStatus(@"Initialize EEPROM",
                                Resources.Initialize_EEPROM,
                                EnumStatus.StatusWait);

                            if (!InitEeprom())
                            {
                                SetStatus(@"Unable to initialize EEPROM",
                                    Resources.Unable_to_initialize_EEPROM,
                                    EnumStatus.StatusError);

                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"EEPROM was initialized",
                                    Resources.EEPROM_was_initialized,
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateLoadParameters;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateLoadParameters:
                            SetStatus(@"Convert parameters",
                                Resources.Convert_parameters,
                                EnumStatus.StatusWait);

                            if (!ConvertParameters())
                            {
                                SetStatus(@"Unable to convert parameters",
                                    Resources.Unable_to_convert_parameters,
                                    EnumStatus.StatusError);

                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"Parameters were converted",
                                    Resources.Parameters_were_converted,
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateClearServoErrors;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateClearServoErrors:
                            SetStatus(@"Clear servo errors",
                                Resources.Clear_servo_errors,
                                EnumStatus.StatusWait);

                            if (!ClearServoErrors())
                            {
                                SetStatus(@"Unable to clear servo errors",
                                    Resources.Unable_to_clear_servo_errors,
                                    EnumStatus.StatusError);

                                // Failing to clear errors is reported but does not stop the run;
                                // the check that follows decides whether to stop.
                                m_CalibrationState = EnumState.StateCheckError1;
                            }
                            else
                            {
                                SetStatus(@"Servo errors were cleared",
                                    Resources.Servo_errors_were_cleared,
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateCheckError1;
                            }

                            IncreaseProcessBar();
                            break;

                        case EnumState.StateCheckError1:
                            SetStatus(@"Check for servo errors",
                                Resources.Check_for_servo_errors,
                                EnumStatus.StatusWait);

                            if (!CheckServoErrors())
                            {
                                var errorString = "";
                                // The result is not checked; if the read fails, errorString stays
                                // empty in the message.
                                GetServoErrors(ref errorString);

                                SetStatus(string.Format(@"Servo has errors: {0}", errorString),
                                    string.Format(Resources.Servo_has_errors___0_, errorString),
                                    EnumStatus.StatusError);

                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"No servo errors",
                                    Resources.No_servo_errors,
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateDoMotId;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateDoMotId:
                            SetStatus(@"Calibration is in progress, please wait",
                                Resources.Calibration_is_in_progress__please_wait,
                                EnumStatus.StatusWait);

                            if (!DoMotId())
                            {
                                SetStatus(@"Calibration failed",
                                    Resources.Calibration_failed,
                                    EnumStatus.StatusError);
                                // A failed MotId still moves on to the second error check. Only a
                                // servo error there, or a later failed step, stops the run.
                                m_CalibrationState = EnumState.StateCheckError2;
                            }
                            else
                            {
                                SetStatus("Calibration ok",
                                    Resources.Calibration_ok,
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateCheckError2;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateCheckError2:
                            SetStatus(@"Check for servo errors",
                                Resources.Check_for_servo_errors,
                                EnumStatus.StatusWait);

                            if (!CheckServoErrors())
                            {
                                var errorString = "";
                                GetServoErrors(ref errorString);

                                SetStatus(string.Format(@"Servo has errors: {0}", errorString),
                                    string.Format(Resources.Servo_has_errors___0_, errorString),
                                    EnumStatus.StatusError);

                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"No servo errors",
                                    Resources.No_servo_errors,
                                    EnumStatus.StatusWait);

                                m_CalibrationState = EnumState.StateReadCalibrationValue;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateReadCalibrationValue:
                            SetStatus(@"Read calibration value",
                                Resources.Read_calibration_value,
                                EnumStatus.StatusWait);

                            if (!ReadCalibrationValue(ref calibrationValue))
                            {
                                SetStatus(@"Cannot read calibration value",
                                    Resources.Cannot_read_calibration_value,
                                    EnumStatus.StatusError);
                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"Calibration value was read",
                                    Resources.Calibration_value_was_read,
                                    EnumStatus.StatusWait);
                                m_CalibrationState = EnumState.StateApplyCalibrationValue;

                                // Shown to the user as soon as it is read, before it is written.
                                txtNewCalibrationValue.Text = calibrationValue.ToString();
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateApplyCalibrationValue:
                            SetStatus(@"Apply calibration value",
                                Resources.Apply_calibration_value,
                                EnumStatus.StatusWait);
                            // Passes the untrimmed box text; PrepareValueToWrite trims it only to
                            // test for empty.
                            if (!ApplyCalibrationValue(txtSerialNoMotorCali.Text, calibrationValue))
                            {
                                SetStatus(@"Cannot write calibration value",
                                    Resources.Cannot_write_calibration_value,
                                    EnumStatus.StatusError);

                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"Applying calibration value was completed",
                                    Resources.Applying_calibration_value_was_completed,
                                    EnumStatus.StatusWait);

                                m_CalibrationState = EnumState.StateVerify;
                            }

                            IncreaseProcessBar();
                            break;
                        case EnumState.StateVerify:
                            SetStatus(@"Verify EEPROM",
                                Resources.Verify_EEPROM,
                                EnumStatus.StatusWait);

                            if (!ReadParameters())
                            {
                                SetStatus(@"Unable to read parameters",
                                    Resources.Unable_to_read_parameters,
                                    EnumStatus.StatusError);
                                m_CalibrationState = EnumState.StateError;
                            }
                            else
                            {
                                SetStatus(@"Parameters were read",
                                    Resources.Parameters_were_read,
                                    EnumStatus.StatusWait);
                                if (!VerifyValues())
                                {
                                    SetStatus(@"Validation error",
                                        Resources.Validation_error,
                                        EnumStatus.StatusError);

                                    m_CalibrationState = EnumState.StateError;
                                }
                                else
                                {
                                    SetStatus(@"EEPROM was verified",
                                        Resources.EEPROM_was_verified,
                                        EnumStatus.StatusWait);
                                    m_CalibrationState = EnumState.StateFinish;
                                }
                            }

                            IncreaseProcessBar();
                            break;

                        case EnumState.StateError:
                            // StateIdle ends the loop after this pass, and the inputs are enabled
                            // again for another attempt.
                            m_CalibrationState = EnumState.StateIdle;
                            CloseConnection();
                            EnableComponents(true);
                            txtSerialNoMotorCali.Focus();
                            Cursor = Cursors.Default;

                            break;
                        // Reached only after StateVerify succeeds.
                        case EnumState.StateFinish:
                            SetStatus(@"Calibration is successfully completed",
                                Resources.Calibration_is_successfully_completed,
                                EnumStatus.StatusOk);

                            m_CalibrationState = EnumState.StateIdle;
                            CloseConnection();

                            Cursor = Cursors.Default;
                            // The dialog offers only OK, so the form closes after it.
                            var res = MessageBox.Show(Resources.Close_calibration_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);

                            if (res == DialogResult.OK)
                            {
                                Close();
                            }
                            break;
                        case EnumState.StateIdle:
                            CloseConnection();
                            break;
                        default:
                            throw new NotImplementedException($"Case for m_CalibrationState {m_CalibrationState} not implemented!");
                    }

                    // Integer percentage of completed steps: after 5 steps, 5 * 100 / 11 = 45;
                    // after all 11, exactly 100.
                    txtProcent.Text = $"{(prgProgressbarCalibration.Value * 100 / CALIBRATION_STEP_NUMBER)}" + @"%";

                    // Pumps pending messages so that repainting and the Cancel button work between
                    // steps. Cancel can change m_CalibrationState while this runs.
                    Application.DoEvents();
                } while (m_CalibrationState != EnumState.StateIdle);
            }
            catch (Exception ex)
            {
                CloseConnection();
                var errorString = ex.Message;
                Cursor = Cursors.Default;
                m_Log.Log(errorString, LogLevelEnum.Error);
                errorString += "\r\n\r\n";
                errorString += Resources.Retry_;
                var answer = MessageBox.Show(errorString, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (answer == DialogResult.Yes)
                {
                    // Retry restarts the whole sequence from StateConnect through a recursive
                    // call.
                    EncoderCalibration();
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Cancel is not included, so it stays usable during a run.
        /// </summary>
        private void EnableComponents(bool enable)
        {
            btnStart.Enabled = enable;
            CmbDefaultValueMaterialNo.Enabled = enable;
            txtSerialNoMotorCali.Enabled = enable;
        }

        /// <summary>
        /// Asks for confirmation only while a step state is current; before Start, after finish,
        /// when idle or in error it closes directly. States 3 to 9 by enum value,
        /// StateLoadParameters to StateApplyCalibrationValue, add the EEPROM-initialized note
        /// first, so the enum order must stay as declared.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_Log.Log(@"Button Cancel clicked.", LogLevelEnum.Info);

            var message = "";

            if ((m_CalibrationState != EnumState.StateConnect) &&
                (m_CalibrationState != EnumState.StateFinish) &&
                (m_CalibrationState != EnumState.StateIdle) &&
                (m_CalibrationState != EnumState.StateError))
            {
                if (m_CalibrationState >= EnumState.StateLoadParameters &&
                    m_CalibrationState <= EnumState.StateApplyCalibrationValue)
                {
                    message = Resources.EEPROM_was_initialized + "\r\n\r\n";
                }

                message += Resources.Calibration_is_still_in_process__are_you_sure_to_stop_the_following_procedures_;
                var answer = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (answer == DialogResult.Yes)
                {
                    m_Log.Log($"The calibration process: {m_CalibrationState} is stopped.", LogLevelEnum.Info);
                    // StateIdle makes the loop in EncoderCalibration stop once its current
                    // DoEvents call returns.
                    m_CalibrationState = EnumState.StateIdle;
                    Close();
                }
            }
            else
            {
                m_CalibrationState = EnumState.StateIdle;
                Close();
            }
        }

        /// <summary>
        /// Always sets Cancel as the dialog result, whether or not the calibration finished, and
        /// starts closing the device connection.
        /// </summary>
        private void FormEncoderCalibration_FormClosed(object sender, FormClosedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            CloseConnection();
            m_Log.Log("Encoder Calibration Exit", LogLevelEnum.Info);
        }

        /// <summary>
        /// Fetches the full material list and reports whether any entry equals matNo, comparing
        /// both trimmed and ordinal. An empty matNo returns false without calling the API.
        /// </summary>
        private bool CheckIfMatNoInDb(string matNo)
        {
            var ret = false;
            if (matNo != "")
            {
                m_MaterialDatasetAll =
                    m_ApiClient.MaterialDatasetAsync(Environment.UserName, 0).Result;

                if (m_MaterialDatasetAll != null)
                {
                    foreach (var item in m_MaterialDatasetAll)
                    {
                        if (string.CompareOrdinal(item.MatNo.Trim(), matNo.Trim()) == 0)
                        {
                            ret = true;
                        }
                    }
                }

            }

            return ret;
        }

        /// <summary>
        /// Requires a material and a serial number, then loads the default values once, so a failed
        /// lookup is reported before any device access. Only then does EncoderCalibration run.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            m_Log.Log(@"Button Start Calibration clicked.", LogLevelEnum.Info);

            var materialNo = CmbDefaultValueMaterialNo.Text.Trim();
            var snString = txtSerialNoMotorCali.Text.Trim();

            if (materialNo != "")
            {
                m_Log.Log($@"Default values from material nr: {materialNo} will be used to calibrate", LogLevelEnum.Info);

                if (snString != "")
                {
                    m_Log.Log($@"Motor with serial nr :{snString} will be calibrated.", LogLevelEnum.Info);
                    try
                    {
                        // A 404 from this call is split into two messages by CheckIfMatNoInDb: the
                        // material exists but has no defaults, or the material is unknown.
                        var defaultValues =
                        m_ApiClient.DefaultDataValueAsync(Environment.UserName, materialNo).Result;

                        EncoderCalibration();

                    }
                    catch (AggregateException ex)
                    {
                        // Every failure is shown; a rethrow here would end the program.
                        // EncoderCalibration handles its own exceptions, so this handler mainly
                        // sees the lookup above.
                        if (ex.InnerException is ApiException apiException)
                        {
                            if (apiException.StatusCode == 404)
                            {
                                if (CheckIfMatNoInDb(materialNo))
                                {
                                    m_Log.Log("No default values were found for this material number: " + materialNo, LogLevelEnum.Error);
                                    MessageBox.Show(string.Format(Resources.No_default_values_were_found_for_this_material_number___0_, materialNo),
                                        MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    m_Log.Log("The material number cannot be found!", LogLevelEnum.Error);
                                    MessageBox.Show(Resources.The_material_number_cannot_be_found_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                            else
                            {
                                m_Log.Log(apiException.Message, LogLevelEnum.Error);
                                MessageBox.Show(apiException.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else
                        {
                            m_Log.Log(ex.InnerException?.Message ?? ex.Message, LogLevelEnum.Error);
                            MessageBox.Show(ex.InnerException?.Message ?? ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
                else
                {
                    var errorString = Resources.The_serial_number_is_not_available_ + "\r\n";
                    errorString += Resources.Please_input_the_serial_number_;
                    MessageBox.Show(errorString, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                var errorString = Resources.The_material_number_is_not_available_ + "\r\n";
                errorString += Resources.Please_select_the_material_number_;
                MessageBox.Show(errorString, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Closes on a thread-pool thread so the UI does not wait, which means this may return
        /// before the connection is closed. m_TeldeviaInterface may be null.
        /// </summary>
        private void CloseConnection()
        {
            Task.Run(() =>
            {
                m_TeldeviaInterface?.CloseConnection();
            });
        }

        #endregion

        #region "Designer"

        /// <summary>
        /// Standard designer disposal of the component container; the device connection is closed
        /// in FormClosed, not here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; control texts and positions come from the form's resources. ControlBox
        /// is false, so the title bar has no close button and Cancel is the visible way out.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEncoderCalibration));
            this.txtSerialNoMotorCali = new System.Windows.Forms.TextBox();
            this.lblSerialNoMotorCali = new System.Windows.Forms.Label();
            this.txtNewCalibrationValue = new System.Windows.Forms.TextBox();
            this.lblNewCalibrationValue = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbDefaultValueFromDB = new System.Windows.Forms.Label();
            this.CmbDefaultValueMaterialNo = new System.Windows.Forms.ComboBox();
            this.grpState = new System.Windows.Forms.GroupBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.txtProcent = new System.Windows.Forms.TextBox();
            this.txtCalibrationState = new System.Windows.Forms.TextBox();
            this.prgProgressbarCalibration = new System.Windows.Forms.ProgressBar();
            this.grpState.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtSerialNoMotorCali
            // 
            resources.ApplyResources(this.txtSerialNoMotorCali, "txtSerialNoMotorCali");
            this.txtSerialNoMotorCali.Name = "txtSerialNoMotorCali";
            // 
            // lblSerialNoMotorCali
            // 
            resources.ApplyResources(this.lblSerialNoMotorCali, "lblSerialNoMotorCali");
            this.lblSerialNoMotorCali.Name = "lblSerialNoMotorCali";
            // 
            // txtNewCalibrationValue
            // 
            resources.ApplyResources(this.txtNewCalibrationValue, "txtNewCalibrationValue");
            this.txtNewCalibrationValue.Name = "txtNewCalibrationValue";
            this.txtNewCalibrationValue.ReadOnly = true;
            // 
            // lblNewCalibrationValue
            // 
            resources.ApplyResources(this.lblNewCalibrationValue, "lblNewCalibrationValue");
            this.lblNewCalibrationValue.Name = "lblNewCalibrationValue";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lbDefaultValueFromDB
            // 
            resources.ApplyResources(this.lbDefaultValueFromDB, "lbDefaultValueFromDB");
            this.lbDefaultValueFromDB.Name = "lbDefaultValueFromDB";
            // 
            // CmbDefaultValueMaterialNo
            // 
            resources.ApplyResources(this.CmbDefaultValueMaterialNo, "CmbDefaultValueMaterialNo");
            this.CmbDefaultValueMaterialNo.BackColor = System.Drawing.SystemColors.ControlLight;
            this.CmbDefaultValueMaterialNo.DropDownWidth = 139;
            this.CmbDefaultValueMaterialNo.FormattingEnabled = true;
            this.CmbDefaultValueMaterialNo.Name = "CmbDefaultValueMaterialNo";
            // 
            // grpState
            // 
            resources.ApplyResources(this.grpState, "grpState");
            this.grpState.Controls.Add(this.btnStart);
            this.grpState.Controls.Add(this.txtProcent);
            this.grpState.Controls.Add(this.txtCalibrationState);
            this.grpState.Controls.Add(this.prgProgressbarCalibration);
            this.grpState.Name = "grpState";
            this.grpState.TabStop = false;
            // 
            // btnStart
            // 
            resources.ApplyResources(this.btnStart, "btnStart");
            this.btnStart.Name = "btnStart";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // txtProcent
            // 
            resources.ApplyResources(this.txtProcent, "txtProcent");
            this.txtProcent.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtProcent.Name = "txtProcent";
            this.txtProcent.ReadOnly = true;
            // 
            // txtCalibrationState
            // 
            resources.ApplyResources(this.txtCalibrationState, "txtCalibrationState");
            this.txtCalibrationState.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtCalibrationState.Name = "txtCalibrationState";
            this.txtCalibrationState.ReadOnly = true;
            // 
            // prgProgressbarCalibration
            // 
            resources.ApplyResources(this.prgProgressbarCalibration, "prgProgressbarCalibration");
            this.prgProgressbarCalibration.Name = "prgProgressbarCalibration";
            // 
            // FormEncoderCalibration
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.grpState);
            this.Controls.Add(this.CmbDefaultValueMaterialNo);
            this.Controls.Add(this.lbDefaultValueFromDB);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtNewCalibrationValue);
            this.Controls.Add(this.lblNewCalibrationValue);
            this.Controls.Add(this.txtSerialNoMotorCali);
            this.Controls.Add(this.lblSerialNoMotorCali);
            this.MaximizeBox = false;
            this.Name = "FormEncoderCalibration";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormEncoderCalibration_FormClosed);
            this.Load += new System.EventHandler(this.FormEncoderCalibration_Load);
            this.grpState.ResumeLayout(false);
            this.grpState.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region "Types"

        /// <summary>
        /// Step order of the state machine. Values 0 to 10 are the eleven counted steps, and
        /// btnCancel_Click compares states by their numeric order.
        /// </summary>
        public enum EnumState
        {
            StateConnect = 0,
            StateLoadDefaultServoParameters = 1,
            StateInitEeprom = 2,
            StateLoadParameters = 3,
            StateClearServoErrors = 4,
            StateCheckError1 = 5,
            StateDoMotId = 6,
            StateCheckError2 = 7,
            StateReadCalibrationValue = 8,
            StateApplyCalibrationValue = 9,
            StateVerify = 10,
            StateError = 11,
            StateFinish = 12,
            StateIdle = 13,
        }

        /// <summary>
        /// Selects the back colour and the log level in SetStatus.
        /// </summary>
        private enum EnumStatus
        {
            StatusWait = 0,
            StatusOk = 1,
            StatusError = 2,
            StatusWarning = 3,
        }

        /// <summary>
        /// One row of the servo error table built by InitServoErrors.
        /// </summary>
        private struct ServoError
        {
            /// <summary>
            /// Single-bit mask within the combined 64-bit error word.
            /// </summary>
            public ulong Error;
            /// <summary>
            /// Code shown in the log and status text, formatted as four hex digits.
            /// </summary>
            public uint Number;
            public string Text;
        }

        #endregion
    }
}
