/*
 * Builds and drives a set of TabPage controls hosted in a named tab control on an AmendableForm.
 * Add creates a tab container and the page inside it, wires the page to the form and calls its
 * Loaded hook. Load, Clear, BeforeSave and Save then pass through to every page in list order, and
 * each Save overload wraps all the pages in one PersistentObjectTransaction. The availability
 * extender, either looked up by name or passed in, receives determine-availability flags for
 * selected kinds of control.
 */
using System;
using System.Collections.Generic;
using Sage.Common.Amendability;
using System.Windows.Forms;
using Sage.ObjectStore;
using Sage.Common.Controls;
using NLog;

namespace Draroro.Sage200.Controls
{
    public class TabPages : List<TabPage>
    {
        private AmendableForm mpForm;
        private AmendableControl mpTabControl;
        private AvailabilityExtender mpAvailabilityExtender;

        /// <summary>
        /// Resolves the extender and the tab control by name on the form; the second constructor
        /// takes both ready-made.
        /// </summary>
        public TabPages(AmendableForm Form, string AvailabilityExtenderName, string TabControlName) : base()
        {
            this.mpForm = Form;
            this.mpAvailabilityExtender = this.mpForm.GetAvailabilityExtender(AvailabilityExtenderName);
            this.mpTabControl = this.mpForm.FindControlByName(TabControlName);
            return;
        }

        public TabPages(AmendableForm Form, AvailabilityExtender AvailabilityExtender, AmendableControl TabControl) : base()
        {
            this.mpForm = Form;
            this.mpAvailabilityExtender = AvailabilityExtender;
            this.mpTabControl = TabControl;
            return;
        }

        public TabPage Add(System.Type TabPageType)
        {
            return this.Add(TabPageType, false);
        }

        /// <summary>
        /// For a type named ContactsPage, this adds a container named ContactsPageTabPage. Inside
        /// it, it adds a control created from the type's full name and named ContactsPage, and the
        /// tab caption comes from that page's Title.
        /// </summary>
        public TabPage Add(System.Type TabPageType, bool Readonly)
        {
            int tabIndex = this.mpTabControl.Controls.Add("TabPage", (TabPageType.Name.ToString() + "TabPage"));
            AmendableControl tab = this.mpTabControl.Controls[tabIndex];
            int pageIndex = tab.Controls.Add(TabPageType.FullName, TabPageType.Name.ToString());
            TabPage page1 = tab.Controls[pageIndex].UnderlyingControl as TabPage;
            tab.Text = page1.Title;
            page1.Readonly = Readonly;
            page1.Dock = DockStyle.Fill;
            page1.Margin = new Padding(5);
            page1.Padding = new Padding(5);
            // Form, Readonly and list membership are all set before Loaded runs, so an override of
            // Loaded can use them.
            page1.Form = this.mpForm;
            base.Add(page1);
            page1.Loaded();
            return page1;
        }

        /// <summary>
        /// Does nothing when no extender was found. Otherwise it flags every nested control on
        /// every page, and only afterwards asks the extender to reindicate, and only when
        /// Reindicate is true.
        /// </summary>
        public void SetDetermineAvailability(bool Reindicate)
        {
            if (this.mpAvailabilityExtender != null)
            {
                foreach (TabPage page1 in this)
                {
                    foreach (Control control1 in page1.Controls)
                    {
                        this.SetControlsAvailability(control1);
                    }
                }
                if (Reindicate)
                {
                    this.mpAvailabilityExtender.Reindicate();
                }
            }
        }

        private void SetControlsAvailability(Control Control)
        {
            foreach (Control control1 in Control.Controls)
            {
                this.SetControlsAvailability(control1);
            }
            this.SetDetermineAvailability(Control, true);
        }

        /// <summary>
        /// Recurses first, so children are flagged before their parent. Only controls whose exact
        /// runtime type name is one of these nine reach the extender. This overload uses the
        /// extender without a null check, unlike the bool overload.
        /// </summary>
        public void SetDetermineAvailability(Control Control, bool Value)
        {
            foreach (Control control1 in Control.Controls)
            {
                this.SetDetermineAvailability(control1, Value);
            }
            string typeName = Control.GetType().Name;
            switch (typeName)
            {
                case "Grid":
                case "List":
                case "NumericUpDown":
                case "MemoryCheckBox":
                case "RemoteDirectoryTextBox":
                case "Password":
                case "CheckedListBox":
                case "ComboBox":
                case "GroupBox":
                    this.mpAvailabilityExtender.SetDetermineAvailability(Control, Value);
                    break;
            }
        }

        public void Load(object Object)
        {
            foreach (TabPage page1 in this)
            {
                page1.Load(Object);
            }
        }

        public void Clear()
        {
            foreach (TabPage page1 in this)
            {
                page1.Clear();
            }
        }

        /// <summary>
        /// Stops at the first page that returns true and returns true. With no pages, or when every
        /// page returns false, it returns false.
        /// </summary>
        public bool BeforeSave()
        {
            bool flag1 = false;
            foreach (TabPage page1 in this)
            {
                flag1 = page1.BeforeSave();
                if (flag1)
                {
                    break;
                }
            }
            return flag1;
        }

        /// <summary>
        /// Every page saves inside a single transaction. Commit runs only after every page returns,
        /// so an exception from any page skips Commit.
        /// </summary>
        public void Save(object Object)
        {
            using (PersistentObjectTransaction transaction1 = new PersistentObjectTransaction())
            {
                foreach (TabPage page1 in this)
                {
                    page1.Save(Object);
                }
                transaction1.Commit();
            }
            return;
        }

        public void Save()
        {
            using (PersistentObjectTransaction transaction1 = new PersistentObjectTransaction())
            {
                foreach (TabPage page1 in this)
                {
                    page1.Save();
                }
                transaction1.Commit();
            }
            return;
        }
    }
}
