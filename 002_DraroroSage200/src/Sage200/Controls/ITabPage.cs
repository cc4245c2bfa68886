/*
 * Contract for a tab page that gives its title and saves.
 */
namespace Draroro.Sage200.Controls
{
    #region Using Directives

    using Sage.ObjectStore.Controls;

    #endregion

    public interface ITabPage
    {
        string Title { get; }

        void Save();
    }
}
