// TEMPORARY, until the add-on (002_DraroroSage200/Draroro.Sage200.csproj) builds: the two 002 types the site calls,
// declared as 002 declares them. When 002 builds, drop this file from the csproj and reference 002 instead.
namespace Draroro.Sage200.Models
{
    public interface IMessageRegistration
    {
        void SubscribeToMessages();
    }
}

namespace Draroro.Sage200
{
    public class QUAVONEXEntityLogs
    {
        public static void CreateEntry(object Module, object Entity, object Key, string Message)
        {
            throw new System.NotSupportedException("The entity log is the add-on's (002), which is not in this build yet.");
        }
    }
}
