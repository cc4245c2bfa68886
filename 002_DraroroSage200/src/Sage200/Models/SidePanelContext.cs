namespace Draroro.Sage200.Controls
{
    #region Using Directives

    using Sage.ObjectStore.Controls;

    using System.Windows.Forms;

    using Draroro.Sage200.Models;

    #endregion

    public interface ISidePanelControl
    {
        void Initialise(SidePanelContext Context);
    }
}
