using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.SystemManager;
using Draroro.Sage200.Models.Messaging.Channels;
using Draroro.Sage200.Models.MessageTypes;
using Xunit;

namespace Draroro.Sage200.Tests
{
    public class MessageTypeTests
    {
        /// <summary>
        /// Each line gets its own new item, ITEM0, ITEM1 and so on, at a unit price of 1. With no
        /// quantities, the order has no lines.
        /// </summary>
        private static SOPOrder OrderWithLines(Customer customer, params decimal[] quantities)
        {
            var order = new SOPOrder { Customer = customer };
            order.Update();
            for (int i = 0; i < quantities.Length; i++)
            {
                var item = new StockItem { Code = "ITEM" + i, Name = "Item " + i };
                item.Update();
                new SOPStandardItemLine { SOPOrderReturn = order, Item = item, LineQuantity = quantities[i], UnitSellingPrice = 1 }.Post();
            }
            return order;
        }

        private static SOPOrderReturnLine[] Lines(SOPOrder order)
        {
            order.Lines.Find();
            return order.Lines.Cast<SOPOrderReturnLine>().ToArray();
        }

        [Fact]
        public void OrderCancellationCutsPartLinesCancelsWholeOnesAndThenTheOrder()
        {
            using (new Company())
            {
                var customer = new Customer { Reference = "CUS001", Name = "Customer" };
                customer.Update();
                var order = OrderWithLines(customer, 5, 3);
                var lines = Lines(order);

                new OrderCancellationRequestMessageEventArgs(order, new List<OrderCancellationRequestLine>
                {
                    new OrderCancellationRequestLine { SOPOrderReturnLine = lines[0], CancelQuantity = 2 },
                    new OrderCancellationRequestLine { SOPOrderReturnLine = lines[1], CancelQuantity = 3 },
                }).PerformCancel();
                Assert.Equal(new[] { 3m }, Lines(order).Select(l => l.LineQuantity));
                Assert.NotEqual(DocumentStatusEnum.Cancelled, order.DocumentStatus);

                // Cancelling the last line's remaining 3 leaves no lines, so the order itself is
                // cancelled.
                new OrderCancellationRequestMessageEventArgs(order, new List<OrderCancellationRequestLine>
                {
                    new OrderCancellationRequestLine { SOPOrderReturnLine = Lines(order)[0], CancelQuantity = 3 },
                }).PerformCancel();
                // Read afresh, so the status checked is the stored one.
                var again = new SOPOrder();
                again.Read(order.SOPOrderReturn);
                Assert.Equal(DocumentStatusEnum.Cancelled, again.DocumentStatus);
            }
        }

        [Fact]
        public void SalesLineRestrictionDeliveryCountryPrefersTheOrdersAddressElseTheAccounts()
        {
            using (new Company())
            {
                // The trailing space in "GB " is stored as given, and the context must return the
                // code trimmed.
                var gb = new CountryCode { Code = "GB ", Name = "United Kingdom" };
                gb.Update();
                var fr = new CountryCode { Code = "FR", Name = "France" };
                fr.Update();
                var customer = new Customer { Reference = "CUS001", Name = "Customer", CountryCode = gb };
                customer.Update();
                var order = OrderWithLines(customer);

                // With no delivery address of its own, the order falls back to the account's
                // country.
                var context = SalesLineRestrictionContext.Build(order, default(SalesLineRestrictionSource));
                Assert.Equal("GB", context.DeliveryCountryCode);
                Assert.True(context.UsesAccountAddress);

                // Only once the order stops using the invoice address and has a delivery address
                // does that address's country win.
                order.UseInvoiceAddress = false;
                order.Update();
                new SOPDocDelAddress { SOPOrderReturn = order, UseInvoiceAddress = false, CountryCode = fr }.Update();
                context = SalesLineRestrictionContext.Build(order, default(SalesLineRestrictionSource));
                Assert.Equal("FR", context.DeliveryCountryCode);
                Assert.False(context.UsesAccountAddress);
                Assert.Equal("CUS001", context.CustomerAccountNumber);
            }
        }
    }
}
