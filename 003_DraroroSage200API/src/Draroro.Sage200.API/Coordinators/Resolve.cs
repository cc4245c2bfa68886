/*
 * Turns caller-supplied keys into loaded Sage objects, or throws an ApiException when a key is
 * blank or matches nothing. Most lookups share one shape: Require rejects a blank key with a
 * bad-request error. The trimmed key is then fetched through a factory or a filtered collection
 * query whose First row is taken. A missing result becomes a not-found error that carries the key
 * as sent, untrimmed. WarehouseItem and TaxCode skip Require because their inputs are
 * already-resolved objects or a numeric code, and WriteOffCategory is the only lookup that accepts
 * a blank name.
 */
using System;
using System.Net;
using Sage.Accounting.CashBook;
using Sage.Accounting.Common;
using Sage.Accounting.NominalLedger;
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Sage.ObjectStore;

namespace Draroro.Sage200.API.Coordinators
{
    /// <summary>
    /// The v1 API addresses everything by natural Sage key (account number, stock code,
    /// warehouse name, tax code, nominal reference, document number) rather than GUID.
    /// These resolvers turn those keys into Sage objects and throw a "not found" API
    /// exception when the thing doesn't exist, so every endpoint can focus on the write.
    /// </summary>
    public static class Resolve
    {
        public static Customer Customer(string accountNumber)
        {
            // Require runs before Trim, so a null key ends as a 400 rather than a
            // NullReferenceException in the Trim call below.
            Require(accountNumber, "Customer account number");

            var customer = CustomerFactory.Factory.Fetch(accountNumber.Trim());
            if (customer == null)
            {
                // The key is echoed exactly as the caller sent it, including any surrounding
                // spaces that were trimmed for the lookup.
                throw ApiException.NotFound("customer account", accountNumber);
            }

            return customer;
        }

        public static Supplier Supplier(string accountNumber)
        {
            Require(accountNumber, "Supplier account number");

            var supplier = SupplierFactory.Factory.Fetch(accountNumber.Trim());
            if (supplier == null)
            {
                throw ApiException.NotFound("supplier account", accountNumber);
            }

            return supplier;
        }

        public static StockItem StockItem(string code)
        {
            Require(code, "Stock item code");

            var items = new StockItems();
            items.Query.Filters.Add(new Filter("Code", code.Trim()));
            items.Find();

            // Only the first matching row is returned; nothing checks that the code matched a
            // single item.
            var item = items.First;
            if (item == null)
            {
                throw ApiException.NotFound("stock item", code);
            }

            return item;
        }

        public static Warehouse Warehouse(string name)
        {
            Require(name, "Warehouse name");

            var warehouses = new Warehouses();
            warehouses.Query.Filters.Add(new Filter("Name", name.Trim()));
            warehouses.Find();

            var warehouse = warehouses.First;
            if (warehouse == null)
            {
                throw ApiException.NotFound("warehouse", name);
            }

            return warehouse;
        }

        public static WarehouseItem WarehouseItem(Warehouse warehouse, StockItem item)
        {
            // Unlike the other lookups, both filters take Sage objects rather than keys, so
            // callers must resolve the warehouse and stock item first.
            var levels = new WarehouseItems();
            levels.Query.Filters.Add(new Filter("Warehouse", warehouse));
            levels.Query.Filters.Add(new Filter("Parent", item));
            levels.Find();

            var level = levels.First;
            if (level == null)
            {
                // This builds its own 404 message instead of using ApiException.NotFound, because
                // the missing thing is a pairing of two keys rather than a single key.
                throw new ApiException(HttpStatusCode.NotFound, string.Format("Stock item '{0}' has no holding for warehouse '{1}'. Positive adjustments create a holding automatically; negative adjustments require it to exist.", item.Code, warehouse.Name));
            }

            return level;
        }

        public static Bank Bank(string reference)
        {
            Require(reference, "Bank account reference");

            var bank = BankFactory.Factory.FetchBankWithReference(reference.Trim());
            if (bank == null)
            {
                throw ApiException.NotFound("bank account", reference);
            }

            return bank;
        }

        public static TaxCode TaxCode(short code)
        {
            // No Require here because a short can't be blank; zero is looked up like any other
            // code.
            var tax = TaxCodeFactory.Factory.FetchTaxCodeWithCode(code);
            if (tax == null)
            {
                throw ApiException.NotFound("tax code", code.ToString());
            }

            return tax;
        }

        public static NominalCode Nominal(string reference, string costCentre, string department)
        {
            Require(reference, "Nominal reference");

            // A null cost centre or department becomes an empty string before trimming, so a
            // reference alone addresses the nominal with blank cost centre and department. For
            // example, ("4000", null, " ") looks up 4000 with "" and "".
            var nominal = NominalCodeFactory.Factory.FetchAllowNull(
                NominalSpecificationFactory.Factory.CreateNew(
                    reference.Trim(),
                    (costCentre ?? "").Trim(),
                    (department ?? "").Trim()));

            if (nominal == null)
            {
                // The three parts are joined as sent, and string.Format renders null as empty. For
                // example, ("4000", null, null) is reported as "4000//".
                throw ApiException.NotFound("nominal code", string.Format("{0}/{1}/{2}", reference, costCentre, department));
            }

            return nominal;
        }

        /// <summary>
        /// Write-off reasons are matched by name; an empty name takes the first category.
        /// </summary>
        public static WriteOffCategory WriteOffCategory(string name)
        {
            var categories = new WriteOffCategories();
            // When no name filter is added, Find returns every category and First below acts as
            // the default.
            if (!string.IsNullOrWhiteSpace(name))
            {
                categories.Query.Filters.Add(new Filter("Name", name.Trim()));
            }
            categories.Find();

            var category = categories.First;
            if (category == null)
            {
                // A null name is reported as "(default)", while a whitespace-only name is reported
                // as sent.
                throw ApiException.NotFound("write-off reason", name ?? "(default)");
            }

            return category;
        }

        public static SOPOrder SalesOrder(string documentNo)
        {
            Require(documentNo, "Sales order number");

            var orders = new SOPOrders();
            // Sales orders and returns are matched on DocumentNo, whereas purchase orders and
            // returns use OrderNo and ReturnNo below.
            orders.Query.Filters.Add(new Filter("DocumentNo", documentNo.Trim()));
            orders.Find();

            var order = orders.First;
            if (order == null)
            {
                throw ApiException.NotFound("sales order", documentNo);
            }

            return order;
        }

        public static SOPReturn SalesReturn(string documentNo)
        {
            Require(documentNo, "Sales return number");

            var returns = new SOPReturns();
            returns.Query.Filters.Add(new Filter("DocumentNo", documentNo.Trim()));
            returns.Find();

            var ret = returns.First;
            if (ret == null)
            {
                throw ApiException.NotFound("sales return", documentNo);
            }

            return ret;
        }

        public static POPOrder PurchaseOrder(string documentNo)
        {
            Require(documentNo, "Purchase order number");

            var orders = new POPOrders();
            // The purchase-order key is matched against the OrderNo field, even though the
            // parameter is named documentNo.
            orders.Query.Filters.Add(new Filter("OrderNo", documentNo.Trim()));
            orders.Find();

            var order = orders.First;
            if (order == null)
            {
                throw ApiException.NotFound("purchase order", documentNo);
            }

            return order;
        }

        public static POPReturn PurchaseReturn(string documentNo)
        {
            Require(documentNo, "Purchase return number");

            var returns = new POPReturns();
            returns.Query.Filters.Add(new Filter("ReturnNo", documentNo.Trim()));
            returns.Find();

            var ret = returns.First;
            if (ret == null)
            {
                throw ApiException.NotFound("purchase return", documentNo);
            }

            return ret;
        }

        /// <summary>
        /// Whitespace-only values count as missing. The error text is built from the label, for
        /// example "Nominal reference is required."
        /// </summary>
        private static void Require(string value, string what)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw ApiException.BadRequest(what + " is required.");
            }
        }
    }
}
