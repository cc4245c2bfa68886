/*
 * Starts Setup: takes an optional -Package path from the arguments, has SitePackage.Find look
 * there and in Setup's own folder, and runs the wizard over an Installer for that package. A read
 * or format error is shown in a message box, and Setup then ends without opening its window.
 */
using Draroro.Sage200.WebAPI.Setup.Core;
using Draroro.Sage200.WebAPI.Setup.Ui;

namespace Draroro.Sage200.WebAPI.Setup;

internal static class Program
{
    public static string Version => typeof(Program).Assembly.GetName().Version!.ToString();

    /// <summary>Setup [-Package &lt;site package zip&gt;]: without one, the package built in or beside Setup.</summary>
    [STAThread]
    private static void Main(string[] args)
    {
        int at = Array.FindIndex(args, a => string.Equals(a, "-Package", StringComparison.OrdinalIgnoreCase));
        // A -Package with no value after it counts as none, so the default search is used.
        string? explicitPath = at >= 0 && at + 1 < args.Length ? args[at + 1] : null;

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        SitePackage? package;
        try
        {
            package = SitePackage.Find(explicitPath, AppContext.BaseDirectory);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException)
        {
            MessageBox.Show(ex.Message, "Draroro Sage 200 Web API Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        Application.Run(new SetupForm(new Installer(package!)));
    }
}
