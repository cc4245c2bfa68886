// TEMPORARY, until the add-on (002) compiles src/Sage200/Models/MessageRegistration.cs: the one 002 type the site
// calls that 002 does not build yet, declared as 002 declares it. Then delete this file (CS0436 is an error here so
// that the day both exist, the build says so).
namespace Draroro.Sage200.Models
{
    public interface IMessageRegistration
    {
        void SubscribeToMessages();
    }
}
