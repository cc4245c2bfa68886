using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Sage.Common.Controls;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// Loads Sage's colour scheme so that captured Sage forms are drawn with the Sage look.
    /// </summary>
    public static class SageDesktopLook
    {
        public const string ThemeFile = "SGSchemeSage200_Dark.xml";

        static bool attempted;
        static bool skinned;

        /// <summary>Sage's skin is used - run before any form control is created.</summary>
        public static bool Start()
        {
            if (!attempted)
            {
                attempted = true;
                try { skinned = Apply(); }
                catch (Exception ex) { Log.Info("Sage theme not applied (" + ex.GetType().Name + ": " + ex.Message); }
            }
            return skinned;
        }

        static bool Apply()
        {
            if (IntPtr.Size != 4)
            {
                Log.Info("Screenshot does not run in 32 bit, the theme engine is 32 bit only");
                return false;
            }
            string content = LocateSageContent();
            if (content == null)
            {
                Log.Info("Sage theme file not found, form graphics not present in the capture");
                return false;
            }

            string folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = content;
            try
            {
                // With no active scheme the theming flag is reset and theming is started afresh
                if (ThemeSupport.SGSGetActiveScheme() == IntPtr.Zero)
                {
                    typeof(ThemeSupport).GetField("s_ThemingStarted", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
                    ThemeSupport.StartTheming(ThemeFile);
                }

                Application.EnableVisualStyles();
                SetCompatibleTextRendering();

                bool themed = ThemeSupport.IsThemed;
                ThemeSupport.GetSageUIColour(SageUIColour.Border);
                if (!themed)
                    Log.Info("Sage theme did not load - set up the Sage 200 look skin, form graphics not present in the capture");
                return themed;
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
        }

        // SetCompatibleTextRenderingDefault throws once a window has been created,
        // the setting is then written through reflection
        static void SetCompatibleTextRendering()
        {
            try { Application.SetCompatibleTextRenderingDefault(false); }
            catch (InvalidOperationException)
            {
                FieldInfo field = typeof(Control).GetField("useCompatibleTextRenderingDefault", BindingFlags.NonPublic | BindingFlags.Static);
                if (field != null)
                    field.SetValue(null, false);
                else
                    typeof(Control).GetProperty("useCompatibleTextRenderingDefault", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, false, null);
            }
        }

        // The folder holding the theme file, used as the working directory for the theme load.
        // The registry is read first to use the real install location.
        static string LocateSageContent()
        {
            const string Registry = @"SOFTWARE\SageMMS\Shared";
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Registry))
            {
                string folder = key?.GetValue("WorkstationInstallFolder") as string;
                if (!string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, ThemeFile)))
                    return folder;
            }

            // Otherwise the folder of the Sage controls assembly is tried
            string assemblies = Path.GetDirectoryName(typeof(ThemeSupport).Assembly.Location);
            if (!string.IsNullOrEmpty(assemblies) && File.Exists(Path.Combine(assemblies, ThemeFile)))
                return assemblies;

            return null;
        }
    }
}
