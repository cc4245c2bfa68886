/*
 * Contract for a page that exposes its database name and takes JSON replies.
 */
namespace Draroro.Sage200.Assistant
{

    public interface IAssistantPage
    {
        string Database { get; }

        void Reply(string Json);
    }
}
