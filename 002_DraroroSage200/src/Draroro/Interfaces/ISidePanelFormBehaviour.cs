/*
 * Contract for behaviour tied to one form Type, applied with a SidePanelContext.
 */
namespace Draroro.Sage200.Behaviours
{
    #region Using Directives

    using System;

    using Draroro.Sage200.Models;

    #endregion

    public interface ISidePanelFormBehaviour
    {
        Type FormType { get; }

        void Apply(SidePanelContext Context);
    }
}
