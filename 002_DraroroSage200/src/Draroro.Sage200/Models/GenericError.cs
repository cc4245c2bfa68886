/*
 * Pairs a reference with an error message; both are set through the constructor and stay writable
 * afterwards.
 */
using System.Net.Http;
using System.Web;

namespace Draroro.Sage200.Models
{
    public class GenericError
    {
        public string Reference { get; set; }

        public string Message { get; set; }

        public GenericError(string Reference, string Message)
        {
            this.Reference = Reference;
            this.Message = Message;
        }


    }
}
