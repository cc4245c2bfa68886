/*
 * Declares a delegate type for handlers taking a sender and PersonStatusSelectedEventArgs, in .NET
 * event style.
 */
namespace Draroro.Sage200.Controls.Obbezo
{
    #region Using Directives

    using Sage.ObjectStore;
    using Sage.ObjectStore.Controls;

    using System.Windows.Forms;

    #endregion

    public delegate void PersonStatusSelectedEventHandler(object sender, PersonStatusSelectedEventArgs e);
}
