/*
 * Posts sales and purchase ledger documents for a customer or supplier and returns a PostedEntry
 * paired with the trader's reference. Invoices and credit notes pass the inner instrument of a new
 * trade document to the line-based CreateInstrument. That method checks the request, resolves tax
 * and nominal codes for each line, and fills the nominal and tax analysis. For non-base currencies
 * it also sets an exchange rate. It then validates, re-applies the totals and updates. Receipts
 * and payments go to the bank overload, which checks the reference and value, sets bank,
 * references, date and value, then posts.
 */
using System;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.TaxModule;
using Sage.Accounting.TradeLedger;
using Sage.Common.Collections.Generic;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.SystemManager;
using Sage.ObjectStore;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.API.Models.Ledger;

namespace Draroro.Sage200.API.Coordinators
{
	public static class LedgerCoordinator
	{
		public static PostedEntry SalesInvoice(Customer customer, InstrumentRequest request)
		{
			TradeInstrument instrument = new SalesLedgerInvoice();
			// The trailing space matters because the description is prefixed to the trader
			// reference in each nominal narrative, e.g. "Sales invoice " + "ABC001".
			return CreateInstrument(instrument.Instrument, "Sales invoice ",
				customer, request);
		}

		public static PostedEntry SalesCreditNote(Customer customer, InstrumentRequest request)
		{
			TradeInstrument instrument = new SalesLedgerCreditNote();
			return CreateInstrument(instrument.Instrument, "Sales credit note ",
				customer, request);
		}

		public static PostedEntry SalesReceipt(Customer customer, BankInstrumentRequest request)
		{
			// Receipts and payments carry a single value rather than lines, so overload resolution
			// picks the bank-instrument CreateInstrument.
			return CreateInstrument(new SalesLedgerReceipt(), customer, request);
		}

		public static PostedEntry SalesPayment(Customer customer, BankInstrumentRequest request)
		{
			return CreateInstrument(new SalesLedgerPayment(), customer, request);
		}

		public static PostedEntry PurchaseInvoice(Supplier supplier, InstrumentRequest request)
		{
			TradeInstrument instrument = new PurchaseLedgerInvoice();
			return CreateInstrument(instrument.Instrument, "Purchase invoice ",
				supplier, request);
		}

		public static PostedEntry PurchaseCreditNote(Supplier supplier, InstrumentRequest request)
		{
			TradeInstrument instrument = new PurchaseLedgerCreditNote();
			return CreateInstrument(instrument.Instrument, "Purchase credit note ",
				supplier, request);
		}

		public static PostedEntry PurchasePayment(Supplier supplier, BankInstrumentRequest request)
		{
			return CreateInstrument(new PurchaseLedgerPayment(), supplier, request);
		}

		public static PostedEntry PurchaseReceipt(Supplier supplier, BankInstrumentRequest request)
		{
			return CreateInstrument(new PurchaseLedgerReceipt(), supplier, request);
		}

		/// <summary>
		/// Request checks run first, and every line is resolved before anything is written to the
		/// instrument, so a bad line fails with nothing assigned.
		/// </summary>
		private static PostedEntry CreateInstrument(TradingInstrument instrument, string description,
			Trader trader, InstrumentRequest request)
		{
			if (request == null)
				throw ApiException.BadRequest("instrument_not_supplied");

			if (string.IsNullOrWhiteSpace(request.Reference))
				throw ApiException.BadRequest("reference_not_supplied");

			if (request.Lines == null)
				throw ApiException.BadRequest("lines_not_supplied");

			if (request.Lines.Count == 0)
				throw ApiException.BadRequest("no_lines_supplied");

			var analysisItems = new List<LineAI>();

			var lineCount = 0;
			foreach (var line in request.Lines)
			{
				lineCount++;
				// An explicit tax code takes priority over the trader default, and errors name the
				// line by its 1-based position, e.g.
				// "line_2_no_tax_code_supplied_and_there_is_no_default".
				var taxCode = line.TaxCode != null
					? Resolve.TaxCode(line.TaxCode.Value)
					: trader.DefaultTaxCode;
				if (taxCode == null)
					throw ApiException.BadRequest("line_" + lineCount + "_no_tax_code_supplied_and_there_is_no_default");

				NominalSpecification nominalSpec;
				if (string.IsNullOrWhiteSpace(line.Nominal))
				{
					nominalSpec = trader.DefaultNominalCode;
					if (nominalSpec == null)
						throw ApiException.BadRequest("line_" + lineCount + "_no_nominal_code_supplied_and_there_is_no_default");
				}
				else
				{
					// The return value is ignored. The specification below is built from the
					// trimmed raw strings, with a null cost centre or department becoming an empty
					// string.
					Resolve.Nominal(line.Nominal, line.CostCentre, line.Department);
					nominalSpec = NominalSpecificationFactory.Factory.CreateNew(line.Nominal.Trim(),
						(line.CostCentre ?? "").Trim(), (line.Department ?? "").Trim());
				}

				// A supplied tax value is used as given; otherwise tax is goods times rate over
				// 100, rounded to 2 places away from zero, e.g. 12.50 at rate 1 gives 0.125, which
				// becomes 0.13.
				var lineTaxValue = line.TaxValue ?? Math.Round(line.GoodsValue * taxCode.Rate / 100, 2, MidpointRounding.AwayFromZero);

				// Goods and tax are stored as absolute values, so a line of -100 is posted as 100.
				analysisItems.Add(new LineAI
				{
					Nominal = nominalSpec,
					TaxCode = taxCode,
					GoodsValue = Math.Abs(line.GoodsValue),
					TaxValue = Math.Abs(lineTaxValue)
				});
			}

			instrument.Trader = trader;

			instrument.InstrumentNo = request.Reference.Trim();
			instrument.SecondReferenceNo = request.SecondReference ?? "";

			instrument.InstrumentDate = request.Date ?? DateTime.Today;

			if (request.DueDate != null)
				instrument.DueDate = request.DueDate.Value;

			var first = true;
			foreach (var analysisItem in analysisItems)
			{
				// The first analysis line fills the item already at index 0 and each later line
				// appends one, so the instrument ends with one nominal item per request line.
				var nominalAnalysisItem = first
					? instrument.NominalAnalysisItems[0]
					: instrument.NominalAnalysisItems.AddNew() as NominalAnalysisItem;
				nominalAnalysisItem.NominalSpecification = analysisItem.Nominal;
				nominalAnalysisItem.Amount = analysisItem.GoodsValue;
				nominalAnalysisItem.Narrative = description + trader.Reference;
				first = false;
			}

			var netValue = analysisItems.Sum(l => l.GoodsValue);
			var taxTotal = analysisItems.Sum(l => l.TaxValue);

			instrument.NetValue = netValue;

			first = true;
			// Lines are grouped into one tax analysis item per distinct tax code, ordered by code;
			// for lines with codes 1, 1 and 2, code 1 gets the summed goods and tax of both its
			// lines.
			foreach (var aiGroup in analysisItems.GroupBy(l => l.TaxCode.Code).OrderBy(oc => oc.Key))
			{
				var taxAnalysisItem = first
					? instrument.TaxAnalysisItems[0]
					: instrument.TaxAnalysisItems.AddNew() as TaxAnalysisItem;
				taxAnalysisItem.TaxCode = aiGroup.First().TaxCode;
				taxAnalysisItem.Goods = aiGroup.Sum(l => l.GoodsValue);
				taxAnalysisItem.TaxAmount = aiGroup.Sum(l => l.TaxValue);
				first = false;
			}

			instrument.TaxValue = taxTotal;

			var tradingAccount = trader.TradingAccount;
			// A rate is applied only when the account has a currency other than base. Euro
			// accounts set the to-rate and others the from-rate, with 1 used when no rate is
			// supplied.
			if (tradingAccount != null && tradingAccount.Currency != null && !tradingAccount.Currency.ThisIsBaseCurrency)
			{
				var currCoord = instrument.CurrencyCoordinator;
				if (tradingAccount.Currency.ThisIsEuroCurrency)
					currCoord.DefinedCurrencyToRate = request.ExchangeRate ?? 1;
				else
					currCoord.DefinedCurrencyFromRate = request.ExchangeRate ?? 1;

				instrument.DocumentToBaseCurrencyRate.Copy(currCoord.CalculateCurrencyRates());
			}

			// UpdateAnalyses runs after Validate, so any analysis or total changed during
			// validation is set back to the sums from the request lines before Update.
			instrument.Validate();

			UpdateAnalyses(instrument, analysisItems);

			instrument.Update();

			var posted = instrument.ActualPostedAccountEntry;

			Log.Info($"{request.Reference}: Posted account entry {posted.URN} for {posted.DocumentNetValue} + {posted.DocumentTaxValue}");

			return new PostedEntry(posted, trader.Reference);
		}

		/// <summary>
		/// For each tax item with a code, goods and tax are recomputed from the request lines
		/// sharing that code and written only when they differ; items without a code are left
		/// untouched.
		/// </summary>
		private static void UpdateAnalyses(TradingInstrument instrument, List<LineAI> aiList)
		{
			foreach (TaxAnalysisItem tai in instrument.TaxAnalysisItems)
			{
				var taxCode = tai.TaxCode?.Code;
				if (taxCode != null)
				{
					var goods = aiList.Where(l => l.TaxCode.Code == taxCode).Sum(l => l.GoodsValue);
					var tax = aiList.Where(l => l.TaxCode.Code == taxCode).Sum(l => l.TaxValue);
					if (tai.Goods != goods)
						tai.Goods = goods;

					if (tai.TaxAmount != tax)
						tai.TaxAmount = tax;
				}
			}

			var taxTotal = aiList.Sum(l => l.TaxValue);
			if (instrument.TaxValue != taxTotal)
			{
				instrument.TaxValue = taxTotal;
			}
		}

		/// <summary>
		/// Holds one request line after its tax code, nominal specification and tax value have been
		/// resolved.
		/// </summary>
		private class LineAI
		{
			public NominalSpecification Nominal;
			public TaxCode TaxCode;
			public decimal GoodsValue;
			public decimal TaxValue;
		}

		private static PostedEntry CreateInstrument(TradeBankInstrument instrument, Trader trader, BankInstrumentRequest request)
		{
			if (request == null)
				throw ApiException.BadRequest("instrument_not_supplied");

			if (string.IsNullOrWhiteSpace(request.Reference))
				throw ApiException.BadRequest("no_reference_supplied");

			// Zero as well as negative values are rejected.
			if (request.Value <= 0)
				throw ApiException.BadRequest("value_must_be_unsigned");

			instrument.Trader = trader;
			instrument.Bank = Resolve.Bank(request.BankAccount);

			instrument.InstrumentNo = request.Reference.Trim();
			instrument.SecondReferenceNo = request.SecondReference ?? "";

			instrument.InstrumentDate = request.Date ?? DateTime.Today;
			instrument.Value = request.Value;

			// Post returns the account entry that is wrapped with the trader reference.
			return new PostedEntry(instrument.Post(), trader.Reference);
		}
	}
}
