/*
 * Tests the shared models: per-user page-part settings read from ConfigurationCache by concurrent
 * callers, how form fields render values into controls, the blank entry of lookup lists, and the
 * SQL batch built for a post-save procedure. Field builds a FieldConfig from a one-row DataTable,
 * whose columns take the types of the given values. Shown renders a field into a throwaway Panel
 * and returns the first control of the asked type.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using IXREMEX.wvSuite.Models;
using McGladrey.Library;
using Xunit;

namespace wvSuite.Tests
{
    /// <summary>The shared models: page-part settings, form fields and the post-save batch.</summary>
    [Collection("db")]
    public class ModelsTests
    {
        /// <summary>A field configured as a row of wv_FieldConfig would give it.</summary>
        private static FieldConfig Field(params (string Column, object Value)[] columns)
        {
            var table = new DataTable();
            // Each column takes its value's runtime type, so an int FIELD_LENGTH and a bool
            // FIELD_REQUIRED stay typed as a database row would give them.
            foreach (var c in columns) table.Columns.Add(c.Column, c.Value.GetType());
            return new FieldConfig(table.Rows.Add(columns.Select(c => c.Value).ToArray()));
        }

        private static T Shown<T>(FormField field, object value, bool readOnly) where T : Control
        {
            var panel = new Panel();
            field.GenerateValueControl(panel, value, readOnly);
            // First throws if the field rendered no control of that type, which fails the test.
            return panel.Controls.OfType<T>().First();
        }

        [Fact]
        public void UsersAskingAtOnceEachGetTheirOwnPagePartSettings()
        {
            // on an existing PROJECT record Alice (administrator) edits INTERNAL_NOTE and Bob (member) may not see it
            AccessControl.Level? NoteAccess() =>
                ConfigurationCache.GetPagePartConfig("PROJECT").DisplayFields.Values.FirstOrDefault(f => f.FieldName == "INTERNAL_NOTE")?.AccessEdit;
            // Three threads each repeat their check for up to two seconds, and all of them stop
            // once any thread has recorded a failure. A failure would mean one user's cached
            // settings reached another user.
            var failures = new ConcurrentQueue<string>();
            var until = DateTime.Now.AddSeconds(2);
            Thread Asking(string user, Func<string> check) => new Thread(() =>
            {
                // Each thread builds its own harness, so its checks run with HttpContext.Current
                // set to that thread's signed-in user.
                new PartHarness<UserControl>(user);
                try
                {
                    string failure = null;
                    while (failure == null && failures.IsEmpty && DateTime.Now < until) failure = check();
                    if (failure != null) failures.Enqueue(user + ": " + failure);
                }
                catch (Exception e) { failures.Enqueue(user + ": " + e.Message); }
            });
            // User 100 expects RW on INTERNAL_NOTE and user 101 expects NoAccess. The third thread
            // checks that PROJECT stays listed among the known page parts while the others read.
            var threads = new[]
            {
                Asking("100", () => NoteAccess() == AccessControl.Level.RW ? null : "Alice's INTERNAL_NOTE access " + NoteAccess()),
                Asking("101", () => NoteAccess() == AccessControl.Level.NoAccess ? null : "Bob's INTERNAL_NOTE access " + NoteAccess()),
                Asking("101", () => ConfigurationCache.KnownPageParts(true, true, true).Any(p => p.Value == "PROJECT") ? null : "PROJECT not listed")
            };
            foreach (var t in threads) t.Start();
            foreach (var t in threads) t.Join();
            // Failures are collected rather than asserted on the worker threads, because an
            // assertion thrown there would not be reported by this test.
            Assert.Empty(failures);
        }

        [Fact]
        public void FormFieldsShowTheirValuesAsText()
        {
            new PartHarness<UserControl>("101");
            // a calculated Char field's value is text, not markup
            var calculation = new FormFieldCalculation
            {
                FieldConfiguration = Field(("FIELD_NAME", "SUMMARY"), ("FIELD_TYPE", "Char"), ("FIELD_LENGTH", 60),
                    ("VALIDATION_TYPE", "SQLFUNCTION"), ("VALIDATION_TABLE", "fr_Summary"))
            };
            Assert.Equal("Q&amp;A &lt;draft&gt;", Shown<Label>(calculation, "Q&A <draft>", true).Text);

            // a FindID field with no contact saved shows the empty message, read-only and editable
            var findId = new FormFieldId
            {
                EmptyMessage = "(none)",
                FieldConfiguration = Field(("FIELD_NAME", "CONTACT_ID"), ("FIELD_TYPE", "Char"), ("FIELD_LENGTH", 10),
                    ("VALIDATION_TYPE", "FINDID"), ("VALIDATION_TABLE", "$/wvSuite/FindContact"))
            };
            // With no value, the read-only form and label show EmptyMessage in the wvNoDataMessage
            // style, while the editable text box stays empty.
            Assert.Equal("(none)", findId.ReadOnlyFormat(null));
            var label = Shown<Label>(findId, null, true);
            Assert.Equal("(none)", label.Text);
            Assert.Equal("wvNoDataMessage", label.CssClass);
            Assert.Equal("", Shown<TextBox>(findId, null, false).Text);
        }

        [Fact]
        public void LookupOffersABlankWhereTheFieldMayBeEmpty()
        {
            new PartHarness<UserControl>("101");
            // Builds a GENTABLE lookup that differs only in FIELD_REQUIRED.
            FormFieldSingleSelect Lookup(bool required) => new FormFieldSingleSelect
            {
                FieldConfiguration = Field(("FIELD_NAME", "CATEGORY"), ("FIELD_TYPE", "Char"), ("FIELD_LENGTH", 15), ("FIELD_REQUIRED", required),
                    ("VALIDATION_TYPE", "GENTABLE"), ("VALIDATION_TABLE", "PROJECT_CATEGORY"))
            };
            // optional: a blank to clear it, whether or not it holds a value
            var optional = Shown<DropDownList>(Lookup(false), "RES", false);
            // An optional list starts with a blank item, yet the stored value RES is still the
            // selected one.
            Assert.Equal("", optional.Items[0].Value);
            Assert.Equal("RES", optional.SelectedValue);
            Assert.Equal("", Shown<DropDownList>(Lookup(false), "", false).Items[0].Value);
            // required and empty: the blank is chosen, not the first entry; required and set: no blank
            var requiredEmpty = Shown<DropDownList>(Lookup(true), "", false);
            Assert.Equal("", requiredEmpty.Items[0].Value);
            Assert.Equal("", requiredEmpty.SelectedValue);
            var requiredSet = Shown<DropDownList>(Lookup(true), "EDU", false);
            // When required and already set, no blank is offered.
            Assert.False(requiredSet.Items.Cast<ListItem>().Any(i => i.Value == ""));
            Assert.Equal("EDU", requiredSet.SelectedValue);
        }

        [Fact]
        public void PostSaveFailureMessageKeepsTheCallsQuotedArguments()
        {
            // An Expanded table with a post-save call whose arguments include a quoted literal.
            var config = new PageConfig("101", "PROJECT", new PagePartInfo
            {
                TableName = "wv_Project", TableType = MultiInstanceType.Expanded, PostSaveProcedure = "pr_wv_Notify @id, 'saved'"
            });
            var batch = config.GetPostUpdateProcedure();
            // The batch runs the call as given on its own CRLF-delimited line. The printed failure
            // message doubles each single quote of the call, so 'saved' becomes ''saved'' and the
            // message stays one valid SQL string literal.
            Assert.True(batch.Contains("\r\nexec pr_wv_Notify @id, 'saved'\r\n"), batch);
            Assert.True(batch.Contains("print 'Error executing post save procedure exec pr_wv_Notify @id, ''saved'' on pagepart PROJECT'"), batch);
        }
    }
}
