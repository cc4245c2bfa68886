/*
 * Holds a license string together with a list of name/value tokens that belong to it.
 */
using System.Collections.Generic;

namespace Draroro.Models
{
    public class Sage200License
    {

        public string License { get; set; }

        public List<Token> Tokens { get; set; }

        /// <summary>
        /// Tokens starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public Sage200License()
        {
            Tokens = new List<Token>();
        }

        /// <summary>
        /// Chaining to this() creates the empty Tokens list before License is set.
        /// </summary>
        public Sage200License(string license):this()
        {
            License = license;
        }
    }

    public class Token
    {

        public string Name { get; set; }

        public string Value { get; set; }

        public Token()
        {
        }

        public Token(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
