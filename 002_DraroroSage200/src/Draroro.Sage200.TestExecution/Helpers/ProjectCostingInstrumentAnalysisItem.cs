namespace Draroro.Sage200.Helpers
{
    using Sage.Accounting.ProjectCosting;

    /// <summary>
    /// An instrument analysis item with extra properties related to Project
    /// Costing.
    /// </summary>
    public class ProjectCostingInstrumentAnalysisItem : InstrumentAnalysisItem
    {
        public PCProjectItem ProjectItem { get; set; }

        public PCProjectItem ProjectCostItem { get; set; }

        public decimal ProjectQuantity { get; set; }

        public decimal ProjectValue { get; set; }
    }
}
