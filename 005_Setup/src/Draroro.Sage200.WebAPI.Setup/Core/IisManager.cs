namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>One IIS application, as applicationHost.config describes it.</summary>
public sealed record IisApp(string Site, string Path, string PhysicalPath, string Pool);
