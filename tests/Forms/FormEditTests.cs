/*
 * Tests FormEdit by opening it on a dedicated UI thread through the Edit helper, which builds the
 * API client, service, settings, definitions and readings, then runs ShowDialog on a background
 * task and waits until the grid has rows. The tests act the way a user would. They type into
 * cells, click buttons, answer file dialogs and let Ui.Answer reply to message boxes, reaching
 * private fields and the CellEndEdit handler through reflection. They then check grid cells,
 * colours, the messages collected by the UI thread, and the Source and Target dictionaries.
 * Disposing an Edit closes the form, waits for ShowDialog to return and deletes the temporary
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TransducerLib.Models;
using Xunit;
using ZALLENIX.MelnoFen;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// FormEdit's jobs, with FormEdit opened as FormMain's Edit button opens it, against the Web
    /// API stand-in. Group 15 (TeGen1, service data) and group 6 (TELDEVIA, parameter files).
    /// </summary>
    public class FormEditTests
    {
        /// <summary>
        /// Private instance members only: enough for FormEdit's fields, its CellEndEdit handler and
        /// the file dialog's internal fields.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Background the grid gives a value cell the user may edit, as the row 40 check expects.
        /// </summary>
        private static readonly Color Editable = Color.FromArgb(192, 255, 192);

        /// <summary>
        /// The arguments FormMain hands to FormEdit, built as FormMain builds them for the group
        /// (constructor and cmbMaterialGroup_SelectedIndexChanged, GetDefinitions, btnEdit_Click),
        /// and the readings of the types the transducers give for each data type. ShowDialog runs
        /// as in btnEdit_Click; Result holds what it returned.
        /// </summary>
        private sealed class Edit : IDisposable
        {
            /// <summary>
            /// Each Edit owns its own API server and UI thread, and disposes both only after the
            /// form has closed.
            /// </summary>
            public readonly WebApiStandIn Api = new WebApiStandIn();
            public readonly UiThread Ui = new UiThread();
            public readonly Dictionary<int, ToolMemoryField> Source;
            /// <summary>
            /// Not readonly because tests pass it by ref to GetChangedValue.
            /// </summary>
            public Dictionary<int, ToolMemoryField> Target;
            public readonly FormEdit Form;
            /// <summary>
            /// Random folder under the temp path for parameter files; it is created first in the
            /// constructor and deleted recursively in Dispose.
            /// </summary>
            public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            /// <summary>
            /// Task running ShowDialog; it completes only when the dialog closes.
            /// </summary>
            private readonly Task<DialogResult> m_Dialog;

            /// <summary>
            /// The source callback runs before Target is copied from Source, so a change it makes
            /// shows in both dictionaries. The target callback runs after the copy and changes only
            /// Target.
            /// </summary>
            public Edit(int groupId, ushort userLevel, Action<Dictionary<int, ToolMemoryField>> source = null, Action<Dictionary<int, ToolMemoryField>> target = null)
            {
                // The folder must exist before a save dialog is pointed at a file inside it.
                Directory.CreateDirectory(Folder);
                // Mono's file dialog may open on the desktop folder and complain where there is none
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolderOption.DoNotVerify));
                // The API calls below block with .Result on the test thread, not on the UI thread.
                var client = new ZallenixPdClient(Api.Url, new HttpClient());
                var user = Environment.UserName;
                var groups = client.MaterialGroupAsync(user).Result;
                var log = new LogBuch();
                // Service, settings, protocol and special list are all built through Ui.Invoke, on
                // the thread that later runs the form.
                var service = Ui.Invoke(() => new TeldeviaService(groups, log));
                var settings = Ui.Invoke(() => new SpecialSettings(groups, log));
                var protocol = Ui.Invoke(() => settings.GetCommunicationProtocol(groupId));
                var specialList = Ui.Invoke(() => service.GetSpecialFunctionFieldList(groupId));
                // Keeps only definitions with a data type. Because && binds tighter than ||, a
                // definition passes when it has a group or item number and the protocol is
                // "TELDEVIA", or when it has a memory address and the protocol is anything else.
                // The mapping turns CopyToNew 1 into true, a missing memory address into 0, and
                // casts the data type to the enum.
                var definitions = client.DataFieldDefinitionAsync(user, groupId).Result
                    .Where(d => d.DataType != null && ((d.GroupNr != null || d.ItemNr != null) && protocol == "TELDEVIA" || d.MemoryAddress != null && protocol != "TELDEVIA"))
                    .Select(d => new DataFieldDefinition
                    {
                        ValueID = d.ValueID, ValueName = d.ValueName, UserLevel = d.UserLevel, CopyToNew = d.CopyToNew == 1, DataLength = d.DataLength,
                        MemoryAddress = d.MemoryAddress ?? 0, GroupNr = d.GroupNr, ItemNr = d.ItemNr, Chip = d.Chip, ValidationRegEx = d.ValidationRegEx,
                        DataType = (TrdMemoryDataType)d.DataType,
                    }).ToList();
                var datasets = client.MaterialDatasetAsync(user, groupId).Result;

                // Each definition's ValueID keys a field read by Reading; ToDictionary throws if
                // two definitions share a ValueID.
                Source = definitions.ToDictionary(d => d.ValueID, d => new ToolMemoryField(Reading(d), d.ValueName));
                source?.Invoke(Source);
                // Target gets new ToolMemoryField objects, so assigning a Target field's Value
                // leaves the matching Source field untouched, as the Cancel and OK checks on field
                // 40 rely on.
                Target = Source.ToDictionary(entry => entry.Key, entry => new ToolMemoryField(entry.Value.Value, entry.Value.ValueName));
                target?.Invoke(Target);

                Form = Ui.Invoke(() => new FormEdit(client, groupId, in Source, in Target, definitions, log, userLevel, specialList, datasets, service, settings));
                // ShowDialog blocks until the dialog closes, so it runs on a pool task that hands
                // it to the UI thread, and the constructor can return.
                m_Dialog = Task.Run(() => Ui.Invoke(() => Form.ShowDialog()));
                // Rows are filled once the form shows; tests read cells only after this wait.
                Ui.WaitFor(() => Form.Visible && Form.dgvEdit.Rows.Count > 0);
            }

            /// <summary>
            /// Gives each data type a fixed reading. A string field with a validation expression
            /// reads "1224"; one without reads "Text " plus its ID, so field 40 reads "Text 40".
            /// Data types not listed read null.
            /// </summary>
            private static object Reading(DataFieldDefinition d) => d.DataType switch
            {
                TrdMemoryDataType.String => string.IsNullOrEmpty(d.ValidationRegEx) ? "Text " + d.ValueID : "1224",
                TrdMemoryDataType.Float => 1.5f,
                TrdMemoryDataType.UInt8 => (byte)1,
                TrdMemoryDataType.UInt16 => (ushort)2,
                TrdMemoryDataType.UInt32 => 3u,
                TrdMemoryDataType.Int32 => -4,
                TrdMemoryDataType.Int16 => (short)-5,
                TrdMemoryDataType.Raw => new byte[] { 0x0A, 0xFF },
                TrdMemoryDataType.UnixDateTime => new DateTime(2024, 3, 1, 12, 30, 0),
                _ => null,
            };

            /// <summary>
            /// Null while the dialog is open; afterwards it is what ShowDialog returned.
            /// </summary>
            public DialogResult? Result => m_Dialog.IsCompleted ? m_Dialog.Result : null;

            /// <summary>
            /// GetField returns null for an unknown name, so a misspelt name fails with a
            /// NullReferenceException.
            /// </summary>
            public T Get<T>(string name) => (T)typeof(FormEdit).GetField(name, Private).GetValue(Form);

            /// <summary>
            /// Matches the first cell's text against the value ID; Single throws when no row or
            /// several rows match.
            /// </summary>
            public DataGridViewRow Row(int valueId) => Ui.Invoke(() => Form.dgvEdit.Rows.Cast<DataGridViewRow>().Single(r => r.Cells[0].Value.ToString() == valueId.ToString()));

            /// <summary>
            /// Null when the cell holds no value.
            /// </summary>
            public string Cell(int valueId, int column) => Ui.Invoke(() => Row(valueId).Cells[column].Value?.ToString());

            /// <summary>
            /// Types text into the Value cell and ends the edit, as the user does.
            /// </summary>
            public void Type(int valueId, string text) => Ui.Invoke(() =>
            {
                var row = Row(valueId);
                // Column 3 is the value the user edits (the target).
                row.Cells[3].Value = text;
                // Setting a cell's Value from code does not raise CellEndEdit, so the handler is
                // called directly with the same grid and cell position.
                typeof(FormEdit).GetMethod("DataGridViewEdit_CellEndEdit", Private).Invoke(Form, new object[] { Form.dgvEdit, new DataGridViewCellEventArgs(3, row.Index) });
            });

            /// <summary>
            /// Clicks a button that the user can reach. ClickAsync leaves the test free to answer
            /// a dialog the click opens; its task ends with the handler.
            /// </summary>
            public Task ClickAsync(string button) => Task.Run(() => Ui.Invoke(() =>
            {
                // CanSelect is false for a button that is hidden or disabled, so a click the user
                // could not make fails the test.
                var b = Get<Button>(button);
                Assert.True(b.CanSelect, button + " cannot be clicked");
                b.PerformClick();
            }));

            /// <summary>
            /// Blocks until the handler returns, so it suits only clicks whose message boxes
            /// Ui.Answer replies to; a file dialog needs ClickAsync.
            /// </summary>
            public void Click(string button) => ClickAsync(button).GetAwaiter().GetResult();

            /// <summary>
            /// Answers the open or save file dialog with the file name, as the user types it.
            /// </summary>
            public void AnswerFileDialog(string path)
            {
                Form dialog = null;
                // Takes the last visible open form of type DialogForm, assigning it inside the
                // wait so the loop ends holding it.
                Ui.WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible)) != null);
                Ui.Invoke(() =>
                {
                    // Goes from that form to its FileDialog through a private field, types the
                    // path into the file-name box and presses the open/save button.
                    var owner = (FileDialog)dialog.GetType().GetField("owner", Private).GetValue(dialog);
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(owner)).Text = path;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(owner)).PerformClick();
                });
            }

            /// <summary>
            /// The form is disposed only after ShowDialog has returned, because a form closed from
            /// ShowDialog is not disposed by Close. The UI thread and the server are stopped after
            /// that, and the folder is deleted last.
            /// </summary>
            public void Dispose()
            {
                Ui.Invoke(() => Form.Close());
                Ui.WaitFor(() => m_Dialog.IsCompleted);
                Ui.Invoke(() => Form.Dispose());
                Ui.Dispose();
                Api.Dispose();
                Directory.Delete(Folder, true);
            }
        }

        [Fact]
        public void GridShowsSourceTargetAndDefinitionsWithColoursAndChecksAChangedValue()
        {
            // Level 2 on group 15, with source field 13 read as null and target field 12 changed
            // from 1.5 to 2.5.
            using (var edit = new Edit(15, 2, source: s => s[13].Value = null, target: t => t[12].Value = 2.5f))
            {
                // Columns 0 to 3 hold ID, name, source and target; columns 4 and 5 are empty until
                // defaults or a file are shown.
                Assert.Equal(new[] { "12", "Nominal Torque", "1.5", "2.5", "", "", "2", "True", "Float", "System.Single" },
                    edit.Ui.Invoke(() => edit.Row(12).Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray()));
                // A byte array shows as hyphenated hex and a date as year-month-day and time.
                Assert.Equal("0A-FF", edit.Cell(42, 3));
                Assert.Equal("2024-03-01 12:30:00", edit.Cell(4, 3));
                // Target 2.5 differs from source 1.5, so the value cell is lime.
                Assert.Equal(Color.Lime, edit.Row(12).Cells[3].Style.BackColor);
                Assert.Equal(Editable, edit.Row(40).Cells[3].Style.BackColor);
                Assert.False(edit.Row(40).ReadOnly);
                Assert.Equal(Color.LightSalmon, edit.Row(5).Cells[1].Style.BackColor);
                Assert.True(edit.Row(5).ReadOnly);
                Assert.Equal(Color.LightSkyBlue, edit.Row(7).Cells[1].Style.BackColor);
                Assert.Equal(Color.Yellow, edit.Row(50).Cells[1].Style.BackColor);
                // A null source reading shows as "{NULL}" on dark grey.
                Assert.Equal("{NULL}", edit.Cell(13, 2));
                Assert.Equal(Color.DarkGray, edit.Row(13).Cells[2].Style.BackColor);

                // "12a4" fails the field's check and turns the text red; "1225" passes and differs
                // from "1224", so the cell turns lime with black text again.
                edit.Type(3, "12a4");
                Assert.Equal(Color.Red, edit.Row(3).Cells[3].Style.ForeColor);
                edit.Type(3, "1225");
                Assert.Equal(Color.Lime, edit.Row(3).Cells[3].Style.BackColor);
                Assert.Equal(Color.Black, edit.Row(3).Cells[3].Style.ForeColor);
            }

            // At level 1 nothing is editable: OK is disabled, every row is read-only and column 4
            // is hidden.
            using (var edit = new Edit(15, 1))
            {
                Assert.False(edit.Form.btnOK.Enabled);
                Assert.True(edit.Ui.Invoke(() => edit.Form.dgvEdit.Rows.Cast<DataGridViewRow>().All(r => r.ReadOnly)));
                Assert.False(edit.Ui.Invoke(() => edit.Form.dgvEdit.Columns[4].Visible));
            }
        }

        [Fact]
        public void DefaultValuesOfTheMaterialAreShownAndSet()
        {
            // Level 3, with field 33 read as 17.
            using (var edit = new Edit(15, 3, source: s => s[33].Value = 17u))
            {
                edit.Ui.Invoke(() => edit.Form.CmbMaterialNo.Text = "T1-100001");
                // Show fills only column 4 (12 gets 25.5, 42 gets eight bytes); the target in
                // column 3 keeps 1.5.
                edit.Click("btnShowDefaultValue");
                Assert.Equal("25.5", edit.Cell(12, 4));
                Assert.Equal("00-11-22-33-44-55-66-77", edit.Cell(42, 4));
                Assert.Equal("1.5", edit.Cell(12, 3));

                // Field 33 holds data and is set only if empty: the level 3 user is asked.
                edit.Ui.Answer = text => DialogResult.No;
                edit.Click("btnSetDefaultValue");
                Assert.EndsWith(Properties.Resources.Field_number_ + " 33", edit.Ui.Messages.Single());
                Assert.Equal("25.5", edit.Cell(12, 3));
                Assert.Equal("Pistol grip 25 Nm", edit.Cell(40, 3));
                Assert.Equal("17", edit.Cell(33, 3));
                // Setting defaults also stamps field 7 with the user name.
                Assert.Equal(Environment.UserName, edit.Cell(7, 3));

                edit.Ui.Answer = text => DialogResult.Yes;
                edit.Click("btnSetDefaultValue");
                // Answering Yes lets the default 0 replace the 17.
                Assert.Equal("0", edit.Cell(33, 3));

                // Each material gives two messages, one from Show and one from Set: "T1-100002"
                // has no defaults, "XX-1" is unknown and the empty text has no material, making
                // six.
                edit.Ui.Answer = text => DialogResult.None;
                edit.Ui.Messages.Clear();
                foreach (var material in new[] { "T1-100002", "XX-1", "" })
                {
                    edit.Ui.Invoke(() => edit.Form.CmbMaterialNo.Text = material);
                    edit.Click("btnShowDefaultValue");
                    edit.Click("btnSetDefaultValue");
                }
                var none = string.Format(Properties.Resources.No_default_values_were_found_for_this_material_number___0_, "T1-100002");
                var empty = Properties.Resources.The_material_number_is_not_available_ + "\r\n" + Properties.Resources.Please_select_the_material_number_;
                Assert.Equal(new[] { none, none, Properties.Resources.The_material_number_cannot_be_found_, Properties.Resources.The_material_number_cannot_be_found_, empty, empty }, edit.Ui.Messages);

                // The server cannot be reached: the failure is shown and the form stays open.
                edit.Ui.Messages.Clear();
                // The private client is swapped for one aimed at port 1 on the loopback address,
                // so the next request fails to connect.
                typeof(FormEdit).GetField("m_ApiClient", Private).SetValue(edit.Form, new ZallenixPdClient("http://127.0.0.1:1/", new HttpClient()));
                edit.Ui.Invoke(() => edit.Form.CmbMaterialNo.Text = "T1-100001");
                edit.Click("btnShowDefaultValue");
                Assert.Single(edit.Ui.Messages);
                Assert.True(edit.Form.Visible);
            }
        }

        [Fact]
        public async Task ParameterFileIsSavedShownAndSet()
        {
            // Group 6 (parameter files), with the target changed for fields 101, 6201 and 6204.
            using (var edit = new Edit(6, 2, target: t => { t[101].Value = 9.25f; t[6201].Value = (byte)7; t[6204].Value = "bad"; }))
            {
                var file = Path.Combine(edit.Folder, "tool.tsipar");
                // The save handler waits on the file dialog, so the click runs async while the
                // test answers it.
                var save = edit.ClickAsync("btnSaveParameters");
                edit.AnswerFileDialog(file);
                await save;
                var rows = JObject.Parse(File.ReadAllText(file))["rows"];
                // The file holds the source readings, not the target: group 1 item 1 is saved with
                // 1.5, along with type and chip.
                Assert.Equal(new JObject { ["type"] = "eelib", ["chip"] = "tim", ["group"] = 1, ["item"] = 1, ["value"] = 1.5 }, rows.Single(r => (int?)r["group"] == 1 && (int)r["item"] == 1), JToken.EqualityComparer);
                // A row with only an item number carries no type, chip or group.
                Assert.Equal(new JObject { ["item"] = 1, ["value"] = 3 }, rows.Single(r => r["group"] == null && (int)r["item"] == 1), JToken.EqualityComparer);

                var show = edit.ClickAsync("btnShowParameters");
                edit.AnswerFileDialog(file);
                await show;
                // Show puts the file's 1.5 into column 4 and leaves the target's 9.25 in column 3.
                Assert.Equal("1.5", edit.Cell(101, 4));
                Assert.Equal("9.25", edit.Cell(101, 3));

                // The file read by Show is set; level 3 fields only where their value is invalid.
                edit.Click("btnSetParameters");
                Assert.Equal("1.5", edit.Cell(101, 3));
                // The target's 7 in field 6201 stays.
                Assert.Equal("7", edit.Cell(6201, 3));
                // Field 6204's target "bad" is replaced by the file's "1224".
                Assert.Equal("1224", edit.Cell(6204, 3));
                // Setting parameters stamps field 6203 with the user name.
                Assert.Equal(Environment.UserName, edit.Cell(6203, 3));
                Assert.Empty(edit.Ui.Messages);
            }

            // A date before 1970 has no seconds since 1970: the error is shown and no file written.
            using (var edit = new Edit(6, 2, source: s => s[6102].Value = new DateTime(1969, 12, 31)))
            {
                var file = Path.Combine(edit.Folder, "tool.tsipar");
                var save = edit.ClickAsync("btnSaveParameters");
                edit.AnswerFileDialog(file);
                await save;
                Assert.Single(edit.Ui.Messages);
                // No file is left behind.
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public async Task ServiceDataIsEditedInFormServiceDataAndTakenIntoTheTarget()
        {
            using (var edit = new Edit(15, 2))
            {
                // The click opens FormServiceData modally, so it is awaited only after that form
                // has been answered.
                var click = edit.ClickAsync("btnServiceData");
                var form = edit.Ui.WaitForForm<FormServiceData>();
                edit.Ui.Invoke(() =>
                {
                    // Field 14 reads 2 (bit 1); checking box 3 adds 8, so the value becomes 10.
                    Assert.Equal("2", form.ServiceData);
                    ((CheckBox[])typeof(FormServiceData).GetField("chkBits", Private).GetValue(form))[3].Checked = true;
                    ((Button)typeof(FormServiceData).GetField("btnOK", Private).GetValue(form)).PerformClick();
                });
                await click;
                Assert.Equal("10", edit.Cell(14, 3));
                // 10 differs from the read 2, so the cell turns lime.
                Assert.Equal(Color.Lime, edit.Row(14).Cells[3].Style.BackColor);

                edit.Click("btnOK");
                edit.Ui.WaitFor(() => edit.Result == DialogResult.OK);
                // The changed values are collected into Target only through GetChangedValue after
                // OK.
                edit.Form.GetChangedValue(ref edit.Target);
                // The text "10" is converted to the field's UInt16 type.
                Assert.Equal((ushort)10, edit.Target[14].Value);
                Assert.Equal(Environment.UserName, edit.Target[7].Value);
            }
        }

        [Fact]
        public void CounterSinceLastServiceIsResetAndOverallCounterSet()
        {
            using (var edit = new Edit(15, 3))
            {
                // Ten low counters of 1 and the high counter 2: 10 + 2 * 2551 = 5112; 3 at the last service.
                Assert.Equal("5109", edit.Get<TextBox>("txtTCount").Text);

                edit.Ui.Answer = text => DialogResult.Yes;
                edit.Click("btnTCReset");
                Assert.Equal(Properties.Resources.Before_resetting_the_service_counter__have_all_the_maintenance_been_done_, edit.Ui.Messages.Single());
                Assert.Equal("0", edit.Get<TextBox>("txtTCount").Text);
                Assert.Equal("0", edit.Cell(33, 3));
                // Field 32 takes the whole count of 5112 and field 33 restarts at 0.
                Assert.Equal("5112", edit.Cell(32, 3));

                // 5103 splits as 2 × 2551 + 1, so field 31 gets 2, field 21 gets 1 and field 22
                // gets 0.
                edit.Ui.Invoke(() => edit.Get<TextBox>("txtOverallCounter").Text = "5103");
                edit.Click("btnOverallCounter");
                Assert.Equal("5103", edit.Get<TextBox>("txtOverallCounter").Text);
                Assert.Equal("1", edit.Cell(21, 3));
                Assert.Equal("0", edit.Cell(22, 3));
                Assert.Equal("2", edit.Cell(31, 3));

                // No GetChangedValue call here: after OK the Target dictionary handed to the form
                // already holds the new values, with their data types.
                edit.Click("btnOK");
                edit.Ui.WaitFor(() => edit.Result == DialogResult.OK);
                Assert.Equal(0u, edit.Target[33].Value);
                Assert.Equal((byte)1, edit.Target[21].Value);
                Assert.Equal((ushort)2, edit.Target[31].Value);
            }
        }

        [Fact]
        public void OkWritesTheEditsBackWithTheServiceStampAndCancelDropsThem()
        {
            using (var edit = new Edit(15, 2))
            {
                // Leading and trailing blanks are trimmed when OK writes the value.
                edit.Type(40, "  Pistol grip  ");
                edit.Click("btnOK");
                edit.Ui.WaitFor(() => edit.Result == DialogResult.OK);
                edit.Form.GetChangedValue(ref edit.Target);
                Assert.Equal("Pistol grip", edit.Target[40].Value);
                Assert.Equal(Environment.UserName, edit.Target[7].Value);
                // OK stamps field 6 with the current time and field 7 with the user name.
                Assert.InRange((DateTime)edit.Target[6].Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
                // Source keeps its reading.
                Assert.Equal("Text 40", edit.Source[40].Value);
            }

            using (var edit = new Edit(15, 2))
            {
                edit.Type(40, "Pistol grip");
                edit.Click("btnCancel");
                edit.Ui.WaitFor(() => edit.Result != null);
                Assert.Equal(DialogResult.Cancel, edit.Result);
                // Cancel writes nothing into Target.
                Assert.Equal("Text 40", edit.Target[40].Value);
            }
        }

        /// <summary>
        /// OK converts each row's text by the field's data type. A text that does not convert is
        /// reported with its field number and keeps the dialog open; the other fields are still
        /// converted.
        /// </summary>
        [Fact]
        public void OkConvertsTheEditedTextByDataType()
        {
            using (var edit = new Edit(15, 2))
            {
                // Float, byte list, UInt16 and date texts that convert, and field 41's "30 Nm",
                // which does not.
                edit.Type(12, "30.25");
                edit.Type(42, "01-02-03");
                edit.Type(43, "1900");
                edit.Type(4, "2025-06-30 08:15:00");
                edit.Type(41, "30 Nm");
                edit.Click("btnOK");

                Assert.StartsWith(string.Format(Properties.Resources.After_OK_is_clicked_in_Edit__write_values_back_to_the_object__Field_number___0__meets_error_, 41), edit.Ui.Messages.Single());
                Assert.True(edit.Form.Visible);
                // Despite the error on field 41, the other edits reached Target with their types.
                Assert.Equal(30.25f, edit.Target[12].Value);
                Assert.Equal(new byte[] { 1, 2, 3 }, edit.Target[42].Value);
                Assert.Equal((ushort)1900, edit.Target[43].Value);
                Assert.Equal(new DateTime(2025, 6, 30, 8, 15, 0), edit.Target[4].Value);
                // Untouched fields keep their readings: 3 as UInt32 for field 32, 1 as byte for
                // field 21.
                Assert.Equal(3u, edit.Target[32].Value);
                Assert.Equal((byte)1, edit.Target[21].Value);
            }
        }

        /// <summary>
        /// A value that fails its field's regular expression refuses OK as a whole: nothing is
        /// written and the dialog stays open.
        /// </summary>
        [Fact]
        public void OkRefusesAValueFailingItsRegularExpression()
        {
            using (var edit = new Edit(15, 2))
            {
                edit.Type(12, "30.25");
                // "12345" fails field 11's expression.
                edit.Type(11, "12345");
                edit.Click("btnOK");

                Assert.Equal(Properties.Resources.Please_correct_the_warning_or_the_warnings_before_clicking_OK_, edit.Ui.Messages.Single());
                Assert.True(edit.Form.Visible);
                // Field 12's valid edit is not written either.
                Assert.Equal(1.5f, edit.Target[12].Value);
            }
        }

        /// <summary>
        /// A saved parameter file shown again gives every exported field its read value: strings,
        /// floats, the integer types, dates as seconds since 1970, and the item-only counters.
        /// A field read as null is saved without value and shows nothing.
        /// </summary>
        [Fact]
        public async Task ParameterFileRoundTripGivesTheReadValues()
        {
            // Field 6104 is read as null before the file is saved.
            using (var edit = new Edit(6, 2, source: s => s[6104].Value = null))
            {
                var file = Path.Combine(edit.Folder, "tool.tsipar");
                var save = edit.ClickAsync("btnSaveParameters");
                edit.AnswerFileDialog(file);
                await save;
                var show = edit.ClickAsync("btnShowParameters");
                edit.AnswerFileDialog(file);
                await show;

                var exported = new[] { 6101, 6102, 6103, 6201, 6202, 6203, 6204, 101, 102, 9001, 9002, 9003 };
                // One row more than the exported fields: the null field 6104 is written as a row
                // without a value.
                Assert.Equal(exported.Length + 1, JObject.Parse(File.ReadAllText(file))["rows"].Count());
                // For each exported field the value read back from the file (column 4) equals its
                // source reading (column 2).
                Assert.All(exported, id => Assert.Equal(edit.Cell(id, 2), edit.Cell(id, 4)));
                Assert.Null(edit.Cell(6104, 4));
                Assert.Empty(edit.Ui.Messages);
            }
        }
    }
}
