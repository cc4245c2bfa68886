using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Sage.Common.Data;
using Sage.Common.ServiceModel;
using Sage.Common.Syndication;
using Sage.Common.Utility;
using Sage.Common.Validation;
using Sage.Common.Instrumentation;
using Sage.ObjectStore;
using Sage.Accounting.CashBook;
using Sage.Accounting.Common;
using Sage.Accounting.Effectivity;
using Sage.Accounting.Documents;
using Sage.Accounting.Invoicing;
using Sage.Accounting.MetaDispatcher;
using Sage.Accounting.Nominal;
using Sage.Accounting.Outlook;
using Sage.Accounting.PayRun;
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.Reports;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.Security;
using Sage.Accounting.Services;
using Sage.Accounting.SimplePayroll;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.VAT;
using Sage.Common.Reports;
using Sage.Common.Services;
using Sage.ObjectStore.Services;
using Sage.Accounting;
using Sage.Reporting.Engine;
using Sage.Reporting.Engine.Integration;
using Sage.Reporting.Engine.Integration.WindowsForms;
using Sage.Common.Reports.Print;
using Sage.Common.Reports.Services.Export;
using Sage.ObjectStore.Builder;
using Sage.Accounting.Financials.Analysis;
using Sage.Accounting.Common.Forms;
using Sage.Utils;
using Sage.Utils.Linq;
using Sage.Common.Services.MetaData.Admin;
using Sage.Common.Services.MetaData;
using static System.Net.Mime.MediaTypeNames;
using Sage.MMSAdmin.Support;
using Newtonsoft.Json;
using System.Net.Http;
using Sage.Accounting.Commercials;
using Sage.MMSAdmin.Commercials;
using Sage.MMS.FormAdapters;
using Sage.Manufacturing.BusinessObjects;
using Sage.Accounting.Financials.Consolidation;
using Sage.ObjectStore.Util;
using Sage.Common.Collections;
using Sage.Accounting.JobCosting;
using Sage.Accounting.Reporting;
using Sage.Common.Controls;
using Sage.Accounting.Financials;
using Sage.MMS.SOP;
using Sage.MMS.POP;
using Sage.MMSAdmin.ManifestSchema;
using Sage.MMS;
using Sage.MMS.Controls;
using Sage.MMS.OrderProcessing;
using Sage.ObjectStore.Forms;
using Sage.ObjectStore.Services.Attributes;

namespace Draroro.Sage200
{
    #region Collection Classes

    [DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class PersistentQUAVONEXJobBagItems: PersistentObjectCollection
	{
		public PersistentQUAVONEXJobBagItems(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual PersistentQUAVONEXJobBagItem this[int index]
		{
			get
			{
				return (PersistentQUAVONEXJobBagItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new PersistentQUAVONEXJobBagItem();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual PersistentQUAVONEXJobBagItem First
		{
			get
			{
				return (PersistentQUAVONEXJobBagItem)base.First;
			}
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class PersistentQUAVONEXStockTransferItems: PersistentObjectCollection
	{
		public PersistentQUAVONEXStockTransferItems(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual PersistentQUAVONEXStockTransferItem this[int index]
		{
			get
			{
				return (PersistentQUAVONEXStockTransferItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new PersistentQUAVONEXStockTransferItem();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual PersistentQUAVONEXStockTransferItem First
		{
			get
			{
				return (PersistentQUAVONEXStockTransferItem)base.First;
			}
		}
	}
	#endregion Collection Classes

	#region Foreign Classes
	/// <summary>
	/// The QUAVONEX_AnalysisCodeLink class represents a concrete custom foreign class.
	/// </summary>
	public class QUAVONEXAnalysisCodeLink : PersistentQUAVONEXAnalysisCodeLink
	{
		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXAnalysisCodeLink"/>.
		/// </summary>
		public QUAVONEXAnalysisCodeLink()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXAnalysisCodeLink"/> with the given serialization data.
		/// </summary>
		/// <param name="connectionData">A data context through which ObjectStore objects can be loaded and saved.</param>
		/// <param name="metaDataType">The meta data type of this object.</param>
		public QUAVONEXAnalysisCodeLink(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType)
		{
		}
	}

	/// <summary>
	/// The QUAVONEX_AnalysisCodeValueLink class represents a concrete custom foreign class.
	/// </summary>
	public class QUAVONEXAnalysisCodeValueLink : PersistentQUAVONEXAnalysisCodeValueLink
	{
		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXAnalysisCodeValueLink"/>.
		/// </summary>
		public QUAVONEXAnalysisCodeValueLink()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXAnalysisCodeValueLink"/> with the given serialization data.
		/// </summary>
		/// <param name="connectionData">A data context through which ObjectStore objects can be loaded and saved.</param>
		/// <param name="metaDataType">The meta data type of this object.</param>
		public QUAVONEXAnalysisCodeValueLink(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType)
		{
		}
	}

	/// <summary>
	/// The QUAVONEX_AnalysisCodeInFilter class represents a concrete custom foreign class.
	/// </summary>
	public class QUAVONEXAnalysisCodeInFilter : PersistentQUAVONEXAnalysisCodeInFilter
	{
		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXAnalysisCodeInFilter"/>.
		/// </summary>
		public QUAVONEXAnalysisCodeInFilter()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXAnalysisCodeInFilter"/> with the given serialization data.
		/// </summary>
		/// <param name="connectionData">A data context through which ObjectStore objects can be loaded and saved.</param>
		/// <param name="metaDataType">The meta data type of this object.</param>
		public QUAVONEXAnalysisCodeInFilter(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType)
		{
		}

		/// <summary>
		/// Gets or sets the value of primary QUAVONEXAnalysisCodeFilter object that contains this foreign object.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXAnalysisCodeFilter QUAVONEXAnalysisCodeFilter
		{
			get
			{
				if (_QUAVONEXAnalysisCodeFilterObject.IsNull)
				{
				   _QUAVONEXAnalysisCodeFilterObject.ValueRaw = GetForeignObject(new QUAVONEXAnalysisCodeFilter(), _QUAVONEXAnalysisCodeFilter.GetDbKey());
				}
				return (QUAVONEXAnalysisCodeFilter)_QUAVONEXAnalysisCodeFilterObject.Value;
			}
			set
			{
				base.QUAVONEXAnalysisCodeFilter = value;
			}
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class QUAVONEXAnalysisCodeInFilters: PersistentQUAVONEXAnalysisCodeInFilters
	{
		public QUAVONEXAnalysisCodeInFilters(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXAnalysisCodeInFilter this[int index]
		{
			get
			{
				return (QUAVONEXAnalysisCodeInFilter)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new QUAVONEXAnalysisCodeInFilter();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXAnalysisCodeInFilter First
		{
			get
			{
				return (QUAVONEXAnalysisCodeInFilter)base.First;
			}
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class QUAVONEXCutSOPOrderLines: PersistentQUAVONEXCutSOPOrderLines
	{
		public QUAVONEXCutSOPOrderLines(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXCutSOPOrderLine this[int index]
		{
			get
			{
				return (QUAVONEXCutSOPOrderLine)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new QUAVONEXCutSOPOrderLine();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXCutSOPOrderLine First
		{
			get
			{
				return (QUAVONEXCutSOPOrderLine)base.First;
			}
		}
	}
	/// <summary>
	/// The QUAVONEX_EmailQueue class represents a concrete custom foreign class.
	/// </summary>
	public class QUAVONEXEmailQueue : PersistentQUAVONEXEmailQueue
	{
		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXEmailQueue"/>.
		/// </summary>
		public QUAVONEXEmailQueue()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXEmailQueue"/> with the given serialization data.
		/// </summary>
		/// <param name="connectionData">A data context through which ObjectStore objects can be loaded and saved.</param>
		/// <param name="metaDataType">The meta data type of this object.</param>
		public QUAVONEXEmailQueue(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType)
		{
		}
	}

	/// <summary>
	/// The QUAVONEX_EntityLog class represents a concrete custom foreign class.
	/// </summary>
	public class QUAVONEXEntityLog : PersistentQUAVONEXEntityLog
	{
		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXEntityLog"/>.
		/// </summary>
		public QUAVONEXEntityLog()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXEntityLog"/> with the given serialization data.
		/// </summary>
		/// <param name="connectionData">A data context through which ObjectStore objects can be loaded and saved.</param>
		/// <param name="metaDataType">The meta data type of this object.</param>
		public QUAVONEXEntityLog(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType)
		{
		}
	}

	/// <summary>
	/// The QUAVONEX_Key class represents a concrete custom foreign class.
	/// </summary>
	public class QUAVONEXKey : PersistentQUAVONEXKey
	{
		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXKey"/>.
		/// </summary>
		public QUAVONEXKey()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXKey"/> with the given serialization data.
		/// </summary>
		/// <param name="connectionData">A data context through which ObjectStore objects can be loaded and saved.</param>
		/// <param name="metaDataType">The meta data type of this object.</param>
		public QUAVONEXKey(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType)
		{
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class QUAVONEXKeys: PersistentQUAVONEXKeys
	{
		public QUAVONEXKeys(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXKey this[int index]
		{
			get
			{
				return (QUAVONEXKey)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new QUAVONEXKey();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXKey First
		{
			get
			{
				return (QUAVONEXKey)base.First;
			}
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class QUAVONEXJobBagItems: PersistentQUAVONEXJobBagItems
	{
		public QUAVONEXJobBagItems(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXJobBagItem this[int index]
		{
			get
			{
				return (QUAVONEXJobBagItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new QUAVONEXJobBagItem();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXJobBagItem First
		{
			get
			{
				return (QUAVONEXJobBagItem)base.First;
			}
		}
	}
	/// <summary>
	/// The QUAVONEX_StockTakeTraceItem class represents a concrete custom foreign class.
	/// </summary>
	public class QUAVONEXStockTakeTraceItem : PersistentQUAVONEXStockTakeTraceItem
	{
		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXStockTakeTraceItem"/>.
		/// </summary>
		public QUAVONEXStockTakeTraceItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="QUAVONEXStockTakeTraceItem"/> with the given serialization data.
		/// </summary>
		/// <param name="connectionData">A data context through which ObjectStore objects can be loaded and saved.</param>
		/// <param name="metaDataType">The meta data type of this object.</param>
		public QUAVONEXStockTakeTraceItem(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType)
		{
		}

		/// <summary>
		/// Gets or sets the value of primary StocktakeCountSheetItem object that contains this foreign object.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Sage.Accounting.Stock.StocktakeCountSheetItem StocktakeCountSheetItem
		{
			get
			{
				if (_StocktakeCountSheetItemObject.IsNull)
				{
				   _StocktakeCountSheetItemObject.ValueRaw = GetForeignObject(new Sage.Accounting.Stock.StocktakeCountSheetItem(), _StocktakeCountSheetItem.GetDbKey());
				}
				return (Sage.Accounting.Stock.StocktakeCountSheetItem)_StocktakeCountSheetItemObject.Value;
			}
			set
			{
				base.StocktakeCountSheetItem = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of primary TraceableItem object that contains this foreign object.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Sage.Accounting.Stock.TraceableItem TraceableItem
		{
			get
			{
				if (_TraceableItemObject.IsNull)
				{
				   _TraceableItemObject.ValueRaw = GetForeignObject(new Sage.Accounting.Stock.TraceableItem(), _TraceableItem.GetDbKey());
				}
				return (Sage.Accounting.Stock.TraceableItem)_TraceableItemObject.Value;
			}
			set
			{
				base.TraceableItem = value;
			}
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class QUAVONEXStockTakeTraceItems: PersistentQUAVONEXStockTakeTraceItems
	{
		public QUAVONEXStockTakeTraceItems(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTakeTraceItem this[int index]
		{
			get
			{
				return (QUAVONEXStockTakeTraceItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new QUAVONEXStockTakeTraceItem();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTakeTraceItem First
		{
			get
			{
				return (QUAVONEXStockTakeTraceItem)base.First;
			}
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class QUAVONEXStockTransferItems: PersistentQUAVONEXStockTransferItems
	{
		public QUAVONEXStockTransferItems(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTransferItem this[int index]
		{
			get
			{
				return (QUAVONEXStockTransferItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new QUAVONEXStockTransferItem();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTransferItem First
		{
			get
			{
				return (QUAVONEXStockTransferItem)base.First;
			}
		}
	}


	[DataContract(Namespace = "http://schemas.sage.com/sage200/2011/", IsReference = true)]
	public class QUAVONEXStockTransfers: PersistentQUAVONEXStockTransfers
	{
		public QUAVONEXStockTransfers(): base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTransfer this[int index]
		{
			get
			{
				return (QUAVONEXStockTransfer)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new QUAVONEXStockTransfer();
				}
				return Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTransfer First
		{
			get
			{
				return (QUAVONEXStockTransfer)base.First;
			}
		}
	}

	#endregion Foreign Classes
}
