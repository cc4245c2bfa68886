/*
 * Request bodies for the sales document calls: a new document with its header fields and lines, a
 * header-only update, a delivery address, and the line quantities sent to allocate, despatch or
 * receive. The dates and the unit price are nullable, so they can be left null, while Quantity has
 * no null and defaults to zero.
 */
using System;
using System.Collections.Generic;

namespace Draroro.Sage200.API.Models.SOP
{
    public class SalesDocumentRequest
    {
        public string Customer { get; set; }
        public string CustomerDocumentNo { get; set; }
        public DateTime? DocumentDate { get; set; }
        public DateTime? RequestedDeliveryDate { get; set; }
        public DateTime? PromisedDeliveryDate { get; set; }
        public string Warehouse { get; set; }
        /// <summary>
        /// Keyed by analysis code name; it stays null unless it is set, because the constructor
        /// creates only Lines.
        /// </summary>
        public Dictionary<string, string> AnalysisCodes { get; set; }
        public DeliveryAddressUpdate DeliveryAddress { get; set; }
        public List<SalesDocumentLine> Lines { get; set; }

        /// <summary>
        /// Lines starts as an empty list, so a request built without lines holds an empty
        /// collection rather than null.
        /// </summary>
        public SalesDocumentRequest()
        {
            Lines = new List<SalesDocumentLine>();
        }
    }

    public class SalesDocumentLine
    {
        public string ItemCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal? UnitPrice { get; set; }
        public string Warehouse { get; set; }
    }

    /// <summary>
    /// Unlike SalesDocumentRequest it has no customer, warehouse or lines, only the header fields.
    /// </summary>
    public class SalesDocumentHeaderUpdate
    {
        public string CustomerDocumentNo { get; set; }
        public DateTime? DocumentDate { get; set; }
        public DateTime? RequestedDeliveryDate { get; set; }
        public DateTime? PromisedDeliveryDate { get; set; }
        public Dictionary<string, string> AnalysisCodes { get; set; }
        public DeliveryAddressUpdate DeliveryAddress { get; set; }
    }

    /// <summary>Delivery address fields; those left null keep their value.</summary>
    public class DeliveryAddressUpdate
    {
        public string Description { get; set; }
        public string PostalName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string PostCode { get; set; }
        public string Contact { get; set; }
        public string TelephoneNo { get; set; }
        public string FaxNo { get; set; }
        public string EmailAddress { get; set; }
        public string TaxNo { get; set; }
    }

    /// <summary>Allocate / despatch / receive body: the lines (none = everything left) and the date.</summary>
    public class LineQuantitiesRequest
    {
        public DateTime? Date { get; set; }
        public List<LineQuantity> Lines { get; set; }

        /// <summary>
        /// Lines starts empty, which is the case the class comment reads as everything left to do.
        /// </summary>
        public LineQuantitiesRequest()
        {
            Lines = new List<LineQuantity>();
        }
    }

    public class LineQuantity
    {
        public string ItemCode { get; set; }
        public decimal Quantity { get; set; }
    }
}
