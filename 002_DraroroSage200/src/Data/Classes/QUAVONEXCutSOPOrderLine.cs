/*
 * Records one cut against a sales order or return line: a persisted row holding the line's order
 * key, print sequence, item code and unit price, plus the cut quantity and reason the caller
 * gives.
 */
using System;
using Sage.Common.Model;
using Sage.Common.Utility;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.Accounting;

namespace Draroro.Sage200
{
    public class QUAVONEXCutSOPOrderLine : PersistentQUAVONEXCutSOPOrderLine
    {
        /// <summary>
        /// The line's DbKey is cast to long before storage, and Quantity takes CutQuantity rather
        /// than the line's own quantity.
        /// </summary>
        public QUAVONEXCutSOPOrderLine(Sage.Accounting.SOP.SOPOrderReturnLine Line, decimal CutQuantity, string Reason)
        {
            this.SOPOrderReturn = (long)Line.SOPOrderReturnDbKey;
            this.PrintSequenceNo = Line.PrintSequenceNumber;
            this.ItemCode = Line.ItemCode;
            this.UnitSellingPrice = Line.UnitSellingPrice;
            this.Quantity = CutQuantity;
            this.Reason = Reason;



        }

        public QUAVONEXCutSOPOrderLine()
        {
        }

        public QUAVONEXCutSOPOrderLine(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType)
        {
        }
    }
}
