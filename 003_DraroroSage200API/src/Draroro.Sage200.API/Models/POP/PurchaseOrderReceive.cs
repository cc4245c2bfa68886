/*
 * Receive request reusing the SOP LineQuantitiesRequest shape and adding a GRN string.
 */
using Draroro.Sage200.API.Models.SOP;

namespace Draroro.Sage200.API.Models.POP
{
    public class ReceiveRequest : LineQuantitiesRequest
    {
        public string GRN { get; set; }
    }
}
