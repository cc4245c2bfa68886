/*
 * Provides a grey base user control for one page of an amendable form's tab set. It holds the page
 * title, a read-only flag, the owning form and the object being shown. Load and Save(object) store
 * that object, and Clear resets the page's input controls and forgets it; Loaded, BeforeSave and
 * Save are empty hooks that subclasses override and TabPages calls in turn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Sage.Common.Amendability;

namespace Draroro.Sage200.Controls
{
    public class TabPage : UserControl, ITabPage
    {
        /// <summary>
        /// Set only by the title constructor. With the parameterless constructor it stays null, and
        /// TabPages copies it into the tab caption.
        /// </summary>
        private string mpTitle;
        private bool mpReadonly;
        private AmendableForm mpForm;
        /// <summary>
        /// Holds the last object passed to Load or Save(object); Clear sets it back to null.
        /// </summary>
        private object mpObject;

        public TabPage()
        {
            this.BackColor = Color.FromArgb(217, 217, 217);
            return;
        }

        public TabPage(string Title) : this()
        {
            this.mpTitle = Title;
            return;
        }

        public string Title
        {
            get
            {
                return this.mpTitle;
            }
        }

        public bool Readonly
        {
            get
            {
                return this.mpReadonly;
            }
            set
            {
                this.mpReadonly = value;
                return;
            }
        }

        public object Object
        {
            get
            {
                return this.mpObject;
            }
        }

        public AmendableForm Form
        {
            get
            {
                return this.mpForm;
            }
            set
            {
                this.mpForm = value;
                return;
            }
        }

        public virtual void Loaded()
        {
            return;
        }

        public virtual void Load(object Object)
        {
            this.mpObject = Object;
            return;
        }

        public virtual void Clear()
        {
            foreach (Control control1 in this.Controls)
            {
                this.ClearControl(control1);
            }
            this.mpObject = null;
        }

        /// <summary>
        /// Children are cleared before their parent. The match is on the exact runtime type name,
        /// so a TextBox subclass with another class name is left untouched.
        /// </summary>
        private void ClearControl(Control Control)
        {
            foreach (Control control1 in Control.Controls)
            {
                this.ClearControl(control1);
            }
            string typeName = Control.GetType().Name;
            switch (typeName)
            {
                case "TextBox":
                    ((TextBox)Control).Clear();
                    break;
                case "Text":
                    ((TextBox)Control).Clear();
                    break;
                case "NumericUpDown":
                    ((NumericUpDown)Control).Value = 0;
                    break;
                case "CheckBox":
                    ((CheckBox)Control).Checked = false;
                    break;
                // Both names are cast to Sage.Common.Controls.List, so a control whose type is
                // named Grid must derive from it.
                case "List":
                case "Grid":
                    ((Sage.Common.Controls.List)Control).DataSource = null;
                    break;
            }
        }

        public virtual bool BeforeSave()
        {
            return false;
        }

        /// <summary>
        /// Stores the object first, so an override of the parameterless Save can read it through
        /// Object.
        /// </summary>
        public virtual void Save(object Object)
        {
            this.mpObject = Object;
            this.Save();
            return;
        }

        public virtual void Save()
        {
            return;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "TabPage";
            this.Padding = new Padding(10);
            this.ResumeLayout(false);
        }
    }
}
