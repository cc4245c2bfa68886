using System;
using System.Windows.Forms;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Behaviours
{

    /// <summary>Base-class for side panel behaviours attached to a Windows Forms form type</summary>
    /// <typeparam name="TForm">System.Windows.Forms form type</typeparam>
    public abstract class SidePanelFormBehaviour<TForm> 
        : ISidePanelFormBehaviour where TForm : Form
    {
        /// <inheritdoc />
        public Type FormType => typeof(TForm);

        /// <inheritdoc />
        void ISidePanelFormBehaviour.Apply(SidePanelContext Context)
        {
            this.Apply(Context, ((Sage.Common.Amendability.AmendableControl)Context.Form).UnderlyingControl as TForm);
        }

        /// <summary>Apply behaviour to the panel</summary>
        /// <param name="Context">Access to Sage Form, underlying form</param>
        /// <param name="UnderlyingForm">Underlying Windows Forms form</param>
        protected abstract void Apply(SidePanelContext Context, TForm UnderlyingForm);
    }
}
