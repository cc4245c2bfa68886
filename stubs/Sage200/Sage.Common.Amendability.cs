// Stands in for Sage 200's form amendment framework (Sage.Common.Amendability): an AmendableForm wraps a Sage form for an
// add-on, which finds the form's controls by name. Opened is raised when the desktop loads a form (Sage.MMS.BaseForm),
// with the form wrapped as the sender; the add-on's FormController listens to it.
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Sage.Common.Amendability
{
    /// <summary>Called when a screen has finished saving; true when it saved.</summary>
    public delegate void EndSaveHandler(bool success);

    /// <summary>Called when a screen shows another business object.</summary>
    public delegate void NewBusinessObjectSelectedHandler(object businessObject);

    public class AmendableForm : AmendableControl
    {
        public AmendableForm(Form form) : base(form)
        {
        }

        /// <summary>Raised when the desktop opens a form; sender is the form as an AmendableForm.</summary>
        public static event EventHandler Opened;

        public static void RaiseOpened(Form form) => Opened?.Invoke(new AmendableForm(form), EventArgs.Empty);

        /// <summary>The form's availability extenders, by their names and the names of the controls they decide.</summary>
        public System.Collections.Hashtable GetAvailabilityExtenders() => Extenders(UnderlyingControl);

        /// <summary>The availability extenders of the form's control of this name, by name.</summary>
        public System.Collections.Hashtable GetAvailabilityExtenders(string controlName) => Extenders(FindControlByName(controlName)?.UnderlyingControl);

        private static System.Collections.Hashtable Extenders(Control owner)
        {
            var extenders = new System.Collections.Hashtable();
            for (Type type = owner?.GetType(); type != null && type != typeof(Control); type = type.BaseType)
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (field.GetValue(owner) is Sage.Common.Controls.AvailabilityExtender extender)
                    {
                        extenders[field.Name] = extender;
                        foreach (Control control in extender.Determined) extenders[control.Name] = extender;
                    }
            return extenders;
        }

        public new Form UnderlyingControl => (Form)base.UnderlyingControl;

        /// <summary>The objects the screen is bound to.</summary>
        public System.Collections.IList BoundObjects => (UnderlyingControl as Sage.MMS.BaseForm)?.BoundObjects ?? new Sage.Common.Collections.BoundObjectCollection();

        /// <summary>Raised when the screen has finished saving; true when it saved.</summary>
        public event EndSaveHandler EndSave
        {
            add { if (UnderlyingControl is Sage.MMS.BaseForm screen) screen.EndSave += value; }
            remove { if (UnderlyingControl is Sage.MMS.BaseForm screen) screen.EndSave -= value; }
        }

        /// <summary>Raised before the screen saves its bound objects; cancelling stops the save.</summary>
        public event System.ComponentModel.CancelEventHandler BeginSave
        {
            add { if (UnderlyingControl is Sage.MMS.BaseForm screen) screen.BeginSave += value; }
            remove { if (UnderlyingControl is Sage.MMS.BaseForm screen) screen.BeginSave -= value; }
        }

        public event NewBusinessObjectSelectedHandler NewBusinessObjectSelected
        {
            add { if (UnderlyingControl is Sage.MMS.BaseForm screen) screen.NewBusinessObjectSelected += value; }
            remove { if (UnderlyingControl is Sage.MMS.BaseForm screen) screen.NewBusinessObjectSelected -= value; }
        }

        public event EventHandler Resize { add { UnderlyingControl.Resize += value; } remove { UnderlyingControl.Resize -= value; } }

        public string Name => UnderlyingControl.Name;

        /// <summary>The control of the form with this name, at any depth; null when there is none.</summary>
        public AmendableControl FindControlByName(string name)
        {
            Control[] found = UnderlyingControl.Controls.Find(name, true);
            return found.Length == 0 ? null : new AmendableControl(found[0]);
        }
    }

    public class AmendableControl
    {
        public AmendableControl(Control control)
        {
            UnderlyingControl = control;
        }

        public Control UnderlyingControl { get; }

        public string Text { get { return UnderlyingControl.Text; } set { UnderlyingControl.Text = value; } }
        public Font Font { get { return UnderlyingControl.Font; } set { UnderlyingControl.Font = value; } }
        public Color ForeColor { get { return UnderlyingControl.ForeColor; } set { UnderlyingControl.ForeColor = value; } }
        public bool Visible { get { return UnderlyingControl.Visible; } set { UnderlyingControl.Visible = value; } }
        public int Width { get { return UnderlyingControl.Width; } set { UnderlyingControl.Width = value; } }
        public DockStyle Dock { get { return UnderlyingControl.Dock; } set { UnderlyingControl.Dock = value; } }
        public void BringToFront() => UnderlyingControl.BringToFront();

        /// <summary>The control's child controls; an add-on may add new ones by type name.</summary>
        public AmendableControlCollection Controls => new AmendableControlCollection(UnderlyingControl);
    }

    public class AmendableControlCollection
    {
        private readonly Control _owner;
        public AmendableControlCollection(Control owner) { _owner = owner; }

        public AmendableControl this[int index] => new AmendableControl(_owner.Controls[index]);

        private static Type Resolve(string typeName) => string.IsNullOrEmpty(typeName) ? null
            : typeof(AmendableControl).Assembly.GetType("Sage.Common.Controls." + char.ToUpper(typeName[0]) + typeName.Substring(1))
                ?? typeof(Control).Assembly.GetType("System.Windows.Forms." + typeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);

        /// <summary>Creates a control of the type named (a WinForms control's short name, or a full type name) by either
        /// argument, named by the other, and adds it; returns its index.</summary>
        public int Add(string typeName, string name)
        {
            Type type = Resolve(typeName);
            if (type == null && (type = Resolve(name)) != null) name = typeName;
            // A name without a type (panelAMP) is a control of the kind its leading word names.
            type = type ?? Resolve(new string(typeName.TakeWhile(char.IsLower).ToArray()))
                ?? throw new ArgumentException("No control type " + typeName + ".");
            Control control = (Control)Activator.CreateInstance(type);
            control.Name = name;
            _owner.Controls.Add(control);
            return _owner.Controls.IndexOf(control);
        }
    }
}
