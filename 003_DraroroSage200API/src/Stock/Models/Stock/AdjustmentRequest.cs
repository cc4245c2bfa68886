/*
 * Carries the fields of a stock adjustment for one warehouse; CostPrice and Date are nullable, so
 * a request can leave them unset.
 */
using System;

namespace Draroro.Sage200.API.Models.Stock
{
    public class AdjustmentRequest
    {
        public AdjustmentType Type { get; set; }

        public string Warehouse { get; set; }

        public decimal Quantity { get; set; }

        public decimal? CostPrice { get; set; }

        public string Reference { get; set; }

        public string SecondReference { get; set; }

        public string WriteOffCategory { get; set; }

        public string ToWarehouse { get; set; }

        public DateTime? Date { get; set; }
    }
}
