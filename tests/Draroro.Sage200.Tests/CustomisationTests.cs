using System;
using System.Linq;
using System.Windows.Forms;
using Sage.Accounting.Common;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's changes to Sage's own screens, as the desktop makes them. They run in MMS.exe's domain after
    /// the Initiator (InitiatorTests: Mono cannot start the add-on's logging in a second desktop domain), where opening a
    /// Sage screen stand-in has FormController hand it to the registered handlers.</summary>
    public static class CustomisationTests
    {
        private static T Find<T>(Form screen, string name) where T : Control => (T)screen.Controls.Find(name, true).Single();

        /// <summary>Before the desktop starts: an analysis code of sales orders.</summary>
        public static void Data()
        {
            var code = new AnalysisCode { Name = "Channel" };
            code.Update();
            new AnalysisCodeValue { AnalysisCodeDbKey = code.AnalysisCode, Value = "Web" }.Update();
            new AnalysisCodeMapping { FriendlyClassName = "SOP Document", AnalysisCodeDbKey = code.AnalysisCode, SlotIndex = 1 }.Update();
        }

        /// <summary>Amend order details: the analysis code that an add-on subscribed to is a link; clicking it invokes the subscription with the order.</summary>
        public static string OrderAnalysisCodeHyperlink()
        {
            var mappings = new AnalysisCodeMappingCollection();
            mappings.Find();
            var clicked = new System.Collections.Generic.List<object>();
            Messaging.Subscribe(new Models.AnalysisCodeClickSubscription(((AnalysisCodeMapping)mappings.First).AnalysisCodeMappingDbKey, new Action<object>(clicked.Add)));
            using (var screen = new Sage.MMS.SOP.AmendOrderDetailsForm())
            {
                var order = new Sage.Accounting.SOP.SOPOrder();
                screen.BoundObjects.Add(new object());
                screen.BoundObjects.Add(order);
                screen.Show();
                Application.DoEvents();
                var grid = (Sage.ObjectStore.Controls.Grid)Find<Control>(screen, "AnalysisCodeEntity").Controls[0];
                var cell = ((ListViewItem)grid.Items[0]).SubItems[1].Bounds;
                typeof(Sage.ObjectStore.Controls.Grid).GetMethod("OnMouseClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0) });
                return grid.Columns[1].Hyperlink + " " + grid.Items[0].SubItems[1].HyperlinkVisible + " " + (clicked.SingleOrDefault() == order);
            }
        }
    }
}
