/*
 * Holds four settable strings, DevId, AppId, CertId and RuNmae, with no logic, and none are
 * checked or required.
 */
namespace Draroro.Sage200.Models
{
    public class EbayContext
    {
        public string DevId
        {
            get;
            set;
        }

        public string AppId
        {
            get;
            set;
        }

        public string CertId
        {
            get;
            set;
        }

        public string RuNmae
        {
            get;
            set;
        }

    }
}
