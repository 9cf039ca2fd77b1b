using System;
using System.Collections.Generic;
using ZALLENIX.MelnoFen;
using System.Windows.Forms;
using System.Linq;
using TransducerLib.Models;
using System.Globalization;

namespace ToolServiceInterface
{
    /// <summary>
    /// This class offers API methods to read and manipulate data which is necessary for the service management.
    /// </summary>
    /// <remarks>
    /// .NET 8 has to be installed.
    /// </remarks>
    public class TeldeviaService
    {
        private const byte DefinedLengthOfSpecialFunctionFieldList = 9;
        private readonly ICollection<MaterialGroup> m_Groups;
        private readonly LogBuch m_Log;
        private const string MessageBoxCaption = "Tool Service Interface";
        /// <summary>
        /// Constructor for the <c>TeldeviaService</c> class.
        /// </summary>
        /// <param name="groups"> The <c>ICollection<MaterialGroup></c> collection object holds the <c>MaterialGroup</c> items.</param>
        /// <param name="log">The <c>LogBuch</c> object provides the write-access to the log file.</param>
        public TeldeviaService(ICollection<MaterialGroup> groups, LogBuch log)
        {
            m_Groups = groups;
            m_Log = log;
        }
        /// <summary>
        /// Call this service method from the <c>SaveConfig()</c> method in the <c>ToolGuiWindow</c> class. It increments the actual service state by one. 
        /// </summary>
        /// <param name="configList">This parameter holds 4 elements. <br/>
        /// The service field number is on position [0] of the <c>configList</c>. <br/>
        /// The timestamp field number is on position [1] of the <c>configList</c>. <br/>
        /// The tool operator field number is on position [2] of the <c>configList</c>. <br/>
        /// The date of last service field number is on position [3] of the <c>configList</c>. <br/>
        /// </param>
        /// <param name="resource"> The <c>resource</c> parameter is of the type collection of <c>ToolMemoryField</c> items <br/>
        /// and holds the actual status or configuration values for the offline program.</param>
        /// <returns>
        /// void
        /// </returns>
        /// <include file='TELDEVIA_SetServiceFlag_OPTIONS_EXAMPLE.xml' path='example/main' />
        internal void SetServiceFlag(List<int> configList, ref Dictionary<int, ToolMemoryField> resource)
        {
            // Any list that does not have exactly four entries, including an empty one from an
            // incomplete configuration, leaves resource unchanged.
            if (configList.Count == 4)
            {
                foreach (var item in resource)
                {
                    if (item.Key == configList[0])
                    {
                        // Assigning item.Value.Value inside the foreach is allowed because only
                        // the stored ToolMemoryField object changes. The dictionary itself is not
                        // modified, so enumeration stays valid.
                        if (item.Value.Value is not null)
                        {
                            // The increment keeps the field's current type, ushort or otherwise
                            // byte. Both types wrap from 255 back to 0, so ushort fields never
                            // count past 255 either.
                            if (item.Value.Value is ushort)
                            {
                                if (Convert.ToUInt16(item.Value.Value) < 255)
                                    item.Value.Value = (ushort)(Convert.ToUInt16(item.Value.Value) + 1);
                                else
                                    item.Value.Value = (ushort)0;
                            }
                            else
                            {
                                if (Convert.ToByte(item.Value.Value) < 255)
                                    item.Value.Value = (byte)(Convert.ToByte(item.Value.Value) + 1);
                                else
                                    item.Value.Value = (byte)0;
                            }
                        }
                        else
                        {
                            // A field with no value yet starts at 1. Fields numbered above 100
                            // start as ushort, the others as byte.
                            if (item.Key > 100)
                            {
                                item.Value.Value = (ushort)1;
                            }
                            else
                            {
                                item.Value.Value = (byte)1;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Call this service method from the <c>SaveConfig()</c> method in the <c>ToolGuiWindow</c> class. It puts a timestamp and the windows user name into the parameter of the service configuration. Depending of the value of the <c>resetService</c> parameter the date of last service is set.
        /// </summary>
        /// <param name="configList">This parameter holds 4 elements. <br/>
        /// The service field number is on position [0] of the <c>configList</c>. <br/>
        /// The timestamp field number is on position [1] of the <c>configList</c>. <br/>
        /// The tool operator field number is on position [2] of the <c>configList</c>. <br/>
        /// The date of last service field number is on position [3] of the <c>configList</c>. <br/>
        /// </param>
        /// <param name="resource"> The <c>resource</c> parameter is of the type collection of <c>ToolMemoryField</c> items
        /// and holds the actual status or configuration values for the offline program.</param>
        /// <param name="resetService"> If the <c>resetService</c> parameter is <c>TRUE</c>, the date of last service is set to the current week and year. 
        /// If it is <c>FALSE</c> the date of last service remains unchanged.
        /// </param>
        /// <returns>
        /// void
        /// </returns>
        /// <include file='TELDEVIA_StampService_OPTIONS_EXAMPLE.xml' path='example/main' />
        internal void StampService(List<int> configList, ref Dictionary<int, ToolMemoryField> resource, bool resetService)
        {
            // An empty or short list from an incomplete configuration leaves resource unchanged.
            if (configList.Count == 4)
            {
                foreach (var item in resource)
                {
                    if (item.Key == configList[1])
                    {
                        // Formatting to whole seconds and parsing back drops the sub-second part,
                        // so 12:30:45.678 is stored as 12:30:45.000. Parse uses the current
                        // culture, which accepts this ISO-like pattern.
                        item.Value.Value = DateTime.Parse(DateTime.Now.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss"));
                    }
                    if (item.Key == configList[2])
                    {
                        item.Value.Value = Environment.UserName;
                    }
                    // The last-service date is written only on a reset. The timestamp and user are
                    // stamped on every call.
                    if (resetService)
                    {
                        if (item.Key == configList[3])
                        {
                            string serviceDate;
                            CreateLastRepairDate(out serviceDate);
                            item.Value.Value = serviceDate;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Call this service method from the <c>StampService()</c> method in this class. It creates the 4 digit string for the last service date with the pattern WWYY.
        /// </summary>
        /// <param name="dateOfLastRepair"> Returns the 4 digit string for the last service date with the pattern WWYY.</param>
        /// <returns>
        /// void
        /// </returns>
        internal void CreateLastRepairDate(out string dateOfLastRepair)
        {
            DateTimeFormatInfo dfi = DateTimeFormatInfo.CurrentInfo;
            System.Globalization.Calendar cal = dfi.Calendar;
            // The week number follows the current culture's calendar, week rule and first day of
            // week, so it can differ between machines.
            var strWeek = cal.GetWeekOfYear(DateTime.Now, dfi.CalendarWeekRule, dfi.FirstDayOfWeek).ToString();
            if (strWeek.Length < 2)
                strWeek = "0" + strWeek;

            // The result is the two-digit week followed by the last two digits of the year. For
            // example, week 7 in a year ending in 31 gives "0731".
            dateOfLastRepair = strWeek + DateTime.Now.Year.ToString().Substring(2, 2);
        }
        /// <summary>
        /// Call this service method from the <c>AdvancedOption_Load()</c> method and indirectly from the <c>SaveConfig()</c> method in the <c>ToolGuiWindow</c> class. 
        /// It returns the first four field numbers of the special function field list, which are needed for the service stamp.
        /// </summary>
        /// <remarks>
        /// If the special function field list is not completely predefined in the database, an empty list is returned.
        /// </remarks>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns>
        /// <c>List<int></c>
        /// </returns>
        internal List<int> GetServiceStampConfigList(int groupId)
        {
            List<int> idList = new List<int>();

            List<int> specialFunctionList = GetSpecialFunctionFieldList(groupId);

            // At least nine entries are required, even though only the first four are used. A
            // partially defined list therefore yields an empty result.
            if (specialFunctionList.Count >= DefinedLengthOfSpecialFunctionFieldList)
            {
                for (int i = 0; i < 4; i++)
                {
                    idList.Add(specialFunctionList[i]);
                }
            }
            return idList;
        }
        /// <summary>
        /// Call this service method from the <c>AdvancedOption_Load()</c> method and indirectly from the <c>SaveConfig()</c> method in the <c>ToolGuiWindow</c> class.
        /// It returns the field numbers which are needed for the production date of the tool.
        /// </summary>
        /// <remarks>
        /// If the special function field list is not completely predefined in the database, an empty list is returned.
        /// </remarks>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns>
        /// <c>List<int></c>
        /// </returns>
        internal List<int> GetManufacturingDateConfigList(int groupId)
        {
            List<int> idList = new List<int>();

            List<int> specialFunctionList = GetSpecialFunctionFieldList(groupId);

            if (specialFunctionList.Count >= DefinedLengthOfSpecialFunctionFieldList)
            {
                // The production date fields are index 1, the configuration timestamp, and indices
                // 6 and 7.
                idList.Add(specialFunctionList[1]);
                for (int i = 6; i < 8; i++)
                {
                    idList.Add(specialFunctionList[i]);
                }
            }

            return idList;
        }
        /// <summary>
        /// Call this service method from the <c>LoadConfig()</c> method in the <c>ToolGuiWindow</c> class.
        /// It extracts the value of the current total overall counter from the collection of resources.
        /// </summary>
        /// <param name="resource"> The <c>resource</c> parameter is of the type collection of <c>ToolMemoryField</c> items
        /// and holds the actual status or configuration values from the tool and offline program.</param>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns>
        /// <c>uint</c>
        /// </returns>
        internal uint GetTotalCounterSum(in Dictionary<int, ToolMemoryField> resource, int groupId)
        {
            uint result = 0;
            var idList = GetOverallCounterResetFieldList(groupId);

            // Fewer than two entries cannot happen after GetOverallCounterResetFieldList, because
            // that method returns an empty list instead. The result is then 0.
            if (idList.Count >= 2)
            {
                if (idList.Count >= 3)
                {
                    foreach (var item in resource)
                    {
                        int i = 0;

                        // Every entry except the last two is a low field and is added once. The
                        // entry at Count - 2 is the high field and is weighted by 2551. The last
                        // entry is the last-service counter, so it is not part of the sum.
                        for (i = 0; i < idList.Count - 2; i++)
                        {
                            if (item.Key == idList[i])
                            {
                                result += GetCounterValue(item, idList[i]);
                            }
                        }

                        // Here i equals idList.Count - 2 because the loop above has run to its
                        // end. This holds even when there are no low fields.
                        if (item.Key == idList[i])
                        {
                            result += GetCounterValue(item, idList[i]) * 2551;
                        }
                    }
                }
                else if (idList.Count == 2)
                {
                    foreach (var item in resource)
                    {
                        // idList.Count - 2 is index 0 here, the single total field.
                        if (item.Key == idList[idList.Count - 2])
                        {
                            result = GetCounterValue(item, idList[idList.Count - 2]);
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Call this service method from the <c>SaveConfig()</c> method in the <c>ToolGuiWindow</c> class. 
        /// It sets or calculates the current total rundown counter if the total rundown counter has been changed in the service dialog of our tool service software.
        /// Or it sets the current total rundown counter to zero when the runcounter is reset to zero in the service dialog of our tool service software.
        /// </summary>
        /// <param name="resource"> The <c>resource</c> parameter is of the type collection of <c>ToolMemoryField</c> items and holds the actual status or configuration values from the tool and offline program.</param>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <param name="setToZero">If set to <c>TRUE</c>, the counters for the service purpose are set to zero. If set to <c>FALSE</c>, the the new value of the user counter is calculated in the counters for the service purposes (Total rundown counter).</param>
        /// <param name="setValue"> The value that the counters for the service purpose are set to, if <c>setToZero</c> is <c>FALSE</c>.</param>
        /// <returns>
        /// void
        /// </returns>
        internal void SetTotalRundownCounter(ref Dictionary<int, ToolMemoryField> resource, int groupId, bool setToZero, uint setValue)
        {
            byte mid;
            byte low;
            // The total is split into a high part, stored as setValue / 2551, and a low part,
            // stored as setValue % 2551 and spread over the low fields. For example, setValue 5103
            // gives high 2 and lowValue 1.
            ushort lowValue = (ushort)(setValue % 2551);

            // The low part is spread as a base value mid plus one extra unit on each of the first
            // 'low' fields. lowValue is at most 2550, so mid is at most 255 and still fits in a
            // byte. For example, lowValue 1 gives mid 0 and low 1.
            mid = (byte)(lowValue / 10);
            low = (byte)(lowValue % 10);

            var idList = GetOverallCounterResetFieldList(groupId);
            if (idList.Count >= 2)
            {
                if (idList.Count >= 3)
                {
                    foreach (var item in resource)
                    {
                        int i = 0;
                        if (setToZero)
                        {
                            for (i = 0; i < idList.Count - 2; i++)
                            {
                                if (item.Key == idList[i])
                                {
                                    item.Value.Value = (byte)0;
                                }
                            }

                            // Here i equals idList.Count - 2, the high field, which is stored as
                            // ushort. The low fields above are stored as byte.
                            if (item.Key == idList[i])
                            {
                                item.Value.Value = (ushort)0;
                            }

                            // Fields 44 and 45 are cleared together with the split counter, each
                            // with its own stored type.
                            if (item.Key == 44)
                            {
                                item.Value.Value = (uint)0;
                            }
                            if (item.Key == 45)
                            {
                                item.Value.Value = (byte)0;
                            }
                        }
                        else
                        {
                            for (i = 0; i < idList.Count - 2; i++)
                            {
                                if (item.Key == idList[i])
                                {
                                    // Only the first 'low' low fields get mid + 1; the rest get
                                    // mid. For setValue 5103 the first low field gets 1, the
                                    // others 0, and the high field gets 2. GetTotalCounterSum then
                                    // reads this back as 1 + 2 * 2551 = 5103.
                                    if (i < low)
                                    {
                                        item.Value.Value = (byte)(mid + 1);
                                    }
                                    else
                                    {
                                        item.Value.Value = mid;
                                    }
                                }
                            }
                            // After the loop, i equals idList.Count - 2, so this matches the high
                            // field. The last list entry is the last-service counter and is left
                            // alone here.
                            if (item.Key == idList[i])
                            {
                                item.Value.Value = (ushort)(setValue / 2551);
                            }
                            if (item.Key == 44)
                            {
                                // Field 44 receives the total in hundreds, so setValue 5103 stores
                                // 51.
                                item.Value.Value = setValue / 100;
                            }
                        }

                    }
                }
                else if (idList.Count == 2)
                {
                    foreach (var item in resource)
                    {
                        // Both idList[0] and field 127 get the same unsplit total.
                        if (item.Key == idList[0])
                        {
                            if (setToZero)
                            {
                                item.Value.Value = (uint)0;
                            }
                            else
                            {
                                item.Value.Value = setValue;
                            }
                        }
                        if (item.Key == 127)
                        {
                            if (setToZero)
                            {
                                item.Value.Value = (uint)0;
                            }
                            else
                            {
                                item.Value.Value = setValue;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Call this service method from the <c>LoadConfig()</c> method in the <c>ToolGuiWindow</c> class. 
        /// It extracts the value of the last service counter from the collection of resources.
        /// </summary>
        /// <param name="resource">The <c>resource</c> parameter is of the type collection of <c>ToolMemoryField</c> items 
        /// and holds the actual status or configuration values from the tool and offline program.</param>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns>
        /// <c>uint</c>
        /// </returns>
        internal uint GetLastServiceCounter(in Dictionary<int, ToolMemoryField> resource, int groupId)
        {
            uint result = 0;

            var idList = GetOverallCounterResetFieldList(groupId);
            // The last entry of the list is always the last-service counter field.
            if (idList.Count >= 2)
            {
                foreach (var item in resource)
                {
                    if (item.Key == idList[idList.Count - 1])
                    {
                        result = GetCounterValue(item, idList[idList.Count - 1]);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Call this service method from the <c>GetTotalCounterSum()</c> and <c>GetLastServiceCounter()</c> methods in this class. 
        /// It extracts the value of a tool counter from the collection of resources.
        /// </summary>
        /// <param name="item">The key-value-pair of the resource list, which holds a <c>ToolMemoryField</c> item.</param>
        /// <param name="fieldNumber">This is the unique memory number of a tool counter.</param>
        /// <returns>
        /// <c>uint</c>
        /// </returns>
        internal uint GetCounterValue(KeyValuePair<int, ToolMemoryField> item, int fieldNumber)
        {
            uint result = 0;

            if (item.Key == fieldNumber)
            {
                // A null value reads as 0. Convert.ToUInt32 throws on a negative value or an
                // unconvertible one.
                if (item.Value.Value is not null)
                {
                    result = Convert.ToUInt32(item.Value.Value);
                }
            }

            return result;
        }
        /// <summary>
        /// Call this service method from the <c>ResetTighteningCounterSinceLastService()</c> method in this class. 
        /// It puts the value of the current total overall counter into the field of the last service counter in the collection of resources.
        /// </summary>
        /// <param name="resource">The <c>resource</c> parameter is of the type collection of <c>ToolMemoryField</c> items
        /// and holds the actual status or configuration values from the tool and offline program.</param>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns>
        /// void
        /// </returns>
        private void CopyTotalCounterToLastServiceCounter(ref Dictionary<int, ToolMemoryField> resource, int groupId)
        {
            var idList = GetOverallCounterResetFieldList(groupId);
            if (idList.Count >= 2)
            {
                foreach (var item in resource)
                {
                    if (item.Key == idList[idList.Count - 1])
                    {
                        // GetTotalCounterSum reads the counters as they are now.
                        // ResetTighteningCounterSinceLastService clears the LDRC counters first,
                        // so this copy happens after that reset.
                        item.Value.Value = GetTotalCounterSum(resource, groupId);
                    }
                }
            }
        }
        /// <summary>
        /// Call this service method from the <c>ResetTighteningCounterSinceLastService()</c> method in this class. 
        /// It checks whether the field number <c>9000</c> is contained in the passed list, which requires the check of the dependent counters.
        /// </summary>
        /// <param name="fieldNumberList">The <c>fieldNumberList</c> parameter must contain one or more field numbers of tightening counters</param>
        /// <returns>
        /// <c>bool</c>
        /// </returns>
        private bool IsDependentCounterCheckRequired(List<int> fieldNumberList)
        {
            bool result = false;
            if (fieldNumberList.Count != 0)
            {
                for (int i = 0; i < fieldNumberList.Count; i++)
                {
                    // The loop does not stop at the first match, but a single occurrence of 9000
                    // is enough.
                    if (fieldNumberList[i] == 9000)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Call this service method from the <c>SaveConfig()</c> method in the <c>ToolGuiWindow</c> class. 
        /// It resets all tightening counters in the collection of resources, which can contribute to the total tool counter.
        /// </summary>
        /// <remarks>First, this method determines all tightening counters in the material group config, which are predefined as counters in the service reset list. All predefined counters in that list are set to zero.<br/>
        /// In the second step, the method determines the value of the tool counter and writes that value into the field of the last service counter.
        /// </remarks>
        /// <param name="resource"> The <c>resource</c> parameter is of the type collection of <c>ToolMemoryField</c> items
        /// and holds the actual status or configuration values from the tool and offline program.</param>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns>
        /// void
        /// </returns>
        internal void ResetTighteningCounterSinceLastService(ref Dictionary<int, ToolMemoryField> resource, int groupId)
        {
            var idList = GetLdrcResetFieldList(groupId);
            if (idList.Count != 0)
            {
                // If the LDRC list contains the marker field 9000, the listed counters are only
                // cleared when one of the dependent counters 501 to 506 holds a value. Otherwise
                // they are cleared unconditionally.
                if (IsDependentCounterCheckRequired(idList))
                {
                    if (IsDependentCounterActive(resource))
                    {
                        SetDependentCounter(ref resource, idList);
                    }
                }
                else
                {
                    SetDependentCounter(ref resource, idList);
                }
            }
            // This runs even when the LDRC list is empty or the dependent check skips the reset.
            // The last-service counter is refreshed in every case.
            CopyTotalCounterToLastServiceCounter(ref resource, groupId);
        }
        /// <summary>
        /// Call this service method from the <c>ResetTighteningCounterSinceLastService()</c> method in this class. 
        /// This method check if one of the dependent counters (<c>501</c>, <c>502</c>, <c>503</c>, <c>504</c>, <c>505</c>, <c>506</c>) is 
        /// active. A dependent counter is active if it has a value in the collection of resources.
        /// </summary>
        private bool IsDependentCounterActive(Dictionary<int, ToolMemoryField> resource)
        {
            bool result = false;

            foreach (var kp in resource)
            {
                // A field counts as active only when its value is not null. A present field with a
                // null value does not count.
                int[] fieldNoWaveId = new int[] { 501, 502, 503, 504, 505, 506 };

                for (int i = 0; i < fieldNoWaveId.Length; i++)
                {
                    if (kp.Key == fieldNoWaveId[i])
                    {
                        if (kp.Value.Value is not null)
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Call this service method from the <c>ResetTighteningCounterSinceLastService()</c> method in this class. 
        /// Using this method, the passed fields in the collection of resources are reset to zero.
        /// </summary>
        private void SetDependentCounter(ref Dictionary<int, ToolMemoryField> resource, List<int> fieldNumberList)
        {
            if (fieldNumberList.Count != 0)
            {
                foreach (var kp in resource)
                {
                    for (int i = 0; i < fieldNumberList.Count; i++)
                    {
                        if (kp.Key == fieldNumberList[i])
                        {
                            if (kp.Value.Value is not null)
                            {
                                // The reset keeps each field's runtime type, so a byte stays a
                                // byte. Fields whose value is null are skipped. Any other type is
                                // logged and shown, and that field is left unchanged.
                                if (kp.Value.Value is byte)
                                {
                                    kp.Value.Value = (byte)0;
                                }
                                else if (kp.Value.Value is ushort)
                                {
                                    kp.Value.Value = (ushort)0;
                                }
                                else if (kp.Value.Value is uint)
                                {
                                    kp.Value.Value = (uint)0;
                                }
                                else
                                {
                                    string message = string.Format(Properties.Resources.The_type_of_the_parameter_with_field_nr___0__which_is_defined_in_the_LdrcResetFieldList_is_not_implemented_in_the_software_, kp.Key);
                                    m_Log.Log($"The type of the parameter with field nr. {kp.Key} which is defined in the LdrcResetFieldList is not implemented in the software.", LogLevelEnum.ERROR, "");
                                    // The error is both logged and shown in a modal box, so this
                                    // reset blocks the UI thread until the box is closed.
                                    _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Call this service method from the <c>ResetTighteningCounterSinceLastService()</c> method in this class. 
        /// Using this method, all tightening counters are retrieved from the material group configuration, which contribute to the total
        /// of the tool counter and can be reset if its value should be nullified by the service plan.
        /// </summary>
        private List<int> GetLdrcResetFieldList(int groupId)
        {
            List<int> resetFieldList = new List<int>();
            try
            {
                // Every group with a matching Id contributes, so duplicate Ids concatenate their
                // lists.
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        string? list = item.LdrcResetFieldList;
                        if (list is not null)
                        {
                            string[] parts = list.Split(',');
                            for (int i = 0; i < parts.Length; i++)
                            {
                                parts[i] = parts[i].Trim();
                                // Empty pieces from doubled or trailing commas are skipped. A
                                // non-numeric piece makes int.Parse throw, and the catch then
                                // drops the numbers parsed before it, so no counter is reset.
                                if (parts[i] != "")
                                {
                                    resetFieldList.Add(int.Parse(parts[i]));
                                }
                            }
                        }
                    }
                }
                // An empty result is reported to the log and the user, but it is still returned.
                // The caller then skips the counter reset.
                if (resetFieldList.Count == 0)
                {
                    string message = "LdrcResetFieldList is not predefined in the DB for this group.";
                    m_Log.Log(message, LogLevelEnum.ERROR, "");
                    message = Properties.Resources.LdrcResetFieldList_is_not_predefined_in_the_DB_for_this_group_;
                    _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                string message = $"LdrcResetFieldList is incorrectly defined in the DB for this group.\r\n\r\n{ex}";
                m_Log.Log(message, LogLevelEnum.ERROR, "");
                message = Properties.Resources.LdrcResetFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ + "\r\n\r\n" + ex;
                _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                resetFieldList.Clear();
            }
            return resetFieldList;
        }
        /// <summary>
        /// Call this service method from the <c>AdvancedOption_Load()</c> method in the <c>ToolGuiWindow</c> class. 
        /// Using this method, all parameters are retrieved from the material group configuration, which are needed for the service management 
        /// of the tool like the <c>Total Rundown counter</c> or the <c>Date of last service</c>.
        /// </summary>
        /// <remarks>Due to the nine entries in this parameter, an access index must be chosen for readidg the parameters in the resource collection.  
        /// If an entry is missing, the service field is deactivated during the program start of the offline software, and the function cannot be used.
        /// <para>
        /// Index 0: <c>Service status in tool #1</c>.<br/>
        /// Index 1: Timestamp of last tool configuration (<c>#13</c>). The timestamp of last tool configuration represents the date of 
        /// the tool production and is converted to the fifth index.<br/>
        /// Index 2: (<c>timestamp od service status</c>).<br/>
        /// Index 3: (<c>tool user</c>).<br/>
        /// Index 4: (<c>automatic tightening counter overall</c>).<br/>
        /// Index 5: (<c>Total rundown counter</c>). <br/>
        /// Index 6: Used counter (<c>#44</c>). <br/>
        /// index 7: Number of the extension tool. <br/>
        /// </para>
        /// </remarks>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns>A list object which contains the special function field numbers, or an empty list if they are not completely defined.</returns>
        internal List<int> GetSpecialFunctionFieldList(int groupId)
        {
            List<int> specialFunctionFieldList = new List<int>();
            try
            {
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        string? list = item.SpecialFunctionFieldList;
                        if (list is not null)
                        {
                            string[] parts = list.Split(',');
                            for (int i = 0; i < parts.Length; i++)
                            {
                                parts[i] = parts[i].Trim();
                                if (parts[i] != "")
                                {
                                    specialFunctionFieldList.Add(int.Parse(parts[i]));
                                }
                            }
                        }
                    }
                }
                if (specialFunctionFieldList.Count == 0)
                {
                    string message = "SpecialFunctionFieldList is not predefined in the DB for this group.";
                    m_Log.Log(message, LogLevelEnum.ERROR, "");
                    message = Properties.Resources.SpecialFunctionFieldList_is_not_predefined_in_the_DB_for_this_group_;
                    _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (specialFunctionFieldList.Count < DefinedLengthOfSpecialFunctionFieldList)
                {
                    string message = "SpecialFunctionFieldList is incompletely defined in the DB for this group.";
                    m_Log.Log(message, LogLevelEnum.ERROR, "");
                    message = Properties.Resources.SpecialFunctionFieldList_is_incompletely_defined_in_the_DB_for_this_group_;
                    _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    specialFunctionFieldList = new List<int>();
                }
            }
            catch (Exception ex)
            {
                string message = $"SpecialFunctionFieldList is incorrectly defined in the DB for this group.\r\n\r\n{ex}";
                m_Log.Log(message, LogLevelEnum.ERROR, "");
                message = Properties.Resources.SpecialFunctionFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ + "\r\n\r\n" + ex;
                _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Unlike the LDRC list, a parse failure here discards any numbers already parsed.
                specialFunctionFieldList = new List<int>();
            }
            return specialFunctionFieldList;
        }
        /// <summary>
        /// Call this service method from the counter methods in this class. 
        /// Using this method, all counter field numbers are retrieved from the material group configuration, which contribute to the total
        /// of the tool counter and can be reset if its value should be nullified by the total reset.
        /// </summary>
        /// <param name="groupId"> The Id of the material group from the database.</param>
        /// <returns> A list object which contains all counter field numbers.</returns>
        private List<int> GetOverallCounterResetFieldList(int groupId)
        {
            List<int> overallCounterResetFieldList = new List<int>();
            try
            {
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        string? list = item.OverallCounterResetFieldList;
                        if (list is not null)
                        {
                            string[] parts = list.Split(',');
                            for (int i = 0; i < parts.Length; i++)
                            {
                                parts[i] = parts[i].Trim();
                                if (parts[i] != "")
                                {
                                    overallCounterResetFieldList.Add(int.Parse(parts[i]));
                                }
                            }
                        }

                    }
                }
                if (overallCounterResetFieldList.Count == 0)
                {
                    string message = "OverallCounterResetFieldList is not predefined in the DB for this group.";
                    m_Log.Log(message, LogLevelEnum.ERROR, "");
                    message = Properties.Resources.OverallCounterResetFieldList_is_not_predefined_in_the_DB_for_this_group_;
                    _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (overallCounterResetFieldList.Count < 2)
                {
                    string message = "OverallCounterResetFieldList is incompletely defined in the DB for this group.";
                    m_Log.Log(message, LogLevelEnum.ERROR, "");
                    message = Properties.Resources.OverallCounterResetFieldList_is_incompletely_defined_in_the_DB_for_this_group_;
                    _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    overallCounterResetFieldList = new List<int>();
                }
            }
            catch (Exception ex)
            {

                string message = $"OverallCounterResetFieldList is incorrectly defined in the DB for this group.\r\n\r\n{ex}";
                m_Log.Log(message, LogLevelEnum.ERROR, "");
                message = Properties.Resources.OverallCounterResetFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ + "\r\n\r\n" + ex;
                _ = MessageBox.Show(message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A parse failure discards any partial list, so the counter methods see an empty
                // list and do nothing.
                overallCounterResetFieldList = new List<int>();
            }
            return overallCounterResetFieldList;
        }
    }
}
