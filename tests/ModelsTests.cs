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
    /// <summary>The shared models: page-part settings, form fields, the post-save batch and activities.</summary>
    [Collection("db")]
    public class ModelsTests
    {
        /// <summary>A field configured as a row of wv_FieldConfig would give it.</summary>
        private static FieldConfig Field(params (string Column, object Value)[] columns)
        {
            var table = new DataTable();
            foreach (var c in columns) table.Columns.Add(c.Column, c.Value.GetType());
            return new FieldConfig(table.Rows.Add(columns.Select(c => c.Value).ToArray()));
        }

        private static T Shown<T>(FormField field, object value, bool readOnly) where T : Control
        {
            var panel = new Panel();
            field.GenerateValueControl(panel, value, readOnly);
            return panel.Controls.OfType<T>().First();
        }

        [Fact]
        public void UsersAskingAtOnceEachGetTheirOwnPagePartSettings()
        {
            // on an existing PROJECT record Alice (administrator) edits INTERNAL_NOTE and Bob (member) may not see it
            AccessControl.Level? NoteAccess() =>
                ConfigurationCache.GetPagePartConfig("PROJECT").DisplayFields.Values.FirstOrDefault(f => f.FieldName == "INTERNAL_NOTE")?.AccessEdit;
            var failures = new ConcurrentQueue<string>();
            var until = DateTime.Now.AddSeconds(2);
            Thread Asking(string user, Func<string> check) => new Thread(() =>
            {
                new PartHarness<UserControl>(user);
                try
                {
                    string failure = null;
                    while (failure == null && failures.IsEmpty && DateTime.Now < until) failure = check();
                    if (failure != null) failures.Enqueue(user + ": " + failure);
                }
                catch (Exception e) { failures.Enqueue(user + ": " + e.Message); }
            });
            var threads = new[]
            {
                Asking("100", () => NoteAccess() == AccessControl.Level.RW ? null : "Alice's INTERNAL_NOTE access " + NoteAccess()),
                Asking("101", () => NoteAccess() == AccessControl.Level.NoAccess ? null : "Bob's INTERNAL_NOTE access " + NoteAccess()),
                Asking("101", () => ConfigurationCache.KnownPageParts(true, true, true).Any(p => p.Value == "PROJECT") ? null : "PROJECT not listed")
            };
            foreach (var t in threads) t.Start();
            foreach (var t in threads) t.Join();
            Assert.Empty(failures);
        }
    }
}
