/*
 * Holds five credential and client strings as plain settable properties, with no validation or
 * behaviour.
 */
namespace Draroro.Sage200.Models
{
    public class AmazonSPAPIContext
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string RoleArn { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
