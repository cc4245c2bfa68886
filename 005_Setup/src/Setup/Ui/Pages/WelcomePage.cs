/*
 * Opens the wizard with what Setup installs, what to have ready, and a note that nothing changes
 * before the Install step. When the backend provides build details or a package, it adds a build
 * line or a button to save that package as a zip file. SavePackage asks where to save, writes the
 * package there, and reports file-system and access errors in a dialog instead of throwing.
 */
using System.IO;
using System.Windows.Forms;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>Welcome: what this does, what you need to have, and where to get the site.</summary>
internal sealed class WelcomePage : WizardPage
{
    public WelcomePage(SetupSession session) : base(session)
    {
        AddText("Setup installs the Draroro Sage 200 Web API on this server, the Sage 200 server. It is the web " +
            "service your other systems use to read and update Sage: stock, customers and orders for the API add-on, " +
            "and the routes of Draroro Channels, Carriers and the other Draroro add-ons you have installed in Sage.");
        AddText("Before you start, have to hand:", Theme.BodyBold, spaceAfter: 4);
        AddBullets(new[]
        {
            "A Windows account for the web service to run as, with its password. It must be a Sage 200 user with " +
                "access to the companies the API serves (a dedicated account whose password does not expire is best).",
            "An administrator sign-in for the SQL Server that holds Sage 200 (your own Windows account, or sa). " +
                "It is used once and not kept.",
            "The Draroro Sage 200 and Draroro Sage 200 API add-ons installed in Sage 200 System Administration.",
        });
        AddText("Setup changes nothing until the Install step, and every step is safe to repeat: if something goes " +
            "wrong, fix it and run Setup again.", color: Theme.Quiet);
        // Without package details no build line is shown; without a build time the ", built" part
        // is left out.
        var info = session.Backend.PackageInfo;
        if (info is not null)
        {
            AddText("This Setup installs Web API build " + info.Display +
                (info.Built == null ? "" : $", built {info.Built}") + ".", color: Theme.Quiet);
        }

        // The save button only appears when the backend holds a package.
        if (session.Backend.Package is { } package)
        {
            Add(MakeButton("Save the installation package (guide, JSON samples, scripted installer)…",
                (_, _) => SavePackage(package)), 10);
        }
    }

    public override string StepName => "Welcome";
    public override string Heading => "Install the Draroro Sage 200 Web API";
    public override string SubHeading => "The web service for Sage 200, on this server's IIS.";

    private void SavePackage(SitePackage package)
    {
        // The suggested name is the product name plus the package's build string, offered on the
        // desktop.
        using var dialog = new SaveFileDialog
        {
            FileName = "Draroro.Sage200.WebAPI-" + package.Info.Build + ".zip",
            Filter = "Zip files (*.zip)|*.zip",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
        };
        // Closing or cancelling the dialog returns without writing anything.
        if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
            return;
        try
        {
            package.SaveAs(dialog.FileName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            ShowError("The package could not be saved.", ex);
        }
    }
}
