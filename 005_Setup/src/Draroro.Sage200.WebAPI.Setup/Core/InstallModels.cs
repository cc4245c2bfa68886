namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary> The site being installed or updated. </summary>
public sealed record SiteChoice(string Site, string App, string PhysicalPath, string Pool);

/// <summary> Account the app pool runs as. </summary>
public sealed record PoolIdentity(string UserName, string Password);

/// <summary> Everything an install run needs. </summary>
public sealed record InstallRequest(SqlTarget Sql, string Database, PoolIdentity Account, SiteChoice Site, string ApiUser);

/// <summary> Outcome of an install or update run. </summary>
public sealed record InstallResult(string SiteUrl, string RefreshKey, string ApiUser, string ApiPassword, string ApiUserNote, SiteCheck Check);
