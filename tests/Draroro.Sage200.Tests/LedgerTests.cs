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
        /// <summary>
        /// Outstanding, net and gross all start at the full value. The reference is INV plus the
        /// URN, which the balancing test expects back with its prefix.
        /// </summary>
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

                // The URN range is given as text and is inclusive, 10 to 11. URN 12 falls outside
                // it and keeps its 70 outstanding. With PrefixReference, "B-" goes before the
                // original reference, giving B-INV10.
                var options = new BalanceAccountOptions { Trader = customer, Invoices = true, FromURN = "10", ToURN = "11", UseCashBook = true, Bank = bank, UseOriginalTransactionDate = true, UseOriginalReference = true, PrefixSuffixReference = "B-", PrefixReference = true, UseOriginalSecondReference = true };
                options.Validate();
                // Process returns the errors it met; empty means every invoice was receipted.
                Assert.Empty(new BalanceAccountCoordinator(options).Process());

                var entries = Entries(customer).Cast<PostedSalesAccountEntry>().ToList();
                Assert.Equal(new[] { 0m, 0m, 70m }, entries.Where(e => e.EntryType == TradingAccountEntryTypeEnum.tatInvoice).Select(e => e.DocumentOutstandingValue));
                var receipts = entries.Where(e => e.EntryType == TradingAccountEntryTypeEnum.tatReceipt).ToList();
                Assert.Equal(new[] { "B-INV10", "B-INV11" }, receipts.Select(r => r.InstrumentNo));
                // Each receipt is the negative of its invoice, -100 and -50, and fully allocated,
                // so both sides end at 0 outstanding.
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
                // "x" is not a number and URN 99 does not exist. Both are reported by their text,
                // and LineCount still counts all 4 lines.
                File.WriteAllLines(file, new[] { "1", "2", "x", "99" });

                var coordinator = new ReverseTransactionsCoordinator(file);
                var errors = coordinator.Process();

                Assert.Equal(new[] { "x", "99" }, errors.Select(e => e.Reference));
                Assert.Equal(4, coordinator.LineCount);
                var entries = Entries(customer).Cast<PostedSalesAccountEntry>().ToList();
                // An invoice is reversed by a credit note and a receipt by a payment, each posted
                // after the originals in this order.
                Assert.Equal(new[] { TradingAccountEntryTypeEnum.tatInvoice, TradingAccountEntryTypeEnum.tatReceipt, TradingAccountEntryTypeEnum.tatCreditNote, TradingAccountEntryTypeEnum.tatPayment }, entries.Select(e => e.EntryType).ToArray());
                // The opposites carry negated values, -120 and 30, and each is allocated against
                // its original, so nothing is left outstanding.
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
                // The original 80 is followed by its -80 credit note.
                Assert.Equal(new[] { 80m, -80m }, entries.Cast<PostedPurchaseAccountEntry>().Select(e => e.DocumentGrossValue));
                Assert.Equal(TradingAccountEntryTypeEnum.tatCreditNote, entries.Cast<PostedPurchaseAccountEntry>().Last().EntryType);
            }
        }
    
        [Fact]
        public void A_sales_invoice_posts_its_analysis_summed_by_tax_code()
        {
            using (new Company())
            {
                var customer = new Customer { Reference = "ABC001" };
                customer.Update();
                var standard = new Sage.Accounting.TaxModule.TaxCode { Code = 1, TaxRate = 20 };
                standard.Update();
                var zero = new Sage.Accounting.TaxModule.TaxCode { Code = 0, TaxRate = 0 };
                zero.Update();
                var sales = new Sage.Accounting.Common.NominalSpecification("4000", "", "");

                var invoice = new Draroro.Sage200.Helpers.SalesLedgerInvoice(customer, "SI-1", "PO-9", new DateTime(2026, 11, 2));
                invoice.Analysis.Add(new Draroro.Sage200.Helpers.InstrumentAnalysisItem { NominalSpecification = sales, TaxCode = standard, GoodsValue = 100m, TaxValue = 20m });
                invoice.Analysis.Add(new Draroro.Sage200.Helpers.InstrumentAnalysisItem { NominalSpecification = sales, TaxCode = standard, GoodsValue = 50m, TaxValue = 10m });
                invoice.Analysis.Add(new Draroro.Sage200.Helpers.InstrumentAnalysisItem { NominalSpecification = sales, TaxCode = zero, GoodsValue = 30m, TaxValue = 0m });
                var entry = invoice.Post();

                // Analysis is summed per tax code: the two standard lines give 100 + 50 = 150, and
                // the zero-rated line stays at 30.
                Assert.Equal(new[] { 150m, 30m }, invoice.Instrument.TaxAnalysisItems.Select(t => t.Goods));
                // The narrative is the document type followed by the customer reference.
                Assert.Equal("Sales Invoice ABC001", invoice.Instrument.NominalAnalysisItems[0].Narrative);
                var posted = PostedSalesAccountEntryFactory.Factory.FetchByURN(entry.URN);
                Assert.Equal(TradingAccountEntryTypeEnum.tatInvoice, posted.EntryType);
                // Net is 150 + 30 = 180, tax is 20 + 10 = 30, and outstanding is the gross, 180 +
                // 30 = 210.
                Assert.Equal(new[] { 180m, 30m, 210m }, new[] { posted.DocumentNetValue, posted.DocumentTaxValue, posted.DocumentOutstandingValue });
            }
        }

        [Fact]
        public void A_purchase_invoice_charges_project_analysis_to_the_project()
        {
            using (new Company())
            {
                var supplier = new Supplier { Reference = "SUP001" };
                supplier.Update();
                var tax = new Sage.Accounting.TaxModule.TaxCode { Code = 1, TaxRate = 20 };
                tax.Update();
                var project = new Sage.Accounting.ProjectCosting.PCProjectItem { Code = "P1" };
                project.Update();
                var cost = new Sage.Accounting.ProjectCosting.PCProjectItem { Code = "LABOUR" };
                cost.Update();

                var invoice = new Draroro.Sage200.Helpers.PurchaseLedgerInvoice { Trader = supplier, InstrumentNo = "PI-1", InstrumentDate = new DateTime(2026, 11, 3) };
                invoice.Analysis.Add(new Draroro.Sage200.Helpers.ProjectCostingInstrumentAnalysisItem { NominalSpecification = new Sage.Accounting.Common.NominalSpecification("5000", "", ""), TaxCode = tax, GoodsValue = 200m, TaxValue = 40m, ProjectItem = project, ProjectCostItem = cost, ProjectQuantity = 4, ProjectValue = 200m });
                var entry = invoice.Post();

                var charges = new Sage.Accounting.ProjectCosting.PCProjectTransactions();
                charges.Find();
                // One project line yields exactly one project transaction, carrying the invoice's
                // URN.
                var charge = (Sage.Accounting.ProjectCosting.PCProjectTransaction)Assert.Single(charges.Cast<object>());
                Assert.Equal(new[] { 200m, 40m, 4m }, new[] { charge.GoodsValue, charge.TaxAmount, charge.Quantity });
                Assert.Equal(entry.URN, charge.URN);
                // The narrative is the document type, supplier reference, project code and cost
                // item code.
                Assert.Equal("Purchase Invoice SUP001 P1 LABOUR", charge.Narrative);
            }
        }

        [Fact]
        public void A_nominal_journal_posts_balanced_lines_under_one_URN_and_refuses_unbalanced_ones()
        {
            using (new Company())
            {
                var journal = new Draroro.Sage200.Helpers.NominalLedgerJournal { InstrumentNo = "JNL1", InstrumentDate = new DateTime(2026, 11, 30) };
                journal.AnalysisItems.Add(new Draroro.Sage200.Helpers.JournalAnalysisItem { NominalSpecification = new Sage.Accounting.Common.NominalSpecification("7500", "", ""), Value = 75m });
                journal.AnalysisItems.Add(new Draroro.Sage200.Helpers.JournalAnalysisItem { NominalSpecification = new Sage.Accounting.Common.NominalSpecification("1200", "", ""), Value = -75m });

                // The lines sum to 75 - 75 = 0, so they post under the single URN returned here.
                long urn = journal.Post();

                var posted = new Sage.Accounting.NominalLedger.PostedNominalEntries();
                posted.Find();
                Assert.Equal(new[] { "7500:75", "1200:-75" }, posted.Cast<Sage.Accounting.NominalLedger.PostedNominalEntry>().Select(e => e.AccountNumber + ":" + e.Value.ToString("0")));
                Assert.All(posted.Cast<Sage.Accounting.NominalLedger.PostedNominalEntry>(), e => Assert.Equal(urn, e.URN));

                // The lines now sum to 5, and Post must refuse them.
                journal.AnalysisItems[1].Value = -70m;
                Assert.Throws<InvalidOperationException>(() => journal.Post());
            }
        }
    }
}
