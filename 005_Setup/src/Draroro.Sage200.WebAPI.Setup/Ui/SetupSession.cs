using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui;

/// <summary>
/// What the wizard has found out and been told, carried from page to page.
/// </summary>
internal sealed class SetupSession
{
    public SetupSession(ISetupBackend backend)
    {
        Backend = backend;
        Snapshot = WebApiSnapshot.NotInstalled;
        Database = "DraroroWebAPI";
        Site = new SiteChoice("Default Web Site", "Draroro.Sage200.WebAPI",
            @"C:\inetpub\Draroro.Sage200.WebAPI", "DraroroWebAPI");
        ApiUser = "api";
    }

    public ISetupBackend Backend { get; }

    // What is on this machine right now.
    public WebApiSnapshot Snapshot { get; set; }

    // The database.
    public SqlTarget? Sql { get; set; }
    public string Database { get; set; }
    public SqlCheck? SqlCheck { get; set; }

    // The account the site runs as.
    public PoolIdentity? Account { get; set; }

    // The site and the API user.
    public SiteChoice? Site { get; set; }
    public string ApiUser { get; set; }

    // Results.
    public InstallResult? Result { get; set; }
    public SiteCheck? LastCheck { get; set; }
}
