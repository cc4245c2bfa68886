using System.Drawing;
using Draroro.Sage200.Coordinators;
using Draroro.Sage200.Coordinators.SOP;
using CheckBox = Sage.Common.Controls.CheckBox;

namespace Draroro.Sage200.Forms.SOP
{
    /// <summary>
    /// Deletes or reduces SOP order lines from a CSV file of order number, stock code and optionally the quantity to take off;
    /// the Obbezo pre-allocations of the lines are reduced too when asked.
    /// </summary>
    public class ImportSalesOrderLineDeletionsForm : BaseImportCsvForm
    {
        private CheckBox _cbPreallocations;

        public ImportSalesOrderLineDeletionsForm() : base("order line deletions",
            "The file has a header row and two or three columns: order number, stock code and optionally the quantity to take off the line (else all that is outstanding).",
            "Some order lines were not deleted. Please see the following list.",
            "Order line deletions imported successfully.")
        {
            _cbPreallocations = new CheckBox();
            _cbPreallocations.Location = new Point(20, 115);
            _cbPreallocations.Name = "_cbPreallocations";
            _cbPreallocations.Size = new Size(400, 20);
            _cbPreallocations.TabIndex = 3;
            _cbPreallocations.Text = "Reduce the lines' Obbezo pre-allocations";
            AddOption(_cbPreallocations);
            Name = "ImportSalesOrderLineDeletionsForm";
            Text = "Import Sales Order Line Deletions";
        }

        protected override ProgressCoordinator CreateCoordinator(string Filename) => new DeleteLinesCoordinator(Filename, _cbPreallocations.Checked);
    }
}
