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

namespace Draroro.Sage200.Models
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Sage.Common.Amendability;

    #endregion

    /// <summary>What a side panel's controls and behaviours see: the Sage form, the panel and its controls</summary>
    public class SidePanelContext
    {
        private readonly int panelWidth;
        private readonly int formWidth;

        public SidePanelContext(AmendableForm Form, Panel Panel, int PanelWidth, int FormWidth, List<Control> Controls)
        {
            this.Form = Form;
            this.Panel = Panel;
            this.panelWidth = PanelWidth;
            this.formWidth = FormWidth;
            this.Controls = Controls;
        }

        public AmendableForm Form { get; private set; }

        public Panel Panel { get; private set; }

        public List<Control> Controls { get; private set; }

        /// <summary>The Sage form's control of this name, when it is a T</summary>
        public T FindControl<T>(string Name) where T : Control
            => this.Form.FindControlByName(Name)?.UnderlyingControl as T;

        /// <summary>Shows the panel (and the form's room for it) while Visible holds, checked again whenever Subscribe's event fires</summary>
        public void BindPanelVisibility(Action<EventHandler> Subscribe, Func<bool> Visible)
        {
            EventHandler apply = (s, e) =>
            {
                bool visible = Visible();
                this.Panel.Visible = visible;
                this.Form.Width = visible ? this.formWidth : this.formWidth - this.panelWidth;
            };
            Subscribe(apply);
            apply(this, EventArgs.Empty);
        }
    }
}
