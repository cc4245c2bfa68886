/*
 * Copies a Sage sales order or return record into a lighter model by matching property names. The
 * order and return subclasses add only constructors that pass the record on to the base.
 */
using System;
using Nelibur.ObjectMapper;

using Sage.Accounting.DataModel;

namespace Draroro.Sage200.API.Models.SOP.Lists
{
    public class SalesOrderReturn
    {
        #region AutoMapper Properties
        public long SOPOrderReturnID { get; set; }
        public string CustomerAccountNumber { get; set; }
        public string CustomerAccountName { get; set; }
        public string DocumentNo { get; set; }
        public string CustomerDocumentNo { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime RequestedDeliveryDate { get; set; }
        public DateTime PromisedDeliveryDate { get; set; }
        public decimal TotalNetValue { get; set; }
        public decimal TotalTaxValue { get; set; }
        public decimal TotalGrossValue { get; set; }
        #endregion

        /// <summary>
        /// TinyMapper.Bind registers the SOPOrderReturn-to-SalesOrderReturn mapping, and Map then
        /// writes same-named properties from the record onto this instance. Renaming a property in
        /// the region above therefore stops it being filled. The binding runs again on every
        /// construction.
        /// </summary>
        public SalesOrderReturn(Sage.Accounting.DataModel.SOPOrderReturn SOPOrderReturn)
        {
            TinyMapper.Bind<Sage.Accounting.DataModel.SOPOrderReturn, SalesOrderReturn>();
            TinyMapper.Map<Sage.Accounting.DataModel.SOPOrderReturn, SalesOrderReturn>(SOPOrderReturn, this);
        }
        /// <summary>
        /// The parameterless constructor leaves every property at its default.
        /// </summary>
        public SalesOrderReturn()
        {
        }
    }

    public class SalesOrder : SalesOrderReturn
    {
        public SalesOrder(Sage.Accounting.DataModel.SOPOrderReturn SOPOrderReturn)
            : base(SOPOrderReturn)
        {
        }
        public SalesOrder()
        {
        }
    }

    public class SalesReturn : SalesOrderReturn
    {
        public SalesReturn(Sage.Accounting.DataModel.SOPOrderReturn SOPOrderReturn)
            : base(SOPOrderReturn)
        {
        }
    }
}
