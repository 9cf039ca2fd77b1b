/*
 * Looks up per-group settings in a collection of MaterialGroup records handed in at construction,
 * and reports missing or malformed values through both the log and a message box. The list getters
 * parse a comma-separated string of integers from the matching record, while the string getters
 * return the record's value directly. Each lookup scans the whole collection without stopping, so
 * with duplicate Ids the lists concatenate and the strings keep the last match. Exceptions are
 * caught, logged and shown, and the partial or default result is still returned.
 * IsStringFactoryDefaultValue stands apart and only inspects the string it is given.
 */
using ZALLENIX.MelnoFen;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ToolServiceInterface.Properties;

namespace ToolServiceInterface
{
    public class SpecialSettings
    {
        /// <summary>
        /// Read in full by every getter on each call; nothing is cached between calls.
        /// </summary>
        private readonly ICollection<MaterialGroup> m_Groups;
        private readonly LogBuch m_Log;

        /// <summary>
        /// Shared title for every dialog this class opens.
        /// </summary>
        private const string MessageBoxCaption = @"Tool Service Interface";

        /// <summary>
        /// Both references are stored as given, so later changes to the collection are seen by
        /// later lookups.
        /// </summary>
        public SpecialSettings(ICollection<MaterialGroup> groups, LogBuch log)
        {
            m_Groups = groups;
            m_Log = log;
        }

        /// <summary>
        /// Find the CRC field list of this group, that's the field list that are used for selecting the CRC in TreeWizard.    
        /// </summary>
        /// <param name="groupId">The Group Id corresponding the the Database.</param>
        internal List<int> GetCrcList(int groupId)
        {
            // Returns exactly the IgnoreVerification list, so any warning or error dialog raised
            // here names that field.
            return GetIgnoreVerificationFieldList(groupId);
        }

        /// <summary>
        /// Find the IgnoreVerification field list of this group.    
        /// </summary>
        /// <param name="groupId">The Group Id corresponding to the Database.</param>
        internal List<int> GetIgnoreVerificationFieldList(int groupId)
        {
            // Starts empty and is returned on every path, including after an exception, so callers
            // never get null.
            var list = new List<int>();
            try
            {
                // Does not stop at the first match: every record with this Id adds its numbers to
                // the same list.
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        var str = item.IgnoreVerificationFieldList;
                        if (str != null)
                        {
                            // Example: " 3, ,7 " splits into " 3", " ", "7 ", which trim to "3",
                            // "" and "7"; the blank entry is skipped, giving [3, 7].
                            var split = str.Split(',');
                            for (var i = 0; i < split.Length; i++)
                            {
                                split[i] = split[i].Trim();
                                if (split[i] != "")
                                {
                                    // int.Parse throws on a non-numeric or out-of-range token; the
                                    // catch below then runs, and the numbers parsed before it stay
                                    // in the list, so "3,5,x" returns [3, 5] after an error
                                    // dialog.
                                    list.Add(int.Parse(split[i]));
                                }
                            }
                        }
                    }
                }

                // An unknown group, a null string, and a string holding only commas or blanks all
                // end here with the same warning.
                if (list.Count == 0)
                {
                    var str = "IgnoreVerificationFieldList is not predefined in the DB for this group.";
                    m_Log.Log(str, LogLevelEnum.Warning);
                    // The log gets fixed English text; the dialog gets the localized resource.
                    str = Resources.IgnoreVerificationFieldList_is_not_predefined_in_the_DB_for_this_group_;
                    MessageBox.Show(str, MessageBoxCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // The whole exception, stack trace included, goes into both the log and the
                // dialog.
                var str = $"IgnoreVerificationFieldList is incorrectly defined in the DB for this group.\r\n\r\n{ex}";
                m_Log.Log(str, LogLevelEnum.Error);
                str = Resources.IgnoreVerificationFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ +
                      "\r\n\r\n" + ex;
                MessageBox.Show(str,
                    MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return list;
        }

        /// <summary>
        /// Find the OverviewTable field list of this group, what are the fields shown in the overview table in TreeWizard.    
        /// </summary>
        /// <param name="groupId">The Group Id corresponding the the Database.</param>
        internal List<int> GetOverviewTableFieldList(int groupId)
        {
            // Parses OverviewTableFieldList with the same rules as the IgnoreVerification list:
            // trimmed tokens, blanks skipped, all matching records combined.
            var list = new List<int>();
            try
            {
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        var str = item.OverviewTableFieldList;
                        if (str != null)
                        {
                            var split = str.Split(',');
                            for (var i = 0; i < split.Length; i++)
                            {
                                split[i] = split[i].Trim();
                                if (split[i] != "")
                                {
                                    list.Add(int.Parse(split[i]));
                                }
                            }
                        }
                    }
                }

                // Also reached when no record has this Id.
                if (list.Count == 0)
                {
                    var str = "OverviewTableFieldList is not predefined in the DB for this group.";
                    m_Log.Log(str, LogLevelEnum.Warning);
                    str = Resources.OverviewTableFieldList_is_not_predefined_in_the_DB_for_this_group_;
                    MessageBox.Show(str,
                        MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                var str = $"OverviewTableFieldList is incorrectly defined in the DB for this group.\r\n\r\n{ex}";
                m_Log.Log(str, LogLevelEnum.Error);
                str = Resources.OverviewTableFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ + "\r\n\r\n" +
                      ex;
                MessageBox.Show(str,
                    MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return list;
        }

        /// <summary>
        /// Find the CommunicationProtocol for this group from the DB.    
        /// </summary>
        internal string GetCommunicationProtocol(int groupId)
        {
            // Stays null when no record matches, and that case shows no message; only a matching
            // record with a null protocol raises the error.
            string protocol = null;
            try
            {
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        // A later record with the same Id overwrites an earlier value.
                        protocol = item.CommunicationProtocol;
                        if (protocol == null)
                        {
                            var str = $"CommunicationProtocol is not predefined in the DB for this group.";
                            m_Log.Log(str, LogLevelEnum.Error);
                            str = Resources.CommunicationProtocol_is_not_predefined_in_the_DB_for_this_group_;
                            MessageBox.Show(str,
                                MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the list getters, only the exception message is logged and shown, not the
                // stack trace.
                var str = ex.Message;
                m_Log.Log(str, LogLevelEnum.Error);
                MessageBox.Show(str,
                    MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return protocol;
        }

        /// <summary>
        /// Find the RequiredTeldeviaLicense for this group from the DB.    
        /// </summary>
        internal string GetRequiredLicense(int groupId)
        {
            // The last matching record's value wins.
            string license = null;
            try
            {
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        license = item.RequiredTeldeviaLicense;
                    }
                }

                // Checked after the loop, so it covers both an unknown Id and a null value; it is
                // only logged, with no dialog, and the message carries the Id.
                if (license == null)
                {
                    var str = $"RequiredLicense is not predefined in the DB for this group: GroupID {groupId}.";
                    m_Log.Log(str, LogLevelEnum.Error);
                }
            }
            catch (Exception ex)
            {
                var str = ex.Message;
                m_Log.Log(str, LogLevelEnum.Error);
                MessageBox.Show(str,
                    MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return license;
        }

        /// <summary>
        /// Find the GroupName for this group from the DB.    
        /// </summary>
        internal string GetGroupName(int groupId)
        {
            // Starts as "" so an unknown Id returns "" without any message, while a matching
            // record with a null name also yields "" but with an error dialog.
            var groupName = "";
            try
            {
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        groupName = item.GroupName;
                        if (groupName == null)
                        {
                            var str = $"GroupName is not predefined in the DB for this group.";
                            m_Log.Log(str, LogLevelEnum.Error);
                            groupName = "";
                            str = Resources.GroupName_is_not_predefined_in_the_DB_for_this_group_;
                            MessageBox.Show(str,
                                MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var str = ex.Message;
                m_Log.Log(str, LogLevelEnum.Error);
                MessageBox.Show(str,
                    MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return groupName;
        }

        /// <summary>
        /// Finds the list of fields to capture in the repair task, which are SetDefaultValuesOnlyIfEmpty.
        /// </summary>
        internal List<int> GetSetDefaultOnlyIfEmptyFieldList(int groupId)
        {

            // Parses SetDefaultOnlyIfEmptyFieldList with the same trimming, blank-skipping and
            // combining rules as the other list getters.
            var list = new List<int>();
            try
            {
                foreach (var item in m_Groups)
                {
                    if (item.Id == groupId)
                    {
                        var str = item.SetDefaultOnlyIfEmptyFieldList;
                        if (str != null)
                        {
                            var split = str.Split(',');
                            for (var i = 0; i < split.Length; i++)
                            {
                                split[i] = split[i].Trim();
                                if (split[i] != "")
                                {
                                    list.Add(int.Parse(split[i]));
                                }
                            }
                        }
                    }
                }

                // The warning and error texts below are specific to this field list.
                if (list.Count == 0)
                {
                    var str = "SetDefaultOnlyIfEmptyFieldList is not predefined in the DB for this group.";
                    m_Log.Log(str, LogLevelEnum.Warning);
                    str = Resources.SetDefaultOnlyIfEmptyFieldList_is_not_predefined_in_the_DB_for_this_group_;
                    MessageBox.Show(str,
                        MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                var str = $"SetDefaultOnlyIfEmptyFieldList is incorrectly defined in the DB for this group.\r\n\r\n{ex}";
                m_Log.Log(str, LogLevelEnum.Error);
                str = Resources.SetDefaultOnlyIfEmptyFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ +
                      "\r\n\r\n" + ex;
                MessageBox.Show(str,
                    MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return list;
        }

        /// <summary>
        /// Returns true for null input or for any string matching one of the fixed prefixes or
        /// exact values. Examples: "0" and "value12" give true, while " 0" gives false because
        /// exact matches compare the untrimmed string.
        /// </summary>
        internal bool IsStringFactoryDefaultValue(string inputString)
        {
            var isDefault = false;

            // True for any non-null input, since Trim never returns null; only null reaches the
            // else branch.
            if (inputString?.Trim() != null)
            {
                // Prefixes are tested on the trimmed text, but equality is tested on the raw
                // input, so "  *x" matches while a whitespace-only string matches nothing. The
                // single | evaluates every operand, and since none has side effects the result is
                // the same as with ||.
                if (inputString.Trim().StartsWith("*") | inputString.Trim().StartsWith("ÿ") |
                    inputString.Trim().StartsWith("value") | inputString.Trim().StartsWith("Versuch") |
                    inputString == "" | inputString == "{NULL}" | inputString == "0" | inputString == "1970-01-01 00:00:00"
                    | inputString == "Mdat" | inputString == "Cdat" | inputString == "65535" | inputString == "4294967295")
                {
                    isDefault = true;
                }
            }
            else
            {
                // Null is treated as a default value.
                isDefault = true;
            }

            return isDefault;
        }
    }
}
