using System;
using System.Collections.Generic;
using Sage.Accounting.SOP;
using Draroro.Sage200.Models.MessageTypes;

namespace Draroro.Sage200.Models.Messaging.Carriers
{
	/// <summary>
	/// Message issued when a third party consignment is created. The message carries the
	/// BOL URL's and Tracking URL's of the cartons, which in turn
	/// can be picked up at the proof of delivery point to facilitate a web download.
	/// </summary>
	public class ThirdPartyConsignmentCreatedMessage : Message
	{
		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public ThirdPartyConsignmentCreatedMessage(object sender, ThirdPartyConsignmentMessageEventArgs e) : base(sender, e)
		{ }
	}

	/// <summary>
	/// Args accompanying that message type which is issued when the third party report a consignment creation, which
	/// means a BOL + parcel Tracking ID assigned by the carrier
	/// </summary>
	public class ThirdPartyConsignmentMessageEventArgs : EventArgs
	{
		/// <summary>
		/// The despatch which has been processed.
		/// </summary>
		public SOPDespatchReceipt SOPDespatchReceipt { get; private set; }

		/// <summary>
		/// Populated with the details of the carton(s) in the despatch
		/// </summary>
		public List<ThirdPartyCarton> Cartons { get; private set; }

		/// <summary>
		/// Construct using the given despatch, with the given cartons.
		/// </summary>
		/// <param name="SOPDespatchReceipt">The despatch being recorded</param>
		/// <param name="Cartons">Cartons</param>
		public ThirdPartyConsignmentMessageEventArgs(SOPDespatchReceipt SOPDespatchReceipt, List<ThirdPartyCarton> Cartons)
		{
			this.SOPDespatchReceipt = SOPDespatchReceipt;
			this.Cartons = Cartons;
		}
	}

	/// <summary>
	/// Carton as being despatched
	/// </summary>
	public class ThirdPartyCarton
	{
		/// <summary>
		/// Parcel Identification. Represents an SSCC.
		/// </summary>
		public string SSCC { get; set; }

		/// <summary>
		/// Tracking ID. <see cref="TrackingURL"/> gives access to it via web.
		/// </summary>
		public string Tracking { get; set; }
		public string TrackingURL { get; set; }
		/// <summary>
		/// Consignment note identification.
		/// </summary>
		public string BOL { get; set; }

		/// <summary>
		/// The draroro location code where this carton was identified
		/// </summary>
		public string LocationCode { get; set; }

		/// <summary>
		/// For example "UPS", "DHL" for records
		/// </summary>
		public string Carrier { get; set; }

		/// <summary>
		/// For example "UPS Next Day", "DHL Express"
		/// </summary>
		public string Service { get; set; }

		/// <summary>
		/// The contents of the carton.
		/// </summary>
		public List<ThirdPartyCartonContent> Contents { get; set; } = new List<ThirdPartyCartonContent>();

		public ThirdPartyCarton() { }
	}

	/// <summary>
	/// So, a carton is a collection of content. Which is what this class models.
	/// </summary>
	public class ThirdPartyCartonContent
	{
		public long SOPDespatchReceiptLineID { get; set; }
		public string ItemCode { get; set; }
		public decimal Quantity { get; set; }
		public ThirdPartyCartonContent() { }
	}
}
