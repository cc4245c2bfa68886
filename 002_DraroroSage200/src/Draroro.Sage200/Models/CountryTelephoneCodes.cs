/*
 * A string-to-string dictionary under its own type name, adding no members.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web;

namespace Draroro.Sage200.Models
{
    public class CountryTelephoneCodes : Dictionary<string, string>
    {

    }
}
