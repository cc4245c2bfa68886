using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Draroro.Sage200.API.Forms;
using Draroro.Sage200.API.Models;
using Draroro.Sage200.WebAPI.Setup.Core;
using Xunit;
using static Draroro.Sage200.Tests.Screens;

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
                    Field<Control>(form, "txtUsername").Text = "api";
                    Field<Control>(form, "txtPassword").Text = "Secret-1";
                    // Runs the form's private click handler, as a click on Save would.
                    Handle(form, "btnSave_Click");
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                var saved = new User();
                Assert.True(saved.Read(user.TWAPIUser));
                Assert.Equal("api", saved.Username);
                // Only the hash is stored, and it is checked against the password given.
                Assert.True(IdentityPasswordHasher.Verify(saved.PasswordHash, "Secret-1"));

                using (var form = new UserForm(saved))
                {
                    // The form shows the licence dialog first; without a licence it stays hidden.
                    List<string> seen = Dismissing(form.Show);
                    Assert.Contains(seen, t => t.EndsWith(": Draroro License"));
                    Assert.False(form.Visible);
                }
            }
        }
    }
}
