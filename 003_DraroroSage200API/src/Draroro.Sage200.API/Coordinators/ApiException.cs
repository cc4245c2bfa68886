/*
 * Pairs an error message with the HTTP status to answer with, and offers static factories for the
 * BadRequest, NotFound and Conflict cases.
 */
using System;
using System.Net;

namespace Draroro.Sage200.API.Coordinators
{
    /// <summary>
    /// A request the coordinators refuse, carrying the HTTP status the Web API answers with.
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// The status is set only by the constructor, so it cannot change after the exception is
        /// built.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        public ApiException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public static ApiException BadRequest(string message)
        {
            return new ApiException(HttpStatusCode.BadRequest, message);
        }

        public static ApiException NotFound(string what, string key)
        {
            // NotFound("Customer", "C01") gives status 404 with the message "Customer 'C01' was
            // not found."
            return new ApiException(HttpStatusCode.NotFound, string.Format("{0} '{1}' was not found.", what, key));
        }

        public static ApiException Conflict(string message)
        {
            return new ApiException(HttpStatusCode.Conflict, message);
        }
    }
}
