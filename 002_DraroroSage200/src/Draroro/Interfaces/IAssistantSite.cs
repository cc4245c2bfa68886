/*
 * Contract for a site that builds page URLs, greets, and receives kind-tagged JSON for a page.
 */
namespace Draroro.Sage200.Assistant
{

    public interface IAssistantSite
    {
        string PageUrl(Sage.Accounting.Company Company, string Database, out string Why);

        string Hello();

        void Receive(string Kind, string Json, IAssistantPage Page);
    }
}
