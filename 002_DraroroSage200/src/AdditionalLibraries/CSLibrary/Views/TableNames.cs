namespace Draroro.Sage200.Views
{
    /// <summary>
    /// Names of the Obbezo warehouse box tables
    /// </summary>
    public static class TableNames
    {
        public const string ObbezoWABBox = "ObbezoWABBox";
        public const string ObbezoBoxMailingCarrier = "ObbezoWABBoxMailingCarrier";
        public const string ObbezoBoxCourier = "ObbezoWABBoxCourier";
        public const string ObbezoBoxDespatchNote = "ObbezoWABBoxDespatchNote";
        public const string ObbezoBoxDespatchReceipt = "ObbezoWABBoxDespatchReceipt";
        public const string ObbezoBoxDistance = "ObbezoWABBoxDistance";
        public const string ObbezoBoxStockCarrier = "ObbezoWABBoxStockCarrier";
        public const string ObbezoBoxesNoTransport = "ObbezoWABBoxesNoTransport";
    }
}
