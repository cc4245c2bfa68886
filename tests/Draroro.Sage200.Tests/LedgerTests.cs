using System;
using System.IO;
using System.Linq;
using Draroro.Sage200.Coordinators.SalesLedger;
using Draroro.Sage200.Models;
using Sage.Accounting;
using Sage.Accounting.CashBook;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's sales and purchase ledger jobs on a stand-in company.</summary>
    public class LedgerTests
    {
        private static PostedSalesAccountEntry Posted(Customer customer, long urn, TradingAccountEntryTypeEnum type, decimal value)
        {
            var entry = new PostedSalesAccountEntry { CustomerDbKey = customer.SLCustomerAccount, URN = urn, EntryType = type, TransactionOrigin = (TransactionOrigin)type, InstrumentNo = "INV" + urn, InstrumentDate = new DateTime(2026, 11, 1), PostedDate = new DateTime(2026, 11, 1), DocumentNetValue = value, DocumentGrossValue = value, DocumentOutstandingValue = value };
            entry.Update();
            return entry;
        }

        private static PostedSalesAccountEntries Entries(Customer customer)
        {
            var entries = new PostedSalesAccountEntries();
            entries.Query.Filters.Add(new Sage.ObjectStore.Filter("Customer", customer.SLCustomerAccount));
            entries.Find();
            return entries;
        }

        [Fact]
        public void Balancing_an_account_receipts_and_allocates_the_invoices_of_the_URN_range()
        {
            using (new Company())
            {
                var customer = new Customer { Reference = "ABC001", Name = "ABC Ltd" };
                customer.Update();
                var bank = new Bank { Reference = "1200", Name = "Current" };
                bank.Update();
                Posted(customer, 10, TradingAccountEntryTypeEnum.tatInvoice, 100m);
                Posted(customer, 11, TradingAccountEntryTypeEnum.tatInvoice, 50m);
                Posted(customer, 12, TradingAccountEntryTypeEnum.tatInvoice, 70m);

                var options = new BalanceAccountOptions { Trader = customer, Invoices = true, FromURN = "10", ToURN = "11", UseCashBook = true, Bank = bank, UseOriginalTransactionDate = true, UseOriginalReference = true, PrefixSuffixReference = "B-", PrefixReference = true, UseOriginalSecondReference = true };
                options.Validate();
                Assert.Empty(new BalanceAccountCoordinator(options).Process());

                var entries = Entries(customer).Cast<PostedSalesAccountEntry>().ToList();
                Assert.Equal(new[] { 0m, 0m, 70m }, entries.Where(e => e.EntryType == TradingAccountEntryTypeEnum.tatInvoice).Select(e => e.DocumentOutstandingValue));
                var receipts = entries.Where(e => e.EntryType == TradingAccountEntryTypeEnum.tatReceipt).ToList();
                Assert.Equal(new[] { "B-INV10", "B-INV11" }, receipts.Select(r => r.InstrumentNo));
                Assert.Equal(new[] { -100m, -50m }, receipts.Select(r => r.DocumentGrossValue));
                Assert.All(receipts, r => Assert.Equal(0m, r.DocumentOutstandingValue));
            }
        }

        [Fact]
        public void Reversing_sales_transactions_from_a_URN_file_posts_and_allocates_their_opposites()
        {
            using (Company company = new Company())
            {
                var customer = new Customer { Reference = "ABC001" };
                customer.Update();
                Posted(customer, 1, TradingAccountEntryTypeEnum.tatInvoice, 120m);
                Posted(customer, 2, TradingAccountEntryTypeEnum.tatReceipt, -30m);
                string file = Path.Combine(company.Folder, "urns.txt");
                File.WriteAllLines(file, new[] { "1", "2", "x", "99" });

                var coordinator = new ReverseTransactionsCoordinator(file);
                var errors = coordinator.Process();

                Assert.Equal(new[] { "x", "99" }, errors.Select(e => e.Reference));
                Assert.Equal(4, coordinator.LineCount);
                var entries = Entries(customer).Cast<PostedSalesAccountEntry>().ToList();
                Assert.Equal(new[] { TradingAccountEntryTypeEnum.tatInvoice, TradingAccountEntryTypeEnum.tatReceipt, TradingAccountEntryTypeEnum.tatCreditNote, TradingAccountEntryTypeEnum.tatPayment }, entries.Select(e => e.EntryType).ToArray());
                Assert.Equal(new[] { 120m, -30m, -120m, 30m }, entries.Select(e => e.DocumentGrossValue));
                Assert.All(entries, e => Assert.Equal(0m, e.DocumentOutstandingValue));
            }
        }

        [Fact]
        public void Reversing_purchase_transactions_reverses_the_supplier_invoice()
        {
            using (Company company = new Company())
            {
                var supplier = new Supplier { Reference = "SUP001" };
                supplier.Update();
                new PostedPurchaseAccountEntry { SupplierDbKey = supplier.PLSupplierAccount, URN = 7, EntryType = TradingAccountEntryTypeEnum.tatInvoice, DocumentGrossValue = 80m, DocumentNetValue = 80m, DocumentOutstandingValue = 80m }.Update();
                string file = Path.Combine(company.Folder, "urns.txt");
                File.WriteAllLines(file, new[] { "7" });

                Assert.Empty(new Draroro.Sage200.Coordinators.PurchaseLedger.ReverseTransactionsCoordinator(file).Process());

                var entries = new PostedPurchaseAccountEntries();
                entries.Find();
                Assert.Equal(new[] { 80m, -80m }, entries.Cast<PostedPurchaseAccountEntry>().Select(e => e.DocumentGrossValue));
                Assert.Equal(TradingAccountEntryTypeEnum.tatCreditNote, entries.Cast<PostedPurchaseAccountEntry>().Last().EntryType);
            }
        }
    }
}
