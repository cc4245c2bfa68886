// Stands in for Sage 200's Sage.Accounting.Common: the warnings a caller allows a business object to pass over, and
// the base of the instruments (documents) that post to the ledgers.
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
}
