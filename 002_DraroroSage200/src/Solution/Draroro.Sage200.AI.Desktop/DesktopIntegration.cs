namespace Draroro.Sage200
{
    /// <summary>The Sage desktop's own docking host: where it is loaded, the desktop docks its own content and the
    /// header button is not added</summary>
    internal static class DesktopIntegration
    {
        internal const string HostAssemblyName = "Sage.Accounting.WPF.Integration";
    }
}
