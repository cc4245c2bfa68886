using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.TradeLedger;
using Sage.Common.Data;

using Draroro.Sage200.Models.MessageTypes;
using Draroro.Sage200.Models.Messaging.Channels;

using System;

namespace Draroro.Sage200.Models.MessageTypes
{
	/// <summary>
	/// Shared context carried by restriction messages so asker paths can enrich it consistently.
	/// </summary>
	public sealed class SalesLineRestrictionContext
	{
		/// <summary>
		/// The source of the order restriction, as per the enumeration. Relays a lot of information.
		/// </summary>
		public SalesLineRestrictionSource Source { get; private set; }

		/// <summary>
		/// The trade record key, which could be null.
		/// </summary>
		public DbKey CustomerKey { get; private set; }

		/// <summary>
		/// The account number, a cached copy of the trade reference. Null wont end well.
		/// </summary>
		public string CustomerAccountNumber { get; private set; }

		/// <summary>
		/// Resolved delivery country code, or empty string if not determinable.
		/// </summary>
		public string DeliveryCountryCode { get; private set; }

		/// <summary>
		/// Whether the delivery country code comes from the customer account address.
		/// </summary>
		public bool UsesAccountAddress { get; private set; }

		/// <summary>
		/// The SOP order return being built.
		/// </summary>
		public DbKey SOPOrderReturnKey { get; private set; }

		/// <summary>
		/// The document number, if already allocated.
		/// </summary>
		public string DocumentNo { get; private set; }

		/// <summary>
		/// Default constructor. Initialises string members to string.empty so we don't need
		/// to check every time we make additions, or anybody uses the type for anything.
		/// </summary>
		private SalesLineRestrictionContext()
		{
			CustomerAccountNumber = string.Empty;
			DeliveryCountryCode = string.Empty;
			DocumentNo = string.Empty;
		}

		/// <summary>
		/// Builds a restriction context for a SOPOrderReturn if at least one listener is subscribed.
		/// </summary>
		public static SalesLineRestrictionContext For(SOPOrderReturn Order, SalesLineRestrictionSource Source)
		{
			return (Order == null) || !SalesLineRestrictionMessage.Subscribed
				? null
				: Build(Order, Source);
		}

		/// <summary>
		/// Builds a context from an existing order.
		/// </summary>
		public static SalesLineRestrictionContext Build(SOPOrderReturn Order, SalesLineRestrictionSource Source)
		{
			if (Order == null)
			{
				throw new ArgumentNullException("Order");
			}
			var c = new SalesLineRestrictionContext { Source = Source };

			Customer customer = Order.Customer;
			if (customer != null
				&& customer.SLCustomerAccount != null
				&& !customer.SLCustomerAccount.IsNull)
			{
				c.CustomerKey = customer.SLCustomerAccount;
				c.CustomerAccountNumber = customer.Reference ?? string.Empty;
			}
			else if (Order.CustomerDbKey != null && !Order.CustomerDbKey.IsNull)
			{
				c.CustomerKey = Order.CustomerDbKey;
			}

			if (Order.SOPOrderReturn != null && !Order.SOPOrderReturn.IsNull)
			{
				c.SOPOrderReturnKey = Order.SOPOrderReturn;
			}

			c.DocumentNo = Order.DocumentNo ?? string.Empty;
			bool usesAccountAddress;
			c.DeliveryCountryCode = ResolveDeliveryCountry(Order, customer, out usesAccountAddress);
			c.UsesAccountAddress = usesAccountAddress;

			return c;
		}

		/// <summary>
		/// Resolves trimmed delivery country code with raised-order address priority and account address fallback.
		/// </summary>
		public static string ResolveDeliveryCountry(SOPOrderReturn Order, Customer Customer, out bool UsesAccountAddress)
		{
			var d = Order.SOPDocDelAddress;
			var useInvoice = Order.UseInvoiceAddress;
			if (!useInvoice && d != null)
			{
				useInvoice = d.UseInvoiceAddress;
			}
			if (useInvoice || d == null)
			{
				UsesAccountAddress = true;
				return AccountCountryCode(Customer);
			}
			UsesAccountAddress = false;
			if (d.CountryCodeDbKey == null || d.CountryCodeDbKey.IsNull)
			{
				return string.Empty;
			}
			var code = d.CountryCode;
			return code != null && !string.IsNullOrWhiteSpace(code.Code) ? code.Code.Trim() : string.Empty;
		}

		private static string AccountCountryCode(Customer customer)
		{
			if (customer == null)
			{
				return string.Empty;
			}

			TraderAddress address = customer.MainAddress;
			if (address != null && address.CountryCode != null && !string.IsNullOrWhiteSpace(address.CountryCode.Code))
			{
				return address.CountryCode.Code.Trim();
			}

			Sage.Accounting.SystemManager.CountryCode defaultCountry = customer.CountryCode;
			return defaultCountry != null && !string.IsNullOrWhiteSpace(defaultCountry.Code)
				? defaultCountry.Code.Trim()
				: string.Empty;
		}

		/// <summary>
		/// Asks for a decision for a stock item.
		/// </summary>
		public SalesLineRestrictionEventArgs Ask(object Sender, DbKey StockItemKey, string StockItemCode, decimal LineQuantity)
		{
			var args = new SalesLineRestrictionEventArgs
			{
				Source = Source,
				StockItemKey = StockItemKey,
				StockItemCode = StockItemCode ?? string.Empty,
				CustomerKey = CustomerKey,
				CustomerAccountNumber = CustomerAccountNumber,
				DeliveryCountryCode = DeliveryCountryCode,
				UsesAccountAddress = UsesAccountAddress,
				SOPOrderReturnKey = SOPOrderReturnKey,
				DocumentNo = DocumentNo,
				LineQuantity = LineQuantity
			};

			return SalesLineRestrictionMessage.Ask(Sender, args) ?? args;
		}

		/// <summary>
		/// Asks for a decision for a stock item.
		/// </summary>
		public SalesLineRestrictionEventArgs Ask(object Sender, StockItem Item, decimal LineQuantity)
		{
			if (Item == null)
			{
				throw new ArgumentNullException("Item");
			}
			return Ask(Sender, Item.Item, Item.Code, LineQuantity);
		}

		/// <summary>
		/// Returns a compact diagnostic string for this context, including source/customer context for restriction checks.
		/// </summary>
		public override string ToString()
		{
			return string.Format(
				"Source={0}, CustomerAccountNumber='{1}', CustomerKey='{2}', DeliveryCountryCode='{3}', UsesAccountAddress={4}, DocumentNo='{5}', SOPOrderReturnKey={6}",
				Source, CustomerAccountNumber, CustomerKey, DeliveryCountryCode, UsesAccountAddress ? "YES" : "", DocumentNo, SOPOrderReturnKey);
		}
	}
}
