using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// FormMain behind the licence check, which the licence stand-in always refuses: FormMain_Load
    /// is taken off and the test sets what it would leave, the user level, the grid colours it
    /// keeps and the groups listed as "{Id} - {GroupName}". Call on the UI thread.
    /// </summary>
    internal static class BehindLicence
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public static FormMain OpenFormMain(FormMain.EnumUserLevel level = FormMain.EnumUserLevel.UserLevel2)
        {
            var form = new FormMain();
            form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, typeof(FormMain).GetMethod("FormMain_Load", Private));
            typeof(FormMain).GetField("m_UserLevel", Private).SetValue(form, level);
            typeof(FormMain).GetField("m_DataGridSourceBackColor", Private).SetValue(form, form.dgvSource.BackgroundColor);
            typeof(FormMain).GetField("m_DataGridTargetBackColor", Private).SetValue(form, form.dgvTarget.BackgroundColor);
            foreach (var group in (ICollection<MaterialGroup>)typeof(FormMain).GetField("m_Groups", Private).GetValue(form))
            {
                form.cmbGroup.Items.Add($"{group.Id} - {group.GroupName}");
            }
            form.Show();
            return form;
        }

        public static void SelectGroup(FormMain form, int groupId) =>
            form.cmbGroup.SelectedIndex = form.cmbGroup.Items.Cast<string>().ToList().FindIndex(g => g.StartsWith(groupId + " - "));
    }
}
