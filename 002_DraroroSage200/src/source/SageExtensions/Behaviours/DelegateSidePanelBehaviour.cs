using System;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Behaviours
{

    /// <summary>Attach an action to a registered form type</summary>
    public class DelegateSidePanelFormBehaviour : ISidePanelFormBehaviour
    {
        private Action<SidePanelContext> action;

        /// <param name="FormType">Form type the action applies to</param>
        /// <param name="Action">Action to run against the panel</param>
        public DelegateSidePanelFormBehaviour(Type FormType, Action<SidePanelContext> Action)
        {
            this.FormType = FormType;
            this.action = Action;
        }

        /// <inheritdoc />
        public Type FormType { get; private set; }

        /// <inheritdoc />
        public void Apply(SidePanelContext Context) => this.action?.Invoke(Context);
    }
}
