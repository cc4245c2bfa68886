using Draroro.Sage200.Coordinators;
using Draroro.Sage200.Coordinators.SOP;

namespace Draroro.Sage200.Forms.SOP
{
    /// <summary>
    /// Allocates stock to SOP order lines from a CSV file of order number, stock code and quantity to allocate.
    /// </summary>
    public class ImportStockAllocationsForm : BaseImportCsvForm
    {
        public ImportStockAllocationsForm() : base("stock allocations",
            "The file has a header row and three columns: order number, stock code and the quantity to allocate.",
            "Some allocations were not imported. Please see the following list.",
            "Stock allocations imported successfully.")
        {
            Name = "ImportStockAllocationsForm";
            Text = "Import Stock Allocations";
        }

        protected override ProgressCoordinator CreateCoordinator(string Filename) => new ImportStockAllocationsCoordinator(Filename);
    }
}
