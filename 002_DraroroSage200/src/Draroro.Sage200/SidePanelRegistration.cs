using System;
using System.Windows.Forms;

namespace Draroro.Sage200
{
    /// <summary>A control registered to show in the side panel of a Sage form type</summary>
    public class SidePanelRegistration
    {
        public SidePanelRegistration(Type FormType, string Name, Func<Control> Factory)
        {
            this.FormType = FormType;
            this.Name = Name;
            this.Factory = Factory;
        }

        public Type FormType { get; private set; }

        public string Name { get; private set; }

        public Func<Control> Factory { get; private set; }
    }
}
