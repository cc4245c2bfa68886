
namespace Draroro.Sage200.Helpers
{
    public static class Messaging
    {
        /// <summary>
        /// Registers this add-on, by its licensed feature, as a publisher on the Draroro messaging hub
        /// </summary>
        public static void RegisterAddon(LicenseTypeEnum LicenseType)
        {
            Draroro.Sage200.Messaging.RegisterPublisher(QUAVONEXLicense.FeatureName(LicenseType));
        }
    }
}
