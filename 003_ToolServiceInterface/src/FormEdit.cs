/*
 * Shows one group of tool memory fields in an editable grid, colors each row by change, validity,
 * required user level and missing value, and converts the edited text back into typed values when
 * OK is pressed. The constructor only stores references; FormEdit_Load fills the material combo
 * and calls SetGridData, which builds the rows and hides controls by user level and group. Grid
 * text is the working copy: server defaults, parameter files and service stamps change cells only,
 * and WriteValueBackFromFormEdit later stores the Value column in m_Value once
 * CheckValueBeforeWritingBack has passed every row's pattern. The counter buttons instead change
 * m_Value through m_TeldeviaService and rebuild the grid with SetGridData. m_JsonRows carries a
 * loaded parameter file from Show Parameters to Set Parameters until a default-value button or a
 * new Show Parameters clears it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZALLENIX.MelnoFen;
using TransducerLib.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ToolServiceInterface
{
    public partial class FormEdit : Form
    {
        /// <summary>
        /// Tool group being edited. It decides which controls SetGridData shows, which config lists
        /// m_SpecialSettings and m_TeldeviaService return, and whether the serial number is
        /// computed from two byte fields (group 0x04).
        /// </summary>
        private readonly int m_GroupId;
        private readonly ZallenixPdClient m_ApiClient;
        private readonly TeldeviaService m_TeldeviaService;
        private readonly SpecialSettings m_SpecialSettings;

        /// <summary>
        /// Values as read, shown in the Original Value column. The form only reads them, and
        /// compares them with m_Value to mark changes.
        /// </summary>
        private readonly Dictionary<int, ToolMemoryField> m_OriginalValue;
        /// <summary>
        /// Edited values. Not readonly because btnTCReset, btnOverallCounter and the stamp calls
        /// pass it by ref to m_TeldeviaService. WriteValueBackFromFormEdit stores the converted
        /// grid text in its ToolMemoryField objects.
        /// </summary>
        private Dictionary<int, ToolMemoryField> m_Value;
        /// <summary>
        /// Field definitions. A grid row appears only for ids listed here. Each definition supplies
        /// the data type, pattern and required level, plus the group, item and chip numbers used to
        /// match parameter file rows.
        /// </summary>
        private readonly List<DataFieldDefinition> m_Definitions;
        private readonly LogBuch m_Log;

        /// <summary>
        /// Positional list of special field numbers. The code reads index 2 (row painted sky blue),
        /// 4 and 5 (fields copied into the material combo and the serial box) and 8 (service data
        /// field). An empty list switches off the uses of index 2, 4 and 5 in SetGridData.
        /// </summary>
        private readonly List<int> m_SpecialFunctionFieldList;
        /// <summary>
        /// Used only to fill CmbMaterialNo on load; null leaves the combo as the designer made it.
        /// </summary>
        private readonly ICollection<MaterialDataset> m_MaterialDataset;

        /// <summary>
        /// Filled by CheckIfMatNoInDb with the full list from the server each time a 404 has to be
        /// explained.
        /// </summary>
        private ICollection<MaterialDataset> m_MaterialDatasetAll;
        /// <summary>
        /// Effective level. A caller level of 3 is stored as 2, so every level check below treats
        /// level 3 like level 2; the difference survives only in m_SetOverallCounterAvailable.
        /// </summary>
        private readonly ushort m_UserLevel;

        /// <summary>
        /// Number of leading columns a row color covers. The loops stop at ColumnLengthForColor -
        /// 1, so columns 0 to 3 (field number through Value) are painted and Default Value keeps
        /// its own look.
        /// </summary>
        private const ushort ColumnLengthForColor = 5;
        /// <summary>
        /// Column positions in the order the designer adds the columns to dgvEdit. Userlevel,
        /// CopyToNew, DataType and ObjectDataType follow at 6 to 9 and have no name here.
        /// </summary>
        private enum ColumnIdxEnum : int
        {
            ColumnFieldNumber = 0,
            ColumnTitle,
            ColumnOriginalValue,
            ColumnValue,
            ColumnDefaultValue,
            ColumnRegEx
        }

        //Darf das Servicepersonal die Gesamtimpulsezaehler (mingesamtdrehzahl_geraet, mingesamtdrehzahl_motor) setzen?
        private const string MessageBoxCaption = "Tool Service Interface";
        /// <summary>
        /// True only when the caller passed user level 3. It shows the overall counter group and
        /// lets AskSetAllDefaultValues ask before overwriting protected fields.
        /// </summary>
        private readonly bool m_SetOverallCounterAvailable;

        // Variable for storing a json file
        private JToken[] m_JsonRows;


        /// <summary>
        /// The dictionaries are stored as references, not copied, so changes to the ToolMemoryField
        /// objects inside m_Value land in the objects the caller passed as targetRead.
        /// </summary>
        public FormEdit(ZallenixPdClient apiClient, int groupId, in Dictionary<int, ToolMemoryField> sourceRead, in Dictionary<int, ToolMemoryField> targetRead, List<DataFieldDefinition> definitions, LogBuch log, ushort userLevel, List<int> specialSettingsList, ICollection<MaterialDataset> materialDatasets, TeldeviaService service, SpecialSettings specialSettings)
        {
            // InitializeComponent has to run first so the controls exist; everything after it only
            // stores fields, and the grid is filled later in FormEdit_Load.
            InitializeComponent();
            m_ApiClient = apiClient;
            m_GroupId = groupId;
            m_OriginalValue = sourceRead;
            m_Value = targetRead;
            m_Definitions = definitions;
            m_Log = log;
            // Example: userLevel 3 gives m_UserLevel 2 and sets m_SetOverallCounterAvailable;
            // userLevel 1 stays 1.
            m_UserLevel = (ushort)(userLevel == 3 ? 2 : userLevel);
            if (userLevel == 3)
            {
                m_SetOverallCounterAvailable = true;

            }
            m_SpecialFunctionFieldList = specialSettingsList;
            m_MaterialDataset = materialDatasets;
            m_TeldeviaService = service;
            m_SpecialSettings = specialSettings;
        }

        /// <summary>
        /// The combo is filled before SetGridData, so a material number taken from the tool data
        /// (the field at index 4 of the special list) replaces the combo text afterwards.
        /// </summary>
        private void FormEdit_Load(object sender, EventArgs e)
        {
            m_Log.Log("Button Edit clicked", LogLevelEnum.lvInfo);
            // A null collection leaves the combo items untouched instead of clearing them.
            if (m_MaterialDataset != null)
            {
                CmbMaterialNo.Items.Clear();
                foreach (var md in m_MaterialDataset)
                {
                    CmbMaterialNo.Items.Add(md.MatNo);
                }
            }
            // The grid is built only here on load; counter actions call SetGridData again later.
            SetGridData();
        }

        /// <summary>
        /// Rebuilds the whole grid from m_OriginalValue, m_Value and m_Definitions, then colors
        /// each row, sets read-only state and tooltips, and fills the serial, material and counter
        /// boxes. Because the rows are cleared first, Value text typed but not yet written to
        /// m_Value is lost on every call.
        /// </summary>
        private void SetGridData()
        {
            // Users below level 2 get a view-only form: OK disabled, the default-value tools and
            // serial box hidden, and every column from Default Value on hidden.
            if (m_UserLevel < 2)
            {
                btnTCReset.Enabled = false;
                btnShowDefaultValue.Enabled = false;
                btnShowDefaultValue.Visible = false;
                btnSetDefaultValue.Enabled = false;
                btnSetDefaultValue.Visible = false;
                grpDefaultValue.Visible = false;
                lblSerialNo.Visible = false;
                txtSerialNo.Visible = false;
                btnOK.Enabled = false;

                // Starts at index 4, so Default Value, RegEx, Userlevel, CopyToNew, DataType and
                // ObjectDataType disappear and only the four leftmost columns stay.
                for (int i = (int)ColumnIdxEnum.ColumnDefaultValue; i < dgvEdit.Columns.Count; i++)
                {
                    dgvEdit.Columns[i].Visible = false;
                }
            }

            // The service data button is shown only for group 0x0F and only for level 2 or more.
            if (m_GroupId != 0x0F || m_UserLevel < 2)
            {
                btnServiceData.Visible = false;
            }

            // The overall counter box needs the caller's original level 3, and group 16 (0x10)
            // hides it in any case.
            if (m_SetOverallCounterAvailable is false || m_GroupId == 16)
            {
                grpOverallCounter.Visible = false;
            }

            // Group 0x10 also hides the box holding the tightening counter and its reset button.
            if (m_GroupId == 0x10)
            {
                grpGroupBox1.Visible = false;
            }

            // the read and write btn for parameter should be shown only for TCP Tools
            if (IsTcpTool() is false)
            {
                // The parameter file buttons stay enabled only for the groups listed in IsTcpTool.
                btnShowParameters.Enabled = false;
                btnSetParameters.Enabled = false;
                btnSaveParameters.Enabled = false;
            }

            // Clearing first keeps a rebuild from appending to the rows of an earlier call.
            dgvEdit.Rows.Clear();

            dgvEdit.AllowUserToOrderColumns = false;
            // Headers are set from the resource strings on every call; columns without an enum
            // name keep their designer text.
            Text = Properties.Resources.Edit;
            dgvEdit.Columns[((int)ColumnIdxEnum.ColumnFieldNumber)].HeaderText = Properties.Resources.Field_Number;
            dgvEdit.Columns[((int)ColumnIdxEnum.ColumnTitle)].HeaderText = Properties.Resources.Title;
            dgvEdit.Columns[((int)ColumnIdxEnum.ColumnOriginalValue)].HeaderText = Properties.Resources.Original_Value;
            dgvEdit.Columns[((int)ColumnIdxEnum.ColumnValue)].HeaderText = Properties.Resources.Value;
            dgvEdit.Columns[((int)ColumnIdxEnum.ColumnDefaultValue)].HeaderText = Properties.Resources.Default_Value;

            m_Log.Log("SetGridData: Comparison of Object(KeyValuePair<int, ToolMemoryField>) to SetDataGridViewBackColor.", LogLevelEnum.lvDebug);
            // One-based count of added rows, so each cell access below uses rowCounter - 1.
            var rowCounter = 1;

            // Fields in this list get their row painted yellow further down; an empty list skips
            // that step.
            var writableCrcCheckList = m_SpecialSettings.GetCrcList(m_GroupId);

            // A row is added once for each combination of an original entry, a definition and an
            // edited entry sharing one id. Rows therefore follow m_OriginalValue's order, ids
            // missing from any of the three get no row, and a definition listed twice gives two
            // rows.
            foreach (var resValue in m_OriginalValue)
            {
                foreach (var definition in m_Definitions)
                {
                    foreach (var value in m_Value)
                    {
                        if (resValue.Key == definition.ValueID && value.Key == definition.ValueID)
                        {
                            // Fresh flags for each row. CompareObjectAndSetChangeMarker only ever
                            // sets changeMarker to true, so it must start false.
                            var changeMarker = false;
                            var regExMarker = false;
                            var isOriginalNull = false;
                            // Whether the original is the same as the new or not
                            CompareObjectAndSetChangeMarker(ref changeMarker, resValue.Value.Value, value.Value.Value, definition.DataType);
                            // Only changed fields are logged, with both values, at info level.
                            if (changeMarker)
                            {
                                m_Log.Log($"Field number :{resValue.Key} changed. \tValue type: {definition.DataType}, Original Value: {resValue.Value.Value}, \tValue: {value.Value.Value}\n ", LogLevelEnum.lvInfo);
                            }

                            // Converts both values to grid text: DateTime as yyyy-MM-dd HH:mm:ss,
                            // byte[] as hex pairs joined by hyphens, everything else with the
                            // invariant culture.
                            ValuesProcessingForShowingInFormEdit(resValue, value, out var stringResValue, out var stringValue);

                            // Cells follow the designer columns: id, name, original, value, an
                            // empty default, pattern, required level, CopyToNew, data type and the
                            // .NET type name of the original value. Null values show the text
                            // {NULL}, which later steps test for.
                            dgvEdit.Rows.Add(resValue.Key.ToString(), resValue.Value.ValueName.ToString(), resValue.Value.Value == null ? "{NULL}" : stringResValue, value.Value.Value == null ? "{NULL}" : stringValue, "", definition.ValidationRegEx, definition.UserLevel, definition.CopyToNew,definition.DataType, resValue.Value.Value?.GetType().ToString());
                            // stringValue gets the same {NULL} text as the cell so the pattern
                            // check below tests exactly what the user sees.
                            if (value.Value.Value == null)
                            {
                                stringValue = "{NULL}";
                            }

                            if (resValue.Value.Value == null)
                            {
                                isOriginalNull = true;
                            }

                            // A value failing the field's pattern marks the row; a field without a
                            // pattern always passes.
                            if (!CheckPlausibilityWithRegEx(stringValue, definition.ValidationRegEx))
                            {
                                regExMarker = true;
                                m_Log.Log($"Check with regular expression: Field number {resValue.Key} is invalid.", LogLevelEnum.lvInfo);
                            }

                            // Base colors go on first, because the special-field and CRC steps
                            // below paint over them.
                            SetDataGridViewBackColor(rowCounter, definition.UserLevel, changeMarker, regExMarker, isOriginalNull);

                            // Index 2 of the special list names one field whose row is painted sky
                            // blue, the color of the txtName legend box; 0 there means no such
                            // field.
                            if (m_SpecialFunctionFieldList.Count != 0)
                            {
                                if (m_SpecialFunctionFieldList[2] != 0)
                                {
                                    if (resValue.Key == m_SpecialFunctionFieldList[2])
                                    {
                                        // This repaint also covers the Value column, which wipes
                                        // the change mark set by SetDataGridViewBackColor, so the
                                        // mark is worked out again just below.
                                        for (var k = 0; k < ColumnLengthForColor - 1; k++)
                                        {
                                            dgvEdit[k, rowCounter - 1].Style.BackColor = Color.LightSkyBlue;
                                            dgvEdit[k, rowCounter - 1].Style.ForeColor = Color.Black;
                                        }

                                        if (resValue.Value.Value == null)
                                        {
                                            // With a null original, any non-null edited value
                                            // counts as a change; the != on object compares
                                            // references.
                                            if (resValue.Value.Value != value.Value.Value)
                                            {
                                                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowCounter - 1].Style.BackColor = Color.Lime;
                                                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowCounter - 1].Style.ForeColor = Color.Black;
                                            }
                                        }
                                        else
                                        {
                                            // Equals on the boxed value compares type and value:
                                            // an Int32 5 equals an Int32 5 but not a UInt32 5.
                                            if (!resValue.Value.Value.Equals(value.Value.Value))
                                            {
                                                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowCounter - 1].Style.BackColor = Color.Lime;
                                                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowCounter - 1].Style.ForeColor = Color.Black;
                                            }
                                        }
                                    }
                                }
                            }

                            // Fields in the CRC list are painted yellow over columns 0 to 3, the
                            // color of the txtCalculated legend box. As the last color step it
                            // hides change and pattern marks on the Value cell until
                            // UpdateBackgroundColor repaints that cell after an edit.
                            if (writableCrcCheckList.Count != 0)
                            {
                                if (IsParameterCrc(writableCrcCheckList, resValue.Key))
                                {
                                    for (var k = 0; k < ColumnLengthForColor - 1; k++)
                                    {
                                        dgvEdit[k, rowCounter - 1].Style.BackColor = Color.Yellow;
                                        dgvEdit[k, rowCounter - 1].Style.ForeColor = Color.Black;
                                    }
                                }
                            }

                            // Read-only state is set after coloring and uses the same pattern
                            // result, so an invalid value stays editable for level 2 users.
                            SetDataGridViewReadOnly(rowCounter, definition.UserLevel, regExMarker);

                            // Show date yyyy-MM-dd hh:mm:ss and 1970-01-01 00:00:00 / wwyy and 0123 in GridView as ToolTipText
                            DataGridViewToolTipTextForDate(rowCounter);

                            rowCounter++;

                        }
                    }
                }

                // Runs once per original entry, outside the definition loops, so the material and
                // serial boxes are filled even for ids without a grid row; both index 4 and index
                // 5 must be non-zero.
                if (m_SpecialFunctionFieldList.Count != 0)
                {
                    if (m_SpecialFunctionFieldList[4] != 0 && m_SpecialFunctionFieldList[5] != 0)
                    {
                        ShowIdentNrAndSerialNrInComboBox(resValue, m_SpecialFunctionFieldList[4], m_SpecialFunctionFieldList[5]);
                    }
                }
            }

            // For group 0x04 the serial number is the first byte of field 20 times 65536 plus the
            // two bytes of field 18, e.g. first byte 1 and bytes 2 and 3 give 65536 + 512 + 3 =
            // 66051. This runs after the loop, so it replaces any serial text set through the
            // special list.
            if (m_GroupId == 0x04)
            {
                var serialNo = (byte[])m_OriginalValue[20].Value;
                var workshopNumber = (byte[])m_OriginalValue[18].Value;
                // A null value in either field clears the box instead of computing a number.
                if (serialNo is not null && workshopNumber is not null)
                {
                    txtSerialNo.Text = (serialNo[0] * 65536 + workshopNumber[0] * 256 + workshopNumber[1]).ToString();
                }
                else
                {
                    txtSerialNo.Text = "";
                }           
            }

            // Both counters are read from m_Value, not from the originals, so they show reset and
            // set actions already applied.
            ShowTighteningCounterSinceLastService(m_Value);
            ShowOverallCounter(m_Value);
        }

        /// <summary>
        /// Sets a format hint on the Value cell from text in the row's title. Both checks run in
        /// turn, so a title matching both, such as "Last Calibration Date" (which also contains
        /// "Calibration Date"), ends with the full date-time hint.
        /// </summary>
        private void DataGridViewToolTipTextForDate(int rowNumber)
        {
            var description = dgvEdit[(int)ColumnIdxEnum.ColumnTitle, rowNumber - 1].Value.ToString();
            if (description is not null)
            {
                if (description.Contains("Calibration Date") || 
                    description.Contains("Manufacturing Date") ||
                    description.Contains("Manufacture date") ||
                    description.Contains("Repair Date"))
                {
                    // Four digits, two for the calendar week and two for the year, as in the 0123
                    // shown.
                    dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowNumber - 1].ToolTipText = "wwyy (0123)";
                }

                if (description.Contains("Last Calibration Date") ||
                    description.Contains("Next Calibration Date") ||
                    description.Contains("Manufacturing Date (Exactmanufacturing_time)") ||
                    description.Contains("Last Service Memory Modification Date") || 
                    description.Contains("manufacturing_time"))
                {
                    dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowNumber - 1].ToolTipText = "yyyy-MM-dd HH:mm:ss (1970-01-01 00:00:00)";
                }
            }
        }

        /// <summary>
        /// Rewrites every Value cell from m_Value, discarding text typed but not yet written back.
        /// Rows whose id is not a key of both dictionaries are left as they are. The default and
        /// parameter buttons call it first so their values are laid over the stored state.
        /// </summary>
        private void RefreshValue()
        {
            var dataGridRows = dgvEdit.Rows.Count;
            for (var i = 0; i <= dataGridRows - 1; i++)
            {
                // A failed parse leaves valueId at 0, which then matches only an entry with key 0.
                int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                foreach (var resValue in m_OriginalValue)
                {
                    foreach (var value in m_Value)
                    {
                        if (resValue.Key == value.Key && value.Key == valueId)
                        {
                            // if the value type is DateTime, convert value.Value to date with YYYY-MM-DD HH:mm:ss format 
                            ValuesProcessingForShowingInFormEdit(resValue, value, out var stringResValue, out var stringValue);
                            dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = value.Value.Value == null ? "{NULL}" : stringValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The count since the last service is the total counter minus the counter stored at the
        /// last service, e.g. 1500 - 1200 shows 300. Both are widened to Int64 first, so a stored
        /// counter above the total shows a negative number.
        /// </summary>
        private void ShowTighteningCounterSinceLastService(Dictionary<int, ToolMemoryField> resource)
        {
            var result = Convert.ToInt64(m_TeldeviaService.GetTotalCounterSum(resource, m_GroupId)) - Convert.ToInt64(m_TeldeviaService.GetLastServiceCounter(resource, m_GroupId));
            txtTCount.Text = result.ToString();
        }

        private void ShowOverallCounter(Dictionary<int, ToolMemoryField> resource)
        {
            txtOverallCounter.Text = m_TeldeviaService.GetTotalCounterSum(resource, m_GroupId).ToString();
        }

        /// <summary>
        /// Called once per original entry; only an entry whose key equals one of the two field
        /// numbers changes a box, and a null value gives empty text.
        /// </summary>
        private void ShowIdentNrAndSerialNrInComboBox(KeyValuePair<int, ToolMemoryField> value, int? fieldNrOfIdentNr, int? fieldNrOfSerialNr)
        {
            if (value.Key == fieldNrOfIdentNr)
            {
                CmbMaterialNo.Text = value.Value.Value?.ToString();
            }
            if (value.Key == fieldNrOfSerialNr)
            {
                txtSerialNo.Text = value.Value.Value?.ToString();
            }
        }

        /// <summary>
        /// Scans the whole list and returns true when fieldNumber appears at least once; an empty
        /// list gives false.
        /// </summary>
        private bool IsParameterCrc(List<int> configList, int fieldNumber)
        {
            var result = false;
            for (var k = 0; k < configList.Count; k++)
            {
                if (fieldNumber == configList[k])
                {
                    result = true;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Builds display text for the original and the edited value by the same rules, so the two
        /// can be compared as text later. Example: the byte array {0x0A, 0xFF} becomes "0A-FF", the
        /// form the Raw case of WriteValueBackFromFormEdit splits again.
        /// </summary>
        private void ValuesProcessingForShowingInFormEdit(KeyValuePair<int, ToolMemoryField> valueOri, KeyValuePair<int, ToolMemoryField> valueEdit, out string stringOri, out string stringEdit)
        {
            // if the value type is DateTime, convert value.Value to date with YYYY-MM-DD HH:mm:ss format
            if (valueOri.Value.Value != null && valueOri.Value.Value is DateTime)
            {
                DateTime valueBack = (DateTime)valueOri.Value.Value;
                // The quoted separators make '-' and ':' literal, so the text reads yyyy-MM-dd
                // HH:mm:ss under any culture.
                stringOri = valueBack.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
            }
            else if (valueOri.Value.Value != null && valueOri.Value.Value is byte[])
            {
                stringOri = BitConverter.ToString((byte[])valueOri.Value.Value);
            }
            else
            {
                // A null value becomes an empty string here; SetGridData and RefreshValue show
                // {NULL} instead in that case.
                stringOri = Convert.ToString(valueOri.Value.Value, CultureInfo.InvariantCulture);
            }

            if (valueEdit.Value.Value != null && valueEdit.Value.Value is DateTime)
            {
                DateTime valueBack = (DateTime)valueEdit.Value.Value;
                stringEdit = valueBack.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
            }
            else if (valueEdit.Value.Value != null && valueEdit.Value.Value is byte[])
            {
                stringEdit = BitConverter.ToString((byte[])valueEdit.Value.Value);
            }
            else
            {
                stringEdit = Convert.ToString(valueEdit.Value.Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Sets changeMarker to true when the two values differ and never back to false. A null
        /// original differs from any non-null edit, a byte[] original is compared element by
        /// element, and anything else uses Equals on the boxed value.
        /// </summary>
        private void CompareObjectAndSetChangeMarker(ref bool changeMarker, object origValue, object editValue, TrdMemoryDataType dataType)
        {
            if (origValue == null)
            {
                if (origValue != editValue)
                {
                    changeMarker = true;
                }
            }
            else
            {
                // An edited value of null always counts as a change against a byte array.
                if (origValue is byte[])
                {
                    if (editValue != null)
                    {
                        if (!CheckEquality((byte[])origValue, (byte[])editValue))
                        {
                            changeMarker = true;
                        }
                    }
                    else
                    {
                        changeMarker = true;
                    }
                }
                else
                {
                    if (!(origValue.Equals(editValue)))
                    {
                        changeMarker = true;
                    }
                }
            }
        }

        /// <summary>
        /// SequenceEqual checks length and elements in order, so {1, 2} and {1, 2, 3} differ.
        /// </summary>
        private static bool CheckEquality<T>(T[] first, T[] second)
        {
            return first.SequenceEqual(second);
        }

        /// <summary>
        /// Paints columns 0 to 3 of one row in layers, each later step overriding earlier ones:
        /// base color by level, lime on Value for a change, base green again for an invalid value
        /// when the user is level 2 or more, red on white on Value for an invalid value, and grey
        /// on Original Value for a null original. rowNumber is one-based.
        /// </summary>
        private void SetDataGridViewBackColor(int rowNumber, int? userLevelForBackColor, bool isReadMarkedNeeded, bool isRegExWrong, bool isOriginalNull)
        {
            // A field without a required level is treated as level 3, so its row is salmon for
            // every user whose stored level is below 3, including a caller at level 3, stored as
            // 2.
            if (userLevelForBackColor is null)
            {
                userLevelForBackColor = 3;
            }

            // if userlevel of user too low
            if (m_UserLevel < userLevelForBackColor)
            {
                // Salmon is the color of the txtReadOnly legend box; the green (192, 255, 192)
                // below is the color of txtEdit.
                for (ushort k = 0; k < ColumnLengthForColor - 1; k++)
                {
                    dgvEdit[k, rowNumber - 1].Style.BackColor = Color.LightSalmon;
                    dgvEdit[k, rowNumber - 1].Style.ForeColor = Color.Black;
                }
            }
            else
            {
                for (ushort k = 0; k < ColumnLengthForColor - 1; k++)
                {
                    dgvEdit[k, rowNumber - 1].Style.BackColor = Color.FromArgb(192, 255, 192);
                    dgvEdit[k, rowNumber - 1].Style.ForeColor = Color.Black;
                }
            }
            // Only the Value cell gets the lime change mark, matching the txtChanged legend box.
            if (isReadMarkedNeeded)
            {
                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowNumber - 1].Style.BackColor = Color.Lime;
                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowNumber - 1].Style.ForeColor = Color.Black;
            }
            // For users at level 2 or more an invalid row is repainted in the editable green even
            // where its level made it salmon, in line with SetDataGridViewReadOnly, which keeps
            // such rows editable.
            if (m_UserLevel >= 2)
            {
                if (isRegExWrong)
                {
                    for (ushort k = 0; k < ColumnLengthForColor - 1; k++)
                    {
                        dgvEdit[k, rowNumber - 1].Style.BackColor = Color.FromArgb(192, 255, 192);
                        dgvEdit[k, rowNumber - 1].Style.ForeColor = Color.Black;
                    }
                }
            }
            // Red on white matches the txtWarning legend box and is applied at every level.
            if (isRegExWrong)
            {
                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowNumber - 1].Style.ForeColor = Color.Red;
                dgvEdit[(int)ColumnIdxEnum.ColumnValue, rowNumber - 1].Style.BackColor = Color.White;
            }
            // Grey matches the txtNotAvailable legend box and marks only the Original Value cell.
            if (isOriginalNull)
            {
                dgvEdit[(int)ColumnIdxEnum.ColumnOriginalValue, rowNumber - 1].Style.BackColor = Color.DarkGray;
                dgvEdit[(int)ColumnIdxEnum.ColumnOriginalValue, rowNumber - 1].Style.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Only ever sets ReadOnly to true; rows whose level the user meets stay editable as added.
        /// When the level is too low, a user at level 2 or more still gets an invalid row editable
        /// so it can be corrected, while a user below 2 never does. Example: field level 3, user
        /// level 2, value failing its pattern: the row stays editable.
        /// </summary>
        private void SetDataGridViewReadOnly(int rowNumber, int? userLevelForReadOnly, bool isRegExWrong)
        {
            if (userLevelForReadOnly is null)
            {
                userLevelForReadOnly = 3;
            }

            // if userlevel of user too low
            if (m_UserLevel < userLevelForReadOnly)
            {
                if (m_UserLevel >= 2)
                {
                    if (isRegExWrong == false)
                    {
                        dgvEdit.Rows[rowNumber - 1].ReadOnly = true;
                    }
                }
                else
                {
                    dgvEdit.Rows[rowNumber - 1].ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Recolors only the Value cell of each row from the grid text: lime when the trimmed Value
        /// text differs from the trimmed original text, otherwise the row's base color copied from
        /// the Title cell, then red on white when the text fails the row's pattern. Any exception,
        /// such as a pattern that does not parse, is logged and shown instead of being passed on.
        /// </summary>
        private void UpdateBackgroundColor()
        {
            try
            {
                var dataGridRows = this.dgvEdit.Rows.Count;
                for (var i = 0; i <= dataGridRows - 1; i++)
                {
                    // SetGridData puts text into every Original cell, {NULL} or a value, so this
                    // ToString has a value to work on.
                    var oriValue = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value.ToString();
                    var editValue = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value?.ToString();

                    var regEx = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnRegEx)].Value?.ToString();

                    // " 5" and "5" count as equal after Trim; a null Value cell never equals the
                    // original text, so it is marked as changed.
                    if (oriValue?.Trim().Equals(editValue?.Trim()) == false)
                    {
                        dgvEdit[(int)ColumnIdxEnum.ColumnValue, i].Style.BackColor = Color.Lime;
                        dgvEdit[(int)ColumnIdxEnum.ColumnValue, i].Style.ForeColor = Color.Black;
                    }
                    else
                    {
                        // Copying the Title cell's color restores whichever base, sky-blue or
                        // yellow color the row was given, since Title is painted along with the
                        // row.
                        dgvEdit[(int)ColumnIdxEnum.ColumnValue, i].Style.BackColor = dgvEdit[(int)ColumnIdxEnum.ColumnTitle, i].Style.BackColor;
                        dgvEdit[(int)ColumnIdxEnum.ColumnValue, i].Style.ForeColor = Color.Black;
                    }

                    if (regEx != null)
                    {
                        // Patterns are not anchored unless they contain ^ and $, so a match
                        // anywhere in the text passes.
                        var regex = new System.Text.RegularExpressions.Regex(regEx);
                        var valueText = Convert.ToString(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value, CultureInfo.InvariantCulture);
                        if (valueText != null)
                        {
                            var match = regex.Match(valueText);
                            if (!(match.Success))
                            {
                                dgvEdit[(int)ColumnIdxEnum.ColumnValue, i].Style.ForeColor = Color.Red;
                                dgvEdit[(int)ColumnIdxEnum.ColumnValue, i].Style.BackColor = Color.White;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Log.Log(ex, LogLevelEnum.lvError);
                MessageBox.Show(ex.ToString(), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Every finished cell edit recolors all rows, not only the edited one.
        /// </summary>
        private void DataGridViewEdit_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            UpdateBackgroundColor();
        }

        /// <summary>
        /// Closes without converting grid text into m_Value; changes the counter buttons already
        /// made through m_TeldeviaService remain in m_Value.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Cancel clicked.", LogLevelEnum.lvInfo);
            Close();
        }

        /// <summary>
        /// Copies edited values into the entries of the passed dictionary that share a key with
        /// m_Value; keys missing from m_Value keep their values. The ToolMemoryField objects of the
        /// passed dictionary are changed in place.
        /// </summary>
        internal void GetChangedValue(ref Dictionary<int, ToolMemoryField> value)
        {
            foreach (var keyValueBefore in value)
            {
                foreach (var edited in m_Value)
                {
                    if (keyValueBefore.Key == edited.Key)
                    {
                        keyValueBefore.Value.Value = edited.Value.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: values are converted and stored first, the service stamp is applied to
        /// m_Value only after that, and the form closes with OK only when conversion succeeded;
        /// otherwise it stays open for correction.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Ok Clicked.", LogLevelEnum.lvInfo);
            if (WriteValueBackFromFormEdit())
            {
                m_Log.Log("Value accepted.", LogLevelEnum.lvInfo);

                // if current tool group to be edited is not in the servicestamp list, then do not stamp again.
                var serviceStampList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                // Stamps only when at least one row's Value text differs from its original text.
                StampServiceIfParaChanged(serviceStampList);

                // DialogResult is set only on this path, so a caller waiting for OK sees it only
                // after m_Value holds the converted values.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Tests every row against its definition's pattern and logs each failure without stopping,
        /// so the log names all invalid fields; the result is false if any row failed.
        /// </summary>
        private bool CheckValueBeforeWritingBack()
        {
            var result = true;
            var dataGridRows = dgvEdit.Rows.Count;
            for (var i = 0; i <= dataGridRows - 1; i++)
            {
                int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                foreach (var value in m_Value)
                {
                    foreach (var definition in m_Definitions)
                    {
                        if (value.Key == valueId && value.Key == definition.ValueID)
                        {
                            //Check if value which is written in grid is according to Regular Expression
                            var editValue = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value?.ToString();

                            if (!CheckPlausibilityWithRegEx(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value, definition.ValidationRegEx))
                            {
                                var warningMsg = $"Check with regular expression: Field number {value.Key} is invalid.";
                                m_Log.Log(warningMsg, LogLevelEnum.lvInfo);
                                // The loop carries on after a failure so the remaining rows are
                                // logged too.
                                result = false;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts the Value text of each row to the definition's data type and stores it in
        /// m_Value, but only after every row passed its pattern. Rows showing {NULL} are skipped
        /// and keep their stored value. A conversion failure is reported for that row and makes the
        /// result false, while the other rows still get their new values.
        /// </summary>
        private bool WriteValueBackFromFormEdit()
        {
            var success = true;
            var dataGridRows = dgvEdit.Rows.Count;
            if (CheckValueBeforeWritingBack())
            {
                for (var i = 0; i <= dataGridRows - 1; i++)
                {
                    int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                    foreach (var value in m_Value)
                    {
                        foreach (var definition in m_Definitions)
                        {
                            if (value.Key == valueId && value.Key == definition.ValueID)
                            {
                                if (dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value?.ToString() != "{NULL}")
                                {
                                    try
                                    {
                                        switch (definition.DataType)
                                        {
                                            case TrdMemoryDataType.String:
                                                var trimString = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value?.ToString();
                                                // Strings are trimmed before storing; a null cell
                                                // becomes an empty string.
                                                value.Value.Value = trimString?.Trim() ?? "";
                                                break;
                                            case TrdMemoryDataType.Float:
                                                // The invariant culture reads "1.5" as 1.5 whatever
                                                // the system culture is.
                                                value.Value.Value = Convert.ToSingle(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value, CultureInfo.InvariantCulture);
                                                break;
                                            case TrdMemoryDataType.UInt32:
                                                // Text out of range throws OverflowException,
                                                // which the catch below reports.
                                                value.Value.Value = Convert.ToUInt32(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value);
                                                break;
                                            case TrdMemoryDataType.Int32:
                                                // The integer conversions parse with the current
                                                // culture and throw on text outside the type's
                                                // range, e.g. 300 for UInt8 below, which the catch
                                                // reports.
                                                value.Value.Value = Convert.ToInt32(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value);
                                                break;
                                            case TrdMemoryDataType.UInt16:
                                                value.Value.Value = Convert.ToUInt16(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value);
                                                break;
                                            case TrdMemoryDataType.Int16:
                                                value.Value.Value = Convert.ToInt16(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value);
                                                break;
                                            case TrdMemoryDataType.UInt8:
                                                value.Value.Value = Convert.ToByte(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value);
                                                break;
                                            case TrdMemoryDataType.UnixDateTime:
                                                // Text such as the yyyy-MM-dd HH:mm:ss shown in the
                                                // grid is parsed into a DateTime with the current
                                                // culture.
                                                value.Value.Value = Convert.ToDateTime(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value);
                                                break;
                                            case TrdMemoryDataType.Raw:
                                                // Reverses the hex display, e.g. "0A-FF" gives
                                                // {0x0A, 0xFF}; a cell holding something other than
                                                // a string makes the cast throw, which the catch
                                                // reports.
                                                var bytes = ((string)dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value).Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
                                                value.Value.Value = bytes;
                                                break;
                                            default:
                                                // An unknown data type shows a stop message and
                                                // leaves the value unchanged, without making the
                                                // result false.
                                                MessageBox.Show($"{Properties.Resources.Field_number_} {value.Key}.\r\n{Properties.Resources.This_data_type_defined_in_the_DataFieldDefinitionAsync_for_this_group_cannot_be_recognized_}", MessageBoxCaption, MessageBoxButtons.OK,
                                                    MessageBoxIcon.Stop);
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The log gets the full exception text in English; the
                                        // message box uses the localized resource string for the
                                        // same field.
                                        string warningMsg = $"After OK is clicked in Edit, write values back to the object. Field number: {valueId} meets error.\r\n\r\n{ex}";
                                        m_Log.Log(warningMsg, LogLevelEnum.lvError);
                                        warningMsg = string.Format(Properties.Resources.After_OK_is_clicked_in_Edit__write_values_back_to_the_object__Field_number___0__meets_error_, valueId) + "\r\n\r\n" + ex;
                                        MessageBox.Show(warningMsg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        success = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Nothing is converted when any row fails its pattern; the failing rows are the
                // ones CheckValueBeforeWritingBack logged.
                success = false;
                //Please correct the warning before clicking OK.

                var message = Properties.Resources.Please_correct_the_warning_or_the_warnings_before_clicking_OK_;
                MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return success;
        }

        /// <summary>
        /// Returns true when there is no pattern or when the text matches it. A null object becomes
        /// an empty string first and is tested like one, while {NULL} is tested as its literal
        /// text.
        /// </summary>
        private bool CheckPlausibilityWithRegEx(object editedValue, string regEx)
        {
            var check = true;
            // ReSharper disable once PossibleNullReferenceException
            if (regEx != null)
            {
                var regex = new System.Text.RegularExpressions.Regex(regEx);
                var valueText = Convert.ToString(editedValue, CultureInfo.InvariantCulture);
                if (valueText != null)
                {
                    var match = regex.Match(valueText);
                    if (!(match.Success))
                    {
                        check = false;
                    }
                }
            }
            return check;

        }

        /// <summary>
        /// Compares the trimmed original and Value text of each row, as UpdateBackgroundColor does,
        /// and calls StampService once if any row differs.
        /// </summary>
        private void StampServiceIfParaChanged(List<int> serviceStampList)
        {
            var dataGridRows = dgvEdit.Rows.Count;
            var changed = false;
            for (var i = 0; i <= dataGridRows - 1; i++)
            {
                var oriValue = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value?.ToString();
                var editValue = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value?.ToString();
                if (oriValue?.Trim().Equals(editValue?.Trim()) == false)
                {
                    changed = true;
                }
            }

            if (changed)
            {
                // m_Value is passed by ref, so StampService may replace the dictionary as well as
                // change its entries.
                m_TeldeviaService.StampService(serviceStampList, ref m_Value, false);
            }
        }

        /// <summary>
        /// Fills only the Default Value column with the server defaults for the material number in
        /// the combo, so they can be compared; no Value cell changes. A loaded parameter file is
        /// dropped, so Set Parameters will ask for one again.
        /// </summary>
        private void btnShowDefaultValue_Click(object sender, EventArgs e)
        {
            m_JsonRows = null;
            m_Log.Log("Button Show Default Value clicked.", LogLevelEnum.lvInfo);

            var currentMatNo = CmbMaterialNo.Text.Trim();
            var dataGridRows = dgvEdit.Rows.Count;

            //Remove the values before showing new Data
            for (var i = 0; i <= dataGridRows - 1; i++)
            {
                // The column is cleared before the request, so a failed or empty lookup leaves no
                // stale defaults behind.
                dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnDefaultValue)].Value = null;
            }

            try
            {
                // An empty combo shows a message and sends no request.
                if (currentMatNo != "")
                {
                    // .Result blocks the UI thread until the server answers and wraps any failure
                    // in an AggregateException, which is why the first catch looks at
                    // InnerException.
                    var defValueFromServer = m_ApiClient.DefaultDataValueAsync(Environment.UserName, currentMatNo).Result;
                    for (var i = 0; i <= dataGridRows - 1; i++)
                    {
                        int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                        foreach (var defValueWebItm in defValueFromServer)
                        {
                            // Matching is by ValueID; defaults for ids without a grid row are
                            // ignored, and if several match one row the last one wins.
                            if (defValueWebItm.ValueID == valueId)
                            {
                                dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnDefaultValue)].Value = defValueWebItm.DefaultValue.Trim();
                            }
                        }
                    }
                }
                else
                {
                    string message = Properties.Resources.The_material_number_is_not_available_ + "\r\n" + Properties.Resources.Please_select_the_material_number_;
                    System.Windows.Forms.MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (AggregateException ex)
            {
                if (ex.InnerException is ApiException apiException)
                {
                    // A 404 is told apart by looking the number up in the full material list: a
                    // known number means no defaults are stored for it, an unknown one means the
                    // number itself is wrong.
                    if (apiException.StatusCode == 404)
                    {
                        if(CheckIfMatNoInDb(currentMatNo))
                        {
                            m_Log.Log("No default values were found for this material number: " + currentMatNo, LogLevelEnum.lvError);
                            MessageBox.Show(string.Format(Properties.Resources.No_default_values_were_found_for_this_material_number___0_, currentMatNo), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            m_Log.Log("The material number cannot be found!", LogLevelEnum.lvError);
                            MessageBox.Show(Properties.Resources.The_material_number_cannot_be_found_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    else
                    {
                        m_Log.Log(apiException.Message, LogLevelEnum.lvError);
                        MessageBox.Show(apiException.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    // A failure without an answer, such as a network error, is shown as well:
                    // a rethrow here would pass the handler below and end the program.
                    m_Log.Log(ex.InnerException?.Message ?? ex.Message, LogLevelEnum.lvError);
                    MessageBox.Show(ex.InnerException?.Message ?? ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                m_Log.Log(ex.Message, LogLevelEnum.lvError);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Fetches the full material list on each call, keeps it in m_MaterialDatasetAll and
        /// compares trimmed numbers ordinally, so case matters: "ab" does not match "AB". An empty
        /// number returns false without a request.
        /// </summary>
        private bool CheckIfMatNoInDb(string matNo) 
        {
            if (matNo != "")
            {
                m_MaterialDatasetAll = m_ApiClient.MaterialDatasetAsync(Environment.UserName, 0).Result;
                if (m_MaterialDatasetAll != null)
                {

                    foreach (var md in m_MaterialDatasetAll)
                    {
                        if (string.CompareOrdinal(md.MatNo.Trim(), matNo.Trim()) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the field named by index 8 of the special list as a UInt16, lets FormServiceData
        /// edit it, then writes the result into the Value cell, stamps the date and user rows and
        /// recolors. m_Value only gets the new value when OK is pressed.
        /// </summary>
        private void btnServiceData_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Set Service Data clicked.", LogLevelEnum.lvInfo);
            var isServiceDataExist = false;
            var dataGridRows = dgvEdit.Rows.Count;
            ushort serviceData = 0;
            try
            {
                for (var i = 0; i <= dataGridRows - 1; i++)
                {
                    int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                    // If the field appears in several rows the last one read wins.
                    // isServiceDataExist is set before the conversion, so text that fails to
                    // convert still opens the dialog, starting from the 0 set in the catch.
                    if (m_SpecialFunctionFieldList[8] == valueId)
                    {
                        isServiceDataExist = true;
                        // Text such as "70000" or "abc" cannot become a UInt16 and throws, ending
                        // the scan and landing in the catch.
                        serviceData = Convert.ToUInt16(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value);
                    }
                }
            }
            catch (Exception ex)
            {
                serviceData = 0;
                m_Log.Log($"The Service Data ( Field No. {m_SpecialFunctionFieldList[8]} ) is invalid. Please correct it." + "\r\n\r\n" + ex.Message, LogLevelEnum.lvError);
                MessageBox.Show($"The Service Data ( Field No.{m_SpecialFunctionFieldList[8]} ) is invalid. Please correct it." + "\r\n\r\n" + ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // A 0 at index 8 means no service data field, and nothing further happens.
            if (m_SpecialFunctionFieldList[8] != 0)
            {
                if (!isServiceDataExist)
                {
                    m_Log.Log($"Cannot find the ServiceData (Field No.{m_SpecialFunctionFieldList[8]}) in group {m_GroupId}!", LogLevelEnum.lvError);
                    MessageBox.Show(string.Format(Properties.Resources.Cannot_find_the_ServiceData__Field_No__0___in_group__1__, m_SpecialFunctionFieldList[8], m_GroupId), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // show FormServiceData
                    using var serviceDataForm = new FormServiceData(m_SpecialFunctionFieldList[8], serviceData);
                    // Only OK writes back; every row holding that field number is updated, stamped
                    // and recolored.
                    if (serviceDataForm.ShowDialog() == DialogResult.OK)
                    {
                        for (var r = 0; r <= dataGridRows - 1; r++)
                        {
                            int.TryParse(dgvEdit.Rows[r].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                            if (m_SpecialFunctionFieldList[8] == valueId)
                            {
                                dgvEdit.Rows[r].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = serviceDataForm.ServiceData;

                                // if current tool group to be edited is not in the servicestamp list, then do not stamp.
                                var serviceStampList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                                StampServiceAfterSettingDefaultValuesOrServiceData(serviceStampList);

                                UpdateBackgroundColor();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds protected fields, those in setDefaultOnlyIfEmptyFieldList that also have a server
        /// default, whose current Value is not a factory default. Only a caller at level 3 is
        /// asked, with Yes, No and Cancel and the field numbers joined by commas, e.g. 27, 31;
        /// everyone else gets No without a prompt, so their protected fields keep their data. With
        /// no such field the result is No as well.
        /// </summary>
        private DialogResult AskSetAllDefaultValues(ICollection<DefaultDataValue> defaultValues, List<int> setDefaultOnlyIfEmptyFieldList)
        {
            var dr = DialogResult.No;
            var dataGridRows = dgvEdit.Rows.Count;
            var nonEmptyFieldNo = new List<int>();
            for (var i = 0; i <= dataGridRows - 1; i++)
            {
                int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                foreach (var defValueWebItm in defaultValues)
                {
                    if (defValueWebItm.ValueID == valueId)
                    {
                        var setNonEmptyFieldList = false;
                        for (var k = 0; k < setDefaultOnlyIfEmptyFieldList.Count; k++)
                        {
                            if (valueId == setDefaultOnlyIfEmptyFieldList[k])
                            {
                                setNonEmptyFieldList = true;
                                break;
                            }
                        }

                        // For Example: when set the default values for value with ValueID = 27, the value of "mincounterlsc"(The Tightening Counter since last service) should not changed.
                        if (setNonEmptyFieldList)
                        {
                            // What counts as empty here is decided by IsStringFactoryDefaultValue
                            // on the current cell text.
                            if (!m_SpecialSettings.IsStringFactoryDefaultValue((string)dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value))
                            {
                                nonEmptyFieldNo.Add(valueId);
                            }
                        }
                    }
                }
            }

            if (nonEmptyFieldNo.Count > 0)
            {
                // m_SetOverallCounterAvailable doubles as the check for the caller's original
                // level 3.
                if (m_SetOverallCounterAvailable)
                {
                    var warningMsg = Properties.Resources.Do_you_also_want_to_overwrite_the_existing_data_of_the_following_parameters_with_default_values_+ "\r\n";
                    warningMsg = warningMsg + "\r\n";
                    warningMsg = warningMsg + Properties.Resources.Field_number_ + " ";
                    for (var i = 0; i < nonEmptyFieldNo.Count; i++)
                    {
                        warningMsg = warningMsg + nonEmptyFieldNo[i];
                        if (i < nonEmptyFieldNo.Count - 1)
                        {
                            warningMsg = warningMsg + ", ";
                        }
                    }

                    dr = MessageBox.Show(warningMsg, MessageBoxCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                }
                else
                {
                    dr = DialogResult.No;
                }
            }

            return dr;
        }

        /// <summary>
        /// Replaces Value cells with the server defaults for the selected material number, then
        /// derives manufacturing dates, stamps the service date and user rows, and recolors. The
        /// grid is first reset from m_Value, so unsaved typing is lost.
        /// </summary>
        private void btnSetDefaultValue_Click(object sender, EventArgs e)
        {
            // Set to default value will destroy the data which was displayed with Set parameter. So the Json file read from Set Parameter is set to NULL
            m_JsonRows = null;

            m_Log.Log("Button Set Default Values clicked.", LogLevelEnum.lvInfo);
            var currentMatNo = CmbMaterialNo.Text.Trim();
            try
            {
                // RefreshValue and UpdateBackgroundColor bring Value text and colors back to the
                // stored state, so defaults are laid over m_Value and not over earlier grid edits.
                RefreshValue();
                UpdateBackgroundColor();
                // Fields in this list only take a default when they hold a factory default, unless
                // the level 3 caller agrees below.
                var setDefaultOnlyIfEmptyFieldList = m_SpecialSettings.GetSetDefaultOnlyIfEmptyFieldList(m_GroupId);

                if (currentMatNo != "")
                {
                    try
                    {
                        var defValueFromServer = m_ApiClient.DefaultDataValueAsync(Environment.UserName, currentMatNo).Result;
                        var dataGridRows = dgvEdit.Rows.Count;

                        // The question is asked once, before any cell changes; Cancel leaves the
                        // grid as reset above.
                        var setAllDrresult = AskSetAllDefaultValues(defValueFromServer, setDefaultOnlyIfEmptyFieldList);
                        if (setAllDrresult != DialogResult.Cancel)
                        {
                            for (var i = 0; i <= dataGridRows - 1; i++)
                            {
                                int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                                foreach (var defValueWebItm in defValueFromServer)
                                {
                                    if (defValueWebItm.ValueID == valueId)
                                    {
                                        var setNonEmptyFieldList = false;
                                        for (var k = 0; k < setDefaultOnlyIfEmptyFieldList.Count; k++)
                                        {
                                            if (valueId == setDefaultOnlyIfEmptyFieldList[k])
                                            {
                                                setNonEmptyFieldList = true;
                                                break;
                                            }
                                        }

                                        // For Example: when set the default values for value with ValueID = 27, the value of "mincounterlsc"(The Tightening Counter since last service) should not changed.
                                        if (setNonEmptyFieldList)
                                        {
                                            // A protected field takes the default when it holds a
                                            // factory default, or when the level 3 caller answered
                                            // Yes; No keeps its value.
                                            if(m_SpecialSettings.IsStringFactoryDefaultValue((string)dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value))
                                            {
                                                dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = defValueWebItm.DefaultValue.Trim();
                                            }
                                            else if (setAllDrresult == DialogResult.Yes)
                                            {
                                                dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = defValueWebItm.DefaultValue.Trim();
                                            }
                                        }
                                        else
                                        {
                                            // Fields outside the protected list always take the
                                            // trimmed default.
                                            dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = defValueWebItm.DefaultValue.Trim();
                                        }
                                    }
                                }
                            }


                            // if current tool group to be edited is not in the settedmanudateconfig list, then default value should not be set.
                            var manufactureDateList = m_TeldeviaService.GetManufacturingDateConfigList(m_GroupId);
                            // Runs after the defaults are in, so it sees the new date cells.
                            SetManufacturingDate(manufactureDateList);

                            // if current tool group to be edited is not in the servicestamp list, then do not stamp.
                            var serviceStampList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                            // Stamp date and user go in after the dates are derived, replacing any
                            // defaults for those rows.
                            StampServiceAfterSettingDefaultValuesOrServiceData(serviceStampList);

                            // The final recolor compares the new Value text with the originals.
                            UpdateBackgroundColor();
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // The same 404 handling as Show Default Value; any other inner failure is
                        // rethrown to the outer catch, which shows its message.
                        if (ex.InnerException is ApiException apiException)
                        {
                            if (apiException.StatusCode == 404)
                            {
                                if (CheckIfMatNoInDb(currentMatNo))
                                {
                                    m_Log.Log("No default values were found for this material number: " + currentMatNo, LogLevelEnum.lvError);
                                    MessageBox.Show(string.Format(Properties.Resources.No_default_values_were_found_for_this_material_number___0_, currentMatNo), MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    m_Log.Log("The material number cannot be found!", LogLevelEnum.lvError);
                                    MessageBox.Show(Properties.Resources.The_material_number_cannot_be_found_, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                            else
                            {
                                m_Log.Log(apiException.Message, LogLevelEnum.lvError);
                                MessageBox.Show(apiException.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else throw;
                    }
                }
                else
                {
                    var message = Properties.Resources.The_material_number_is_not_available_ + "\r\n" + Properties.Resources.Please_select_the_material_number_;
                    System.Windows.Forms.MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }


            }
            catch (Exception ex)
            {
                m_Log.Log(ex.Message, LogLevelEnum.lvError);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// configList[1] names the row that gets the current local time as yyyy-MM-dd HH:mm:ss and
        /// configList[2] the row that gets the Windows user name, so the list needs at least three
        /// entries. Only grid cells change here.
        /// </summary>
        private void StampServiceAfterSettingDefaultValuesOrServiceData(List<int> configList)
        {
            var dataGridRows = dgvEdit.Rows.Count;
            for (var i = 0; i <= dataGridRows - 1; i++)
            {
                int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                // Each row is checked against both entries, so every row with either field number
                // is updated.
                if ( valueId == configList[1])
                {
                    dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = (DateTime.Now).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
                }

                if (valueId == configList[2])
                {
                    dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = Environment.UserName;
                }
            }
        }

        /// <summary>
        /// Fills empty manufacturing date fields. configList must hold exactly three field numbers:
        /// [0] the last modification date, [1] the week-year date (wwyy) and [2] the exact date. A
        /// cell's text is taken only when it matches the row's pattern; otherwise its variable
        /// stays null for IsStringFactoryDefaultValue to judge.
        /// </summary>
        internal void SetManufacturingDate(List<int> configList)
        {
            var row1 = 0;
            var row2 = 0;
            string? modDate1 = null;
            string? modDate2 = null;
            string? lastModificationDate = null;
            var row1FieldFound = false;
            var row2FieldFound = false;
            var lastModificationDateFound = false;
            try
            {
                // Any count other than three leaves every date cell unchanged.
                if (configList.Count == 3)
                {
                    var dataGridRows = dgvEdit.Rows.Count;
                    for (int i = 0; i <= dataGridRows - 1; i++)
                    {
                        int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);

                        if (valueId == configList[0])
                        {
                            lastModificationDateFound = true;
                            // CheckValue needs a pattern: a row without one gives false and its
                            // value is not taken.
                            if (CheckValue(i))
                            {
                                lastModificationDate = (string)dgvEdit.Rows[i].Cells[(int)ColumnIdxEnum.ColumnValue].Value;
                            }
                        }

                        if (valueId == configList[1])
                        {
                            row1FieldFound = true;
                            row1 = i;
                            if( CheckValue(i))
                            {
                                modDate1 = (string)dgvEdit.Rows[i].Cells[(int)ColumnIdxEnum.ColumnValue].Value;
                            }
                        }

                        if (valueId == configList[2])
                        {
                            row2FieldFound = true;
                            row2 = i;
                            if (CheckValue(i))
                            {
                                modDate2 = (string)dgvEdit.Rows[i].Cells[(int)ColumnIdxEnum.ColumnValue].Value;
                            }
                        }
                    }

                    //  if row1 is found
                    if (row1FieldFound)
                    {
                        // The week-year is filled only when its current value is a factory
                        // default. With an exact date present and its year between 2000 and the
                        // current year, that date's week and year are used; with both empty, the
                        // last modification date or now is used; otherwise the cell stays as it
                        // is.
                        if (m_SpecialSettings.IsStringFactoryDefaultValue(modDate1))
                        {
                            // set manufacturing date to mod_date_1 or to current time
                            var dfi = DateTimeFormatInfo.CurrentInfo;
                            var cal = dfi.Calendar;

                            // Without an exact-date row the week-year comes from the last
                            // modification date or from now.
                            if (row2FieldFound)
                            {
                                if(m_SpecialSettings.IsStringFactoryDefaultValue(modDate2))
                                {
                                    // set manufacturing date to mod_date_2 or to current time
                                    SetManufacturingDateFromNowOrLastServiceDate(lastModificationDateFound, lastModificationDate, row1);
                                }
                                else
                                {
                                    // Select Last Service Date from mod_date_1 and mod_date_2, than calculate the manufacturing date from it
                                    if (Convert.ToDateTime(modDate2).Year >= 2000 && Convert.ToDateTime(modDate2).Year <= DateTime.Now.Year)
                                    {
                                        // Weeks below 10 get a leading zero, so the result always
                                        // has four characters. Example: 2024-02-01 falls in week 5
                                        // and gives "05" + "24" = "0524".
                                        var calenderWeekFstPart = cal.GetWeekOfYear(Convert.ToDateTime(modDate2), dfi.CalendarWeekRule, dfi.FirstDayOfWeek).ToString();
                                        if (calenderWeekFstPart.Length < 2)
                                        {
                                            calenderWeekFstPart = "0" + calenderWeekFstPart;
                                        }

                                        dgvEdit.Rows[row1].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = calenderWeekFstPart +
                                                                                                           Convert.ToDateTime(modDate2).Year.ToString().Substring(2, 2);
                                    }
                                } 
                            }
                            else
                            {
                                // set manufacturing date to current time
                                SetManufacturingDateFromNowOrLastServiceDate(lastModificationDateFound, lastModificationDate, row1);
                            }
                        }
                    }

                    // set manufacturing date(exact) to mod_date_1 or mod_date_2 or to current time
                    if (row2FieldFound)
                    {
                        // The exact date is filled only when it holds a factory default. modDate1
                        // was read before the week-year step wrote its cell, so a week-year filled
                        // just above does not feed this step.
                        if (m_SpecialSettings.IsStringFactoryDefaultValue(modDate2))
                        {
                            if (row1FieldFound)
                            {
                                if (m_SpecialSettings.IsStringFactoryDefaultValue(modDate1))
                                {
                                    SetManufacturingDateExactFromNowOrLastServiceDate(lastModificationDateFound, lastModificationDate, row2);
                                }
                                else
                                {
                                    // Select Last Service Date from mod_date_1 and mod_date_2
                                    // example: calweek, the first part of the manufacturing date(base 10): 11,  year, the second part of the manufacturing date(base 10):03
                                    var calweek = Convert.ToUInt16(modDate1?.Substring(0, 2));
                                    // Decodes wwyy, e.g. "1103" gives week 11 and year 3, then
                                    // 2003; years 90 to 99 map to the 1900s. Text that is too
                                    // short or not numeric throws and ends in the catch below.
                                    var year = Convert.ToUInt16(modDate1?.Substring(2, 2));
                                    if (year >= 90)
                                    {
                                        year += 1900;

                                    }
                                    else
                                    {
                                        year += 2000;
                                    }

                                    // The exact date is the Monday starting that ISO week, at
                                    // midnight; week 11 of 2003 gives 2003-03-10 00:00:00.
                                    var dt = GetIsoWeekStartDate(calweek, year);
                                    dgvEdit.Rows[row2].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = dt.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
                                } 
                            }
                            else
                            {
                                // set manufacturing date(exact)to mod_date_1 or to current time
                                SetManufacturingDateExactFromNowOrLastServiceDate(lastModificationDateFound, lastModificationDate, row2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var warningMsg = ex.Message;
                m_Log.Log(warningMsg, LogLevelEnum.lvError);
                MessageBox.Show(warningMsg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns true only when the row has a pattern and the Value text matches it; unlike
        /// CheckPlausibilityWithRegEx, a row without a pattern gives false.
        /// </summary>
        private bool CheckValue(int row)
        {
            var check = false;
            var regEx = dgvEdit.Rows[row].Cells[((int)ColumnIdxEnum.ColumnRegEx)].Value?.ToString();
            if (regEx != null)
            {
                var regex = new System.Text.RegularExpressions.Regex(regEx);
                var valueText = Convert.ToString(dgvEdit.Rows[row].Cells[((int)ColumnIdxEnum.ColumnValue)].Value, CultureInfo.InvariantCulture);
                if (valueText != null)
                {
                    var match = regex.Match(valueText);
                    if (match.Success)
                    {
                        check = true;
                    }
                }
            }
            return check;
        }

        /// <summary>
        /// Writes wwyy into dateRow. With no last modification field, or one holding a factory
        /// default, the current week is used; otherwise that date's week, but only for years 2000
        /// to now, else the cell is left unchanged. Week numbers follow the current culture's
        /// calendar, week rule and first day of week.
        /// </summary>
        private void SetManufacturingDateFromNowOrLastServiceDate(bool lastModificationDateFound, string? lastModificationDate, int dateRow)
        {
            var dfi = DateTimeFormatInfo.CurrentInfo;
            var cal = dfi.Calendar;
            if (lastModificationDateFound)
            {
                if(m_SpecialSettings.IsStringFactoryDefaultValue(lastModificationDate))
                {
                    var calenderWeekFstPart = cal.GetWeekOfYear(DateTime.Now, dfi.CalendarWeekRule, dfi.FirstDayOfWeek).ToString();
                    if (calenderWeekFstPart.Length < 2)
                        calenderWeekFstPart = "0" + calenderWeekFstPart;
                    dgvEdit.Rows[dateRow].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = calenderWeekFstPart + DateTime.Now.Year.ToString().Substring(2, 2);
                }
                else
                {
                    // Years outside 2000 to the current year leave the cell as it was.
                    if (Convert.ToDateTime(lastModificationDate).Year >= 2000 && Convert.ToDateTime(lastModificationDate).Year <= DateTime.Now.Year)
                    {
                        var calenderWeekFstPart = cal.GetWeekOfYear(Convert.ToDateTime(lastModificationDate), dfi.CalendarWeekRule, dfi.FirstDayOfWeek).ToString();
                        if (calenderWeekFstPart.Length < 2)
                            calenderWeekFstPart = "0" + calenderWeekFstPart;
                        dgvEdit.Rows[dateRow].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = calenderWeekFstPart + Convert.ToDateTime(lastModificationDate).Year.ToString().Substring(2, 2);
                    }
                }
            }
            else
            {
                //set manufacturing date to current time
                var calenderWeekFstPart = cal.GetWeekOfYear(DateTime.Now, dfi.CalendarWeekRule, dfi.FirstDayOfWeek).ToString();
                if (calenderWeekFstPart.Length < 2)
                    calenderWeekFstPart = "0" + calenderWeekFstPart;
                dgvEdit.Rows[dateRow].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = calenderWeekFstPart + DateTime.Now.Year.ToString().Substring(2, 2);
            }
        }

        /// <summary>
        /// Writes the exact date: the last modification text copied as it stands, or the current
        /// time when that field is missing or holds a factory default. No year range applies here,
        /// unlike the week-year step.
        /// </summary>
        private void SetManufacturingDateExactFromNowOrLastServiceDate(bool lastModificationDateFound, string? lastModificationDate, int dateExactRow)
        {
            if (lastModificationDateFound)
            {
                if(m_SpecialSettings.IsStringFactoryDefaultValue(lastModificationDate))
                {
                    dgvEdit.Rows[dateExactRow].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = DateTime.Now.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
                }
                else
                {
                    // The text is copied without parsing or reformatting.
                    dgvEdit.Rows[dateExactRow].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = lastModificationDate;
                }
            }
            else
            {
                dgvEdit.Rows[dateExactRow].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = DateTime.Now.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
            }
        }

        /// <summary>
        /// Returns the Monday of ISO week calendarWeek. It finds the Thursday nearest to 1 January,
        /// steps whole weeks from it and goes back three days. Example for 2003: 1 January is a
        /// Wednesday, firstThursday is 2 January in week 1, week 11 steps 10 weeks to 13 March and
        /// the result is Monday 10 March.
        /// </summary>
        internal static DateTime GetIsoWeekStartDate(ushort calendarWeek, ushort year)
        {
            var jan1 = new DateTime(year, 1, 1);
            // DayOfWeek counts Sunday as 0 and Thursday as 4, so the offset runs from -2
            // (Saturday) to 4 (Sunday) and firstThursday falls between 30 December and 5 January.
            var daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;
            var firstThursday = jan1.AddDays(daysOffset);

            var cal = new GregorianCalendar();
            // ISO rules: weeks start on Monday and week 1 holds at least four days of the new
            // year.
            var firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var weekNum = calendarWeek;
            // For a year starting on Friday or Saturday the Thursday found lies in late December
            // with a week number above 1, so no week is taken off. For 2021 it is 31 December 2020
            // in week 53; week 1 steps one week to 7 January and gives Monday 4 January.
            if (firstWeek <= 1)
            {
                weekNum -= 1;
            }
            var result = firstThursday.AddDays(weekNum * 7);
            // firstThursday plus the weeks lands on the Thursday of the target week; three days
            // back is its Monday.
            return result.AddDays(-3);
        }

        /// <summary>
        /// After a confirmed reset, m_TeldeviaService resets the counter since the last service in
        /// m_Value and stamps with true, then the grid is rebuilt, so the new counter shows at once
        /// and any unsaved Value text is discarded.
        /// </summary>
        private void btnTCReset_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Reset for tightening counter since last service clicked.", LogLevelEnum.lvInfo);
            var msg = Properties.Resources.Before_resetting_the_service_counter__have_all_the_maintenance_been_done_;
            // No leaves m_Value and the grid untouched.
            var dr = MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.Yes)
            {
                m_TeldeviaService.ResetTighteningCounterSinceLastService(ref m_Value, m_GroupId);
                var serviceStamp = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                m_TeldeviaService.StampService(serviceStamp, ref m_Value, true);
                SetGridData();
            }
        }

        /// <summary>
        /// Sets the total counter in m_Value from the text box: 0 takes the reset path and any
        /// other number is passed as the value, and both paths stamp the service. Text that is not
        /// a UInt32, such as "-1" or "abc", shows a message. The grid is rebuilt in every case,
        /// even after an error.
        /// </summary>
        private void btnOverallCounter_Click(object sender, EventArgs e)
        {
            try
            {
                var expectedValue = txtOverallCounter.Text;
                // An empty box shows a message and changes nothing.
                if (expectedValue != "")
                {
                    var serviceStamp = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                    if (Convert.ToUInt32(expectedValue) == 0)
                    {
                        m_TeldeviaService.SetTotalRundownCounter(ref m_Value, m_GroupId, true, 0);
                        m_TeldeviaService.StampService(serviceStamp, ref m_Value, false);
                        m_Log.Log("The overall counter will be reset to zero.", LogLevelEnum.lvInfo);
                    }
                    else
                    {
                        var value = Convert.ToUInt32(expectedValue);
                        m_TeldeviaService.SetTotalRundownCounter(ref m_Value, m_GroupId, false, value);
                        m_TeldeviaService.StampService(serviceStamp, ref m_Value, false);
                        m_Log.Log("The overall counter will be set with an expected value " + expectedValue, LogLevelEnum.lvInfo);
                    }
                }
                else
                {
                    string warningMsg = Properties.Resources.Please_enter_your_expected_value_in_the_text_field_above_;
                    MessageBox.Show(warningMsg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                string warningMsg = Properties.Resources.Please_enter_a_valid_value_ + "\r\n\r\n" + ex.Message;
                MessageBox.Show(warningMsg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            SetGridData();
        }

        /// <summary>
        /// A click on a Value cell starts editing at once instead of waiting for a second click;
        /// read-only cells only become current.
        /// </summary>
        private void DataGridViewEdit_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == ((int)ColumnIdxEnum.ColumnValue))
            {
                // BeginEdit works on the current cell, so the clicked cell is made current first.
                dgvEdit.CurrentCell = dgvEdit[e.ColumnIndex, e.RowIndex];
                if ((dgvEdit.CurrentCell.ReadOnly == false))
                {
                    // The true argument selects all existing text in the editor, so typing
                    // replaces it.
                    dgvEdit.BeginEdit(true);
                    if (dgvEdit.CurrentCell.Value != null)
                    {
                        if (dgvEdit.CurrentCell.Value.ToString() is not null)
                        {
                            dgvEdit[e.ColumnIndex, e.RowIndex].Selected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a file dialog only while jsonFile is still null, so a file already loaded is
        /// reused. The file must be a JSON object and its "rows" array becomes the result. Cancel
        /// or a missing "rows" gives false; a file that is not valid JSON, or whose root is not an
        /// object, is reported and also gives false.
        /// </summary>
        private bool ReadTsiparFile(ref JToken[] jsonFile)
        {
            var success = false;
            try
            {
                if (jsonFile == null)
                {
                    // read file of tsipar
                    using var file = new OpenFileDialog() { Title = "Please selcet a tsipar file", Filter = @"TELDEVIA Parameter(*.tsipar)|*.tsipar" };

                    if (file.ShowDialog() == DialogResult.OK)
                    {
                        var path = file.FileName;
                        using (var streamReader = File.OpenText(path))
                        using (var jsonTextReader = new JsonTextReader(streamReader))
                        {
                            var jObject = (JObject)JToken.ReadFrom(jsonTextReader);
                            // A missing "rows" key gives null here, which makes the method return
                            // false below.
                            jsonFile = jObject["rows"]?.ToArray();
                        }
                    }
                }

                if (jsonFile != null)
                {
                    success = true;
                    m_Log.Log("tsipar file read.", LogLevelEnum.lvInfo);
                }
            }
            catch (Exception ex)
            {
                const string warningMsg = "This selected file has errors.";
                m_Log.Log(warningMsg + "\r\n\r\n" + ex.Message, LogLevelEnum.lvError);
                var msg = Properties.Resources.This_selected_file_has_errors_ + "\r\n\r\n" + ex.Message;
                MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return success;
        }

        /// <summary>
        /// Puts each file row's value into the Default Value column of the matching grid row, for
        /// comparison only. Date fields stored as seconds since 1970 are shown as text, e.g. 3600
        /// becomes 1970-01-01 01:00:00. Any failure stops the remaining rows and is shown.
        /// </summary>
        private void ShowParaWithFile()
        {
            try
            {
                for (var rowNr = 0; rowNr < m_JsonRows?.Length; rowNr++)
                {
                    // A file row that is not an object makes the cast throw and ends the whole
                    // loop in the catch.
                    var nextJsonRowObj = (JObject)m_JsonRows[rowNr];
                    var value = Convert.ToString(nextJsonRowObj?.GetValue("value"), CultureInfo.InvariantCulture);
                    // A missing item or group key converts from null to 0, so a file row without a
                    // group can match only the group-90 case below.
                    ushort item = Convert.ToUInt16(nextJsonRowObj?.GetValue("item"));
                    ushort group = Convert.ToUInt16(nextJsonRowObj?.GetValue("group"));
                    var chip = Convert.ToString(nextJsonRowObj?.GetValue("chip"));

                    var dataGridRows = dgvEdit.Rows.Count;
                    for (var i = 0; i <= dataGridRows - 1; i++)
                    {
                        int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                        //put the id into old format
                        var strValueId = valueId.ToString();
                        // The grid id splits into its last two digits as item and the rest as
                        // group, e.g. 1203 gives item 3 and group 12. An id below 100 leaves no
                        // group digits, the conversion throws, and the import ends in the catch.
                        var itemNumber = Convert.ToUInt16(strValueId.Substring(strValueId.Length - 2));
                        var groupNumber = Convert.ToUInt16(strValueId.Substring(0, strValueId.Length - 2));

                        foreach (var definition in m_Definitions)
                        {
                            // Matches by item, group and chip against both the file row and the
                            // definition; or, for grid ids in group 90, by item alone when the
                            // definition has no group and the file row's group reads as 0, which
                            // is how rows written by BuildTsiparFile without a group come back.
                            if (item == itemNumber && group == groupNumber && itemNumber == definition.ItemNr && groupNumber == definition.GroupNr && chip == definition.Chip
                                || item == itemNumber && itemNumber == definition.ItemNr && groupNumber == 90 && definition.GroupNr == null && group ==0)
                            {
                                if (!string.IsNullOrEmpty(value)) 
                                {
                                    // An empty or missing value leaves the Default cell as the
                                    // caller cleared it.
                                    dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnDefaultValue)].Value = value.Trim();
                                    if ( definition.DataType == TrdMemoryDataType.UnixDateTime)
                                    {
                                        // Seconds are read as UInt32, so a negative number or one
                                        // above 4294967295 throws and ends the import.
                                        uint seconds = Convert.ToUInt32(value.Trim(), CultureInfo.InvariantCulture);
                                        DateTime time = new DateTime(1970, 01, 01).AddSeconds(seconds);
                                        dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnDefaultValue)].Value = time.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
                                    }
                                }
                                // Stops at the first matching definition for this grid row.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Log.Log(ex.Message, LogLevelEnum.lvError);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Works like ShowParaWithFile but writes into the Value column, and only for fields whose
        /// required level is at most 2 or whose current value fails its pattern. A definition with
        /// no level passes only through the pattern test, since a null level compared with 2 is
        /// false.
        /// </summary>
        private void SetParaWithFile()
        {
            try
            {
                for (var rowNr = 0; rowNr < m_JsonRows?.Length; rowNr++)
                {
                    var nextJsonRowObj = (JObject)m_JsonRows[rowNr];
                    var value = Convert.ToString(nextJsonRowObj?.GetValue("value"), CultureInfo.InvariantCulture);
                    ushort item = Convert.ToUInt16( nextJsonRowObj?.GetValue("item"));
                    ushort group = Convert.ToUInt16(nextJsonRowObj?.GetValue("group"));
                    var chip = Convert.ToString(nextJsonRowObj?.GetValue("chip"));

                    var dataGridRows = dgvEdit.Rows.Count;
                    for (var i = 0; i <= dataGridRows - 1; i++)
                    {
                        int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                        //put the id into old format
                        var strValueId = valueId.ToString();
                        var itemNumber = Convert.ToUInt16(strValueId.Substring(strValueId.Length - 2));
                        var groupNumber = Convert.ToUInt16(strValueId.Substring(0, strValueId.Length - 2));

                        foreach (var definition in m_Definitions)
                        {
                            if (item == itemNumber && group == groupNumber && itemNumber == definition.ItemNr && groupNumber == definition.GroupNr && chip == definition.Chip
                                || item == itemNumber && itemNumber == definition.ItemNr && groupNumber == 90 && definition.GroupNr == null && group == 0 )
                            {
                                // Example: a field needing level 3 keeps a valid value but takes
                                // the file's value when its current value is invalid.
                                if (definition.UserLevel <= 2 || !CheckPlausibilityWithRegEx(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value, definition.ValidationRegEx))
                                {
                                    // which value can be set?
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        // The trimmed file value goes in as text; for a date field
                                        // it is then replaced by its formatted form.
                                        dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = value.Trim();
                                        if (definition.DataType == TrdMemoryDataType.UnixDateTime)
                                        {
                                            uint seconds = Convert.ToUInt32(value.Trim(),CultureInfo.InvariantCulture);
                                            DateTime time = new DateTime(1970, 01, 01).AddSeconds(seconds);
                                            dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnValue)].Value = time.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
                                        }
                                    }
                                    // The break sits inside the level and pattern test, so a
                                    // definition that matches but fails that test lets later
                                    // definitions be tried for the same grid row.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Log.Log(ex.Message, LogLevelEnum.lvError);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Clears all defaults, drops any loaded file and always asks for a new one, so the file
        /// shown is the one Set Parameters then reuses.
        /// </summary>
        private void btnShowParameters_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Show parameters clicked.", LogLevelEnum.lvInfo);
            // assign all parameters to default
            var dataGridRows = dgvEdit.Rows.Count;
            for (int i = 0; i <= dataGridRows - 1; i++)
            {
                // Cleared even if the file dialog is cancelled afterwards.
                dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnDefaultValue)].Value = null;
            }

            // select a tsipar file
            m_JsonRows = null;
            // when the file selected successfully
            if (ReadTsiparFile(ref m_JsonRows))
            {
                ShowParaWithFile();
            }
        }

        /// <summary>
        /// Reuses the file loaded by Show Parameters while m_JsonRows still holds it, otherwise
        /// asks for one. The grid is reset from m_Value first, so file values replace stored ones
        /// and not earlier typing; stamping and recoloring follow as after default values.
        /// </summary>
        private void btnSetParameters_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Set parameters clicked.", LogLevelEnum.lvInfo);
            // Runs before any file is read, so even a cancelled file dialog discards unsaved Value
            // text.
            RefreshValue();
            // if the file has been already read
            if (m_JsonRows == null)
            {
                // select a tsipar file, when the file selected successfully
                if (ReadTsiparFile(ref m_JsonRows))
                {
                    SetParaWithFile();
                    var serviceStampList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                    StampServiceAfterSettingDefaultValuesOrServiceData(serviceStampList);

                    UpdateBackgroundColor();
                }
            }
            else
            {
                SetParaWithFile();
                var serviceStampList = m_TeldeviaService.GetServiceStampConfigList(m_GroupId);
                StampServiceAfterSettingDefaultValuesOrServiceData(serviceStampList);

                UpdateBackgroundColor();
            }
        }

        /// <summary>
        /// Writes the current grid as a parameter file chosen in a save dialog; cancelling the
        /// dialog builds nothing.
        /// </summary>
        private void btnSaveParameters_Click(object sender, EventArgs e)
        {
            m_Log.Log("Button Save parameters clicked.", LogLevelEnum.lvInfo);

            // Get Parameters and save them into tsipar file
            using var file = new SaveFileDialog() { Title = "save a tsipar file", Filter = @"TELDEVIA Parameter(*.tsipar)|*.tsipar" };
            if (file.ShowDialog() == DialogResult.OK)
            {
                // build a json object for writing to the file
                var jsonpar = new JObject();
                // The file is built from the Original Value column, so it holds the values read
                // from the tool, not the grid edits. An existing file is overwritten, but only
                // when every row was built.
                if (BuildTsiparFile(ref jsonpar))
                {
                    var path = file.FileName;
                    // write it back into a json file
                    File.WriteAllText(path, JsonConvert.SerializeObject(jsonpar, Formatting.Indented));
                }
            }
        }

        /// <summary>
        /// The inverse of the import. Each row becomes {type, chip, group, item, value}, with dates
        /// as whole seconds since 1970-01-01 ("1970-01-02 00:00:00" gives 86400). A null original
        /// gets a null value, which the import skips. Only the types in the switch are exported;
        /// others show a message and are written with a null value. A row that fails to convert
        /// is shown and returns false, with no "rows" in tsipar.
        /// </summary>
        private bool BuildTsiparFile(ref JObject tsipar)
        {
            try
            {
                var rows = new JArray();
                var dataGridRows = dgvEdit.Rows.Count;
                for (int i = 0; i <= dataGridRows - 1; i++)
                {
                    int.TryParse(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnFieldNumber)].Value.ToString(), out var valueId);
                    //put the id into old format
                    var strValueId = valueId.ToString();
                    // The same split as the import: last two digits as item, the rest as group, so
                    // an id below 100 throws and BuildTsiparFile returns false.
                    var itemNumber = Convert.ToUInt16(strValueId.Substring(strValueId.Length - 2));
                    var groupNumber = Convert.ToUInt16(strValueId.Substring(0, strValueId.Length-2));

                    foreach (var definition in m_Definitions)
                    {
                        // An exact group match is tried first; the else-if covers group-90 ids
                        // whose definition has no group.
                        if (itemNumber == definition.ItemNr && groupNumber == definition.GroupNr)
                        {
                            var jsonRowObj = new JObject();
                            // Grouped rows carry the fixed type text plus the definition's chip,
                            // group and item; group-90 rows below carry only item and value.
                            jsonRowObj.Add("type", "eelib");
                            jsonRowObj.Add("chip", definition.Chip);
                            jsonRowObj.Add("group", definition.GroupNr);
                            jsonRowObj.Add("item", definition.ItemNr);
                            JToken? valueObj = null;
                            if (dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value.ToString() == "{NULL}")
                            {
                                jsonRowObj.Add("value", null);
                            }
                            else
                            {
                                switch (definition.DataType)
                                {
                                    case TrdMemoryDataType.String:
                                        valueObj = dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value.ToString();
                                        break;
                                    case TrdMemoryDataType.Float:
                                        valueObj = Convert.ToSingle(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value, CultureInfo.InvariantCulture);
                                        break;
                                    case TrdMemoryDataType.UInt8:
                                    case TrdMemoryDataType.UInt16:
                                    case TrdMemoryDataType.UInt32:
                                        // UInt8, UInt16 and UInt32 values are all written as
                                        // UInt32 numbers.
                                        valueObj = Convert.ToUInt32(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value);
                                        break;
                                    case TrdMemoryDataType.UnixDateTime:
                                        // A date before 1970-01-01 gives negative seconds, which
                                        // Convert.ToUInt32 rejects, so the whole export fails and
                                        // reports it.
                                        valueObj = Convert.ToUInt32((Convert.ToDateTime(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value) -
                                                                     new DateTime(1970, 1, 1)).TotalSeconds);
                                        break;
                                    default:
                                        MessageBox.Show($"{Properties.Resources.Field_number_} {definition.ItemNr}.\r\n{Properties.Resources.This_data_type_defined_in_the_DataFieldDefinitionAsync_for_this_group_cannot_be_recognized_}", MessageBoxCaption, MessageBoxButtons.OK,
                                            MessageBoxIcon.Stop);
                                        break;
                                }

                                jsonRowObj.Add("value", valueObj);

                            }

                            rows.Add(jsonRowObj);
                            // Only the first matching definition yields a file row; a grid row
                            // without a matching definition is left out of the file.
                            break;
                        }
                        else if ( itemNumber == definition.ItemNr && groupNumber == 90 && definition.GroupNr == null)
                        {
                            // if the data with item number only exist, then this data belongs together with this line
                            var jsonRowObj = new JObject();
                            // No type, chip or group is written for these rows, so the import
                            // reads their group as 0.
                            jsonRowObj.Add("item", definition.ItemNr);
                            JToken? valueObj = null;
                            if (dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value.ToString() == "{NULL}")
                            {
                                jsonRowObj.Add("value", null);
                            }
                            else
                            {
                                switch (definition.DataType)
                                {
                                    case TrdMemoryDataType.UInt32:
                                        valueObj = Convert.ToUInt32(dgvEdit.Rows[i].Cells[((int)ColumnIdxEnum.ColumnOriginalValue)].Value);
                                        break;
                                    default:
                                        MessageBox.Show($"{Properties.Resources.Field_number_} {definition.ItemNr}.\r\n{Properties.Resources.This_data_type_defined_in_the_DataFieldDefinitionAsync_for_this_group_cannot_be_recognized_}", MessageBoxCaption, MessageBoxButtons.OK,
                                            MessageBoxIcon.Stop);
                                        break;
                                }

                                jsonRowObj.Add("value", valueObj);

                            }

                            rows.Add(jsonRowObj);
                            break;
                        }
                    }
                }

                tsipar.Add("rows", rows);
                return true;
            }
            catch (Exception ex)
            {
                m_Log.Log(ex.Message, LogLevelEnum.lvError);
                MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// True for groups 0x06, 0x07, 0x08, 0x0E, 0x10 and 0x12; SetGridData uses it to enable the
        /// three parameter file buttons.
        /// </summary>
        private bool IsTcpTool()
        {
            return m_GroupId == 0x06  || m_GroupId == 0x07 || m_GroupId == 0x08 || m_GroupId == 0x0E || m_GroupId == 0x10 || m_GroupId == 0x12;
        }
    }
}
