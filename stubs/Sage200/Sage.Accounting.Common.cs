// Stands in for Sage 200's Sage.Accounting.Common: the warnings a caller allows a business object to pass over, and
// the base of the instruments (documents) that post to the ledgers, currencies and rates (every account trades in the
// base currency here), and Sage's localised messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.Accounting.Common
{
    /// <summary>Pairs of (object, warning exception type) that the object's operations do not raise.</summary>
    public class AllowableWarnings
    {
        private readonly List<KeyValuePair<object, Type>> _allowed = new List<KeyValuePair<object, Type>>();

        public void Add(object source, Type warning) => _allowed.Add(new KeyValuePair<object, Type>(source, warning));

        public void Delete(object source, Type warning) => _allowed.RemoveAll(p => ReferenceEquals(p.Key, source) && p.Value == warning);

        public void DeleteAll() => _allowed.Clear();

        public void DeleteAll(object source) => _allowed.RemoveAll(p => ReferenceEquals(p.Key, source));

        /// <summary>Whether <paramref name="source"/> may pass over the warning <paramref name="warning"/>.</summary>
        public bool Allows(object source, Type warning) => _allowed.Any(p => ReferenceEquals(p.Key, source) && p.Value.IsAssignableFrom(warning));
    }

    /// <summary>A document that posts to a ledger when it is updated.</summary>
    public abstract class Instrument
    {
        public virtual void Validate() { }
        public abstract void Update();
    }

    /// <summary>A currency as a trading account uses it.</summary>
    public class Currency
    {
        public bool ThisIsBaseCurrency { get; set; }
        public bool ThisIsEuroCurrency { get; set; }
    }

    /// <summary>Exchange rates of a document to the base currency.</summary>
    public class CurrencyRates
    {
        public decimal Rate { get; set; } = 1;
        public void Copy(CurrencyRates rates) => Rate = rates.Rate;
    }

    /// <summary>Works out a document's rates from the rate defined for its currency.</summary>
    public class CurrencyCoordinator
    {
        public decimal DefinedCurrencyToRate { get; set; }
        public decimal DefinedCurrencyFromRate { get; set; }

        public CurrencyRates CalculateCurrencyRates() => new CurrencyRates { Rate = DefinedCurrencyToRate != 0 ? DefinedCurrencyToRate : DefinedCurrencyFromRate != 0 ? 1 / DefinedCurrencyFromRate : 1 };
    }

    /// <summary>Sage's localised messages, by resource and number.</summary>
    public static class Resource
    {
        private static readonly Dictionary<string, string> Messages = new Dictionary<string, string>
        {
            ["LocalizeLanguage5/3743"] = "{0} {1}",
            ["GLPC00/357"] = "{0} {1} {2} {3}",
            ["GLPC00/355"] = "The project cost item could not be found.",
            ["GLPC00/120"] = "The project could not be found.",
        };

        public static string GetLocalizedMessageNoEx(string resource, int number) =>
            Messages.TryGetValue(resource + "/" + number, out string message) ? message : resource + " " + number;
    }
}
