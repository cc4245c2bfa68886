using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Draroro.Sage200.Assistant;
using Microsoft.Win32;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The assistant (ElneTia / Draroro AI): settings snapshot, panel state, desktop button, host protocol, page URL.</summary>
    public class AssistantTests
    {
        /// <summary>A settings screen by the snapshot's own rule: its class name ends in "panel".</summary>
        private sealed class Carrierpanel : Form
        {
            public Carrierpanel()
            {
                Text = "Carrier settings";
                int top = 10;
                // Each secret is marked by a different cue: a label naming a key, a masked box,
                // and a password inside a connection string. Only the logging folder carries none.
                foreach (var (label, value, hidden) in new[] { ("Logging folder", "/var/log/draroro", false), ("API key", "k-123-secret", false), ("Sign-in", "hunter2", true), ("Connection", "Server=db;Password=pw1", false) })
                {
                    Controls.Add(new Label { Text = label, Location = new Point(10, top), Width = 100 });
                    Controls.Add(new TextBox { Text = value, Location = new Point(120, top), Width = 200, UseSystemPasswordChar = hidden });
                    top += 30;
                }
            }
        }

        [Fact]
        public void The_settings_snapshot_the_banner_hands_over_leaves_secrets_out()
        {
            using (new Company())
            using (var form = new Carrierpanel())
            {
                form.Show();
                string json = BannerHost.SettingsJson(form);

                Assert.Contains("\"label\":\"Logging folder\"", json);
                foreach (string secret in new[] { "API key", "k-123-secret", "hunter2", "pw1" })
                    Assert.DoesNotContain(secret, json);
                // The three left out are API key, Sign-in and Connection. Logging folder is the
                // only row kept.
                Assert.Equal(3, SettingsSnapshot.Take(form).SecretsLeftOut);
            }
        }

        [Fact]
        public void Undocking_and_docking_the_panel_is_remembered_per_user()
        {
            string saved = DraroroPanelController.RegistryKeyPath;
            // A key unique to this run, so the user's real panel mode is never read or
            // overwritten; the saved path is restored in finally.
            DraroroPanelController.RegistryKeyPath = @"Software\ElneTia-" + Guid.NewGuid().ToString("N");
            try
            {
                DraroroPanelController.Undock();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DraroroPanelController.RegistryKeyPath))
                    Assert.Equal(DraroroPanelController.ModeFloating, key.GetValue("Mode"));
                DraroroPanelController.DockAgent();
                Assert.Equal(DraroroPanelController.ModeDocked, DraroroPanelController.SurfaceMode);
            }
            finally
            {
                // false: no exception if the key was never created.
                Registry.CurrentUser.DeleteSubKeyTree(DraroroPanelController.RegistryKeyPath, false);
                DraroroPanelController.RegistryKeyPath = saved;
            }
        }

        [Fact]
        public void The_desktop_gets_the_assistant_button_left_of_its_header_buttons()
        {
            using (var desktop = new Form())
            {
                var header = new Panel { Name = "panelHeader", Dock = DockStyle.Top, Height = 40 };
                header.Controls.Add(new Button { Name = "panelButtons", Location = new Point(300, 5), Size = new Size(30, 30) });
                desktop.Controls.Add(header);
                desktop.Show();
                DesktopButtonInjection.Desktop = desktop;

                DesktopButtonInjection.Install();
                // Lets anything Install left on the message loop run before the header is
                // inspected.
                Application.DoEvents();

                Control button = header.Controls["draroroAssistantButton"];
                Assert.NotNull(button);
                // 268 = 300 - 30 - 2: the new button takes the header button's size and top, and
                // sits 2 pixels to the left of it.
                Assert.Equal(new Rectangle(268, 5, 30, 30), button.Bounds);
                // Clears the static so later tests do not reach this disposed form.
                DesktopButtonInjection.Desktop = null;
            }
        }

        [Fact]
        public void Host_messages_go_over_the_wire_as_short_JSON_and_come_back()
        {
            string line = HostProtocol.Serialize(new HostMessage { Type = HostProtocol.Open, ViewId = 2, Url = "http://127.0.0.1:8123/p", SignsIn = true });
            // Keys come out in alphabetical order, type and view travel as "t" and "v", and
            // slashes in the URL are escaped as "\/".
            Assert.Equal("{\"signsIn\":true,\"t\":\"open\",\"url\":\"http:\\/\\/127.0.0.1:8123\\/p\",\"v\":2}", line);

            HostMessage reply = HostProtocol.Deserialize("{\"t\":\"evalResult\",\"v\":2,\"id\":7,\"json\":\"42\"}");
            Assert.Equal(new object[] { HostProtocol.EvalResult, 2, 7, "42" }, new object[] { reply.Type, reply.ViewId, reply.Id, reply.Json });
            // Input that is not JSON gives null rather than an exception.
            Assert.Null(HostProtocol.Deserialize("not json"));
        }

        [Fact]
        public void The_assistant_page_comes_from_the_HowToSite_setting_when_it_is_https_or_this_machine()
        {
            using (new Company())
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Draroro\Draroro AI"))
            {
                object saved = key.GetValue("HowToSite");
                try
                {
                    key.SetValue("HowToSite", "http://127.0.0.1:8123/anything");
                    // Only the scheme, host and port of the setting are used; its "/anything" path
                    // is dropped. The serial number is empty for the test company, and the space
                    // in the product name is sent as %20.
                    Assert.Equal("http://127.0.0.1:8123/website/paths?screen-name=how-to&serial-number=&product=Draroro%20Sage%20200&draroro-client=sage200",
                        Launcher.Resolve(Sage.Accounting.Application.StaticActiveCompany).SurfaceUrl);

                    key.SetValue("HowToSite", "http://example.com");
                    // A plain-http setting for another host is not taken, so the built-in https
                    // address is used instead.
                    Assert.StartsWith("https://api.howto-portal.example/", CustomerPortalApi.Url("Test", null));
                }
                finally
                {
                    // Puts back the user's own value, or removes the one the test wrote.
                    if (saved == null) key.DeleteValue("HowToSite", false); else key.SetValue("HowToSite", saved);
                }
            }
        }
    }
}
