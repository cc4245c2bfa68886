using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Draroro.Sage200.API.Forms;
using Draroro.Sage200.API.Models;
using Draroro.Sage200.WebAPI.Setup.Core;
using Xunit;

namespace Draroro.Sage200.API.Tests
{
    public class UserFormTests
    {
        [Fact]
        public void Save_StoresTheUserWithTheSitesPasswordHash_AndTheFormOpensBehindTheLicenceGate()
        {
            using (new Company())
            {
                var user = new User();
                using (var form = new UserForm(user))
                {
                    Control(form, "txtUsername").Text = "api";
                    Control(form, "txtPassword").Text = "Secret-1";
                    form.GetType().GetMethod("btnSave_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                var saved = new User();
                Assert.True(saved.Read(user.TWAPIUser));
                Assert.Equal("api", saved.Username);
                Assert.True(IdentityPasswordHasher.Verify(saved.PasswordHash, "Secret-1"));

                using (var form = new UserForm(saved))
                {
                    List<string> seen = Dismissing(form.Show);
                    Assert.Contains(seen, t => t.EndsWith(": Draroro License"));
                    Assert.False(form.Visible);
                }
            }
        }

        private static Control Control(Form form, string name) =>
            (Control)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>Runs <paramref name="open"/>, closing every window it shows; their types and captions.</summary>
        private static List<string> Dismissing(Action open)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (o, e) =>
            {
                foreach (Form window in Application.OpenForms.Cast<Form>().ToList())
                {
                    seen.Add(window.GetType().Name + ": " + window.Text);
                    window.Close();
                }
            };
            timer.Start();
            try { open(); } finally { timer.Stop(); }
            return seen;
        }
    }
}
