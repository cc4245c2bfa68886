namespace Draroro.Sage200.Helpers
{
    /// <summary>
    /// Puts the add-on's own parts into the Sage desktop when it starts there
    /// </summary>
    public static class AddonInstaller
    {
        /// <summary>
        /// The Draroro AI button on the desktop's header
        /// </summary>
        public static void Install()
        {
            DesktopButtonInjection.Install();
            Sage.Common.Amendability.AmendableForm.Opened += (sender, e) => BannerHost.Attach(((Sage.Common.Amendability.AmendableForm)sender).UnderlyingControl);
        }
    }
}
