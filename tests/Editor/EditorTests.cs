/*
 * Drives the Active Directory source editor's WinForms form against a host set up the same way
 * NewHost does it. editor.Edit shows a modal dialog and blocks until it closes. WhileOpen starts a
 * WinForms timer before calling Edit; the timer ticks inside the dialog's message loop on the same
 * thread, finds the visible form and drives it. MessageShownBy closes message boxes the same way
 * and keeps their text. OpenForm shows the form modelessly for tests that don't need Edit's
 * result. Preview pumps messages itself until the background query finishes.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ADSourceUI;
using Microsoft.SqlServer.Dts.Runtime;
using SsisHost;
using Xunit;

namespace Tests.Editor
{
    /// <summary>
    /// The "Active Directory Domain Source" editor on a component the host added and set up,
    /// against the directory stand-in. Message boxes are closed by a timer that keeps their text.
    /// </summary>
    [Collection("Directory")]
    public class EditorTests
    {
        /// <summary>
        /// The same seven attributes as the job tests. The form lists them alphabetically, so every
        /// comparison sorts them first.
        /// </summary>
        private const string Attributes = "objectGUID,distinguishedName,objectCategory,sAMAccountName,member,pwdLastSet,whenCreated";
        private readonly DirectoryFixture directory;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a freshly configured
        /// component.
        /// </summary>
        private readonly ComponentHost host;

        public EditorTests(DirectoryFixture directory)
        {
            this.directory = directory;
            host = new ComponentHost("ActiveDirectoryETL.ActiveDirectoryDataFlowSource");
            var server = directory.Host + ":" + directory.Port;
            // Split with a count of 2 keeps the '=' signs inside values such as the BaseDN.
            foreach (var property in new[]
            {
                "ForestName=" + server, "DomainName=" + server, "BaseDN=" + directory.BaseDN, "UseTaskSecurityContext=false",
                "ConnectionAccountName=" + directory.AdminDN, "ConnectionAccountPassword=" + directory.AdminPassword,
                "SearchFilter=(|(objectClass=user)(objectClass=group))", "AttributesToLoad=" + Attributes, "PageSize=2"
            })
                host.SetProperty(property.Split(new[] { '=' }, 2)[0], property.Split(new[] { '=' }, 2)[1]);
            // Setting the properties must raise no errors, or every test here would start from a
            // broken component.
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void EditOpensTheFormFilledFromTheSavedProperties()
        {
            ActiveDirectoryDataflowSourceUIForm shown = null;
            string[] texts = null;
            var editor = new ActiveDirectoryDataflowSourceUI();
            // The editor reads and writes the component through this metadata; no service provider
            // is given.
            editor.Initialize(host.MetaData, null);

            // Edit returns whether the settings were saved. Cancelling returns false.
            var saved = WhileOpen(() => editor.Edit(null, new Variables(), new Connections()), form =>
            {
                shown = (ActiveDirectoryDataflowSourceUIForm)form;
                // The fields are read inside the drive callback while the dialog is still open,
                // then Cancel closes it so that Edit returns.
                texts = new[] { shown.TxtForest.Text, shown.TxtDomain.Text, shown.TxtBaseDN.Text, shown.TxtAccount.Text, shown.TxtPassword.Text, shown.TxtSearchFilter.Text, shown.TxtPageSize.Text };
                Click(form, "btnCancel");
            });

            var server = directory.Host + ":" + directory.Port;
            Assert.False(saved);
            // Every text box is filled from the saved properties, including the password, which is
            // only masked.
            Assert.Equal(new[] { server, server, directory.BaseDN, directory.AdminDN, directory.AdminPassword, "(|(objectClass=user)(objectClass=group))", "2" }, texts);
            Assert.Equal('*', shown.TxtPassword.PasswordChar);
            Assert.False(shown.ChkBoxUseTaskSecurityContext.Checked);
            // Only the saved attributes are checked, listed in alphabetical order.
            Assert.Equal(Attributes.Split(',').OrderBy(a => a), shown.ChkListAttributes.CheckedItems.Cast<string>());
        }

        [Fact]
        public void ApplyAndSaveAndExitWriteTheFormBackAndCancelWritesNothingMore()
        {
            var editor = new ActiveDirectoryDataflowSourceUI();
            editor.Initialize(host.MetaData, null);

            var saved = WhileOpen(() => editor.Edit(null, new Variables(), new Connections()), form =>
            {
                var f = (ActiveDirectoryDataflowSourceUIForm)form;
                f.TxtBaseDN.Text = "CN=Users," + directory.BaseDN;
                f.ChkListAttributes.SetItemChecked(f.ChkListAttributes.Items.IndexOf("whenCreated"), false);
                f.ChkBoxUseTaskSecurityContext.Checked = true;
                // Apply writes the form's current state to the properties while leaving the dialog
                // open.
                Click(form, "btnApply");
                f.TxtPageSize.Text = "7";
                // The PageSize change after Apply is dropped by Cancel.
                Click(form, "btnCancel");
            });
            Assert.False(saved);
            Assert.Equal("CN=Users," + directory.BaseDN, Value("BaseDN"));
            Assert.DoesNotContain("whenCreated", (string[])Value("AttributesToLoad"));
            Assert.Equal(6, ((string[])Value("AttributesToLoad")).Length);
            Assert.Equal(true, Value("UseTaskSecurityContext"));
            // The password reads back empty because checking UseTaskSecurityContext clears the
            // account and password boxes (see the last test), and Apply saved that.
            Assert.Equal("", Value("ConnectionAccountPassword"));
            // Still 2: the "7" typed after Apply was never written.
            Assert.Equal(2, Value("PageSize"));

            saved = WhileOpen(() => editor.Edit(null, new Variables(), new Connections()), form =>
            {
                ((ActiveDirectoryDataflowSourceUIForm)form).TxtPageSize.Text = "7";
                // Close saves the form and ends Edit with true.
                Click(form, "btnClose");
            });
            Assert.True(saved);
            Assert.Equal(7, Value("PageSize"));
        }

        [Fact]
        public void GetSchemaListsTheSchemaWithTheSavedAttributesCheckedAndAFailureLeavesItEmpty()
        {
            using (var form = OpenForm())
            {
                // Tab index 2 is the page that holds the schema button.
                Select(form, "tabControl1", 2);
                // Unchecking an item before fetching shows that after GetSchema the checks come
                // back from the saved properties, not from the list's previous state.
                form.ChkListAttributes.SetItemChecked(0, false);
                form.BtnGetSchema.PerformClick();

                var listed = form.ChkListAttributes.Items.Cast<string>().ToList();
                Assert.Contains("givenName", listed);
                Assert.Contains("userPrincipalName", listed);
                Assert.Equal(Attributes.Split(',').OrderBy(a => a), form.ChkListAttributes.CheckedItems.Cast<string>());

                // Port 1 makes the schema request fail. The failure shows a message box, leaves
                // the list empty and enables the button again.
                form.TxtForest.Text = directory.Host + ":1";
                var message = MessageShownBy(() => form.BtnGetSchema.PerformClick());
                Assert.NotEmpty(message);
                Assert.Empty(form.ChkListAttributes.Items);
                Assert.True(form.BtnGetSchema.Enabled);
            }
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(0, 10)]
        public void PreviewFillsTheGridWithTheFirstRowsOrAllPages(int limit, int rows)
        {
            using (var form = OpenForm())
            {
                Select(form, "tabControl1", 1);
                ((NumericUpDown)form.Controls.Find("numericUpDownSearchResultLimit", true)[0]).Value = limit;
                // An empty result means no message box opened, which is how a successful preview
                // shows here.
                Assert.Equal("", MessageShownBy(() => Preview(form)));

                var table = (DataTable)form.DataGridViewQuerySample.DataSource;
                Assert.Equal(rows, table.Rows.Count);
                // Column order may differ from AttributesToLoad, so both sides are sorted before
                // comparing.
                Assert.Equal(Attributes.Split(',').OrderBy(a => a), table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).OrderBy(a => a));
                Assert.Equal(typeof(Guid), table.Columns["objectGUID"].DataType);
            }
        }

        [Fact]
        public void PreviewWithAPageSizeThatIsNoNumberShowsAMessageAndEnablesPreviewAgain()
        {
            using (var form = OpenForm())
            {
                Select(form, "tabControl1", 1);
                form.TxtPageSize.Text = "ten";
                // Calling the helper directly gives the FormatException whose message the Preview
                // button must show.
                var failure = Assert.Throws<FormatException>(() => new QueryPreviewHelper(form).GeneratePreview(1));

                Assert.Equal(failure.Message, MessageShownBy(() => Preview(form)));
                // After the failure the Preview button is enabled again and the grid stays
                // unbound.
                Assert.True(form.Controls.Find("btnPreviewQueryResult", true)[0].Enabled);
                Assert.Null(form.DataGridViewQuerySample.DataSource);
            }
        }

        [Fact]
        public void UseTaskSecurityContextClearsAndDisablesAccountAndPassword()
        {
            using (var form = OpenForm())
            {
                // Checking the box clears both fields and disables them. Unchecking only enables
                // them again; it does not restore the text.
                form.ChkBoxUseTaskSecurityContext.Checked = true;
                Assert.Equal(new[] { "", "" }, new[] { form.TxtAccount.Text, form.TxtPassword.Text });
                Assert.False(form.TxtAccount.Enabled || form.TxtPassword.Enabled);

                form.ChkBoxUseTaskSecurityContext.Checked = false;
                Assert.True(form.TxtAccount.Enabled && form.TxtPassword.Enabled);
            }
        }

        private object Value(string name)
        {
            // Reads the value stored on the component, which is what the editor writes back.
            return host.MetaData.CustomPropertyCollection[name].Value;
        }

        private ActiveDirectoryDataflowSourceUIForm OpenForm()
        {
            // A modeless form that doesn't block; each test disposes it through its using block.
            var form = new ActiveDirectoryDataflowSourceUIForm(new Connections(), new Variables(), host.MetaData);
            form.Show();
            return form;
        }

        private static void Click(Control form, string button)
        {
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        private static void Select(Control form, string tabControl, int index)
        {
            ((TabControl)form.Controls.Find(tabControl, true)[0]).SelectedIndex = index;
        }

        /// <summary>
        /// Clicks Preview and pumps messages until the background query's end enables the button again; the
        /// query's end comes back to this thread as under a dialog's message loop.
        /// </summary>
        private static void Preview(Form form)
        {
            // The previous context is saved so the test thread gets it back after the preview.
            var previous = SynchronizationContext.Current;
            // A WindowsFormsSynchronizationContext makes the query's completion post back to this
            // thread, where Application.DoEvents runs it.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var button = form.Controls.Find("btnPreviewQueryResult", true)[0];
            ((Button)button).PerformClick();
            var clock = Stopwatch.StartNew();
            // The 30-second cap ends the loop even if the button never comes back. The assertions
            // that follow then report the failure instead of the test hanging.
            while (!button.Enabled && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The previous context is put back so later code on this thread isn't routed through
            // the WinForms context.
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        /// <summary>
        /// Runs the action; a message box it opens is closed, and its text answered ("" when none opened).
        /// </summary>
        private static string MessageShownBy(Action action)
        {
            // Stays "" when no message box opens during the action.
            var message = "";
            // A WinForms timer ticks only while a message loop runs on this thread, which the
            // modal message box provides while the action blocks.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The matching forms are copied with ToList first, because closing one changes
                    // Application.OpenForms during the loop.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // Mono's message box paints its text, which it keeps in a field.
                        message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        // Closing the box ends its modal loop, so the action can return.
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return message;
        }

        /// <summary>
        /// Runs the action that shows a dialog; once the dialog is open, drives it.
        /// </summary>
        private static T WhileOpen<T>(Func<T> show, Action<Form> drive)
        {
            // The timer must be started before show, because show does not return until the dialog
            // closes.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Requiring Visible skips a form that exists but hasn't been shown yet, so
                    // drive only touches a dialog that is open.
                    var dialog = Application.OpenForms.OfType<ActiveDirectoryDataflowSourceUIForm>().FirstOrDefault(f => f.Visible);
                    if (dialog == null) return;
                    // The timer is stopped before drive so the dialog is driven once, even while
                    // drive's own clicks let further ticks run.
                    timer.Stop();
                    drive(dialog);
                };
                timer.Start();
                // show's result, such as Edit's saved flag, is returned after the dialog closes
                // and the timer is disposed.
                return show();
            }
        }
    }
}
