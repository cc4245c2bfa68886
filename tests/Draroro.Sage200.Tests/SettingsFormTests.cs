using System;
using System.Linq;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Models;
using Sage.Common.Controls;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's settings screen on a company that holds no licence.</summary>
    public class SettingsFormTests
    {
        [Fact]
        public void SettingsScreenShowsTheUnlicensedState()
        {
            using (new Company())
            {
                // An entitlement gives the company a customer identifier but no licence, so the
                // screen shows the identifier with an empty licence box.
                new Sage.Accounting.CustomerEntitlement { CustomerIdentifier = "C0001" }.Update();
                QUAVONEXLicense.Refresh();
                using (var form = new SettingsForm())
                {
                    form.Show();

                    Assert.Equal("C0001", form.Controls.Find("maskedTextBox2", true)[0].Text);
                    Assert.Equal("", form.Controls.Find("maskedTextBox1", true)[0].Text);
                    var modules = (Sage.ObjectStore.Controls.List)form.Controls.Find("ListModules", true)[0];
                    // There is one row per licence type. Each row is disabled because no licence
                    // is stored.
                    Assert.Equal(Enum.GetNames(typeof(LicenseTypeEnum)).Length, modules.Items.Count);
                    Assert.All(modules.Items.Cast<ListItem>(), item => Assert.False(((AvailableModule)item.DataSource).Enabled));
                }
            }
        }
    }
}
