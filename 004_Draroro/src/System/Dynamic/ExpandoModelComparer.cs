/*
 * Decides whether two objects have the same shape rather than the same values. It recurses through
 * ExpandoObject members and through non-string sequences, and compares anything else only by
 * runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Draroro
{
	public static class ExpandoModelComparer
	{
		public static bool HaveSameModel(object obj1, object obj2)
		{
			if (obj1 == null && obj2 == null)
				return true;

			if (obj1 == null || obj2 == null)
				return false;

			// Expandos match only with exactly the same member names and recursively matching
			// values, so {a=1} matches {a=2} but not {a="x"}.
			if (obj1 is System.Dynamic.ExpandoObject &&
				obj2 is System.Dynamic.ExpandoObject)
			{
				var dict1 = (IDictionary<string, object>)obj1;
				var dict2 = (IDictionary<string, object>)obj2;

				if (dict1.Count != dict2.Count)
					return false;

				foreach (var kvp in dict1)
				{
					if (!dict2.ContainsKey(kvp.Key))
						return false;

					if (!HaveSameModel(kvp.Value, dict2[kvp.Key]))
						return false;
				}

				return true;
			}

			// Strings are excluded so they are compared as leaves by type rather than as character
			// sequences; other sequences need equal length and match position by position.
			if (obj1 is IEnumerable && obj2 is IEnumerable && !(obj1 is string) && !(obj2 is string))
			{
			
				var list1 = ((IEnumerable)obj1).Cast<object>().ToList();
				var list2 = ((IEnumerable)obj2).Cast<object>().ToList();

				if (list1.Count != list2.Count)
					return false;

				for (int i = 0; i < list1.Count; i++)
				{
					if (!HaveSameModel(list1[i], list2[i]))
						return false;
				}

				return true;
			}

			// Leaf values end here and their contents are never compared, so 1 and 2 match, but 1
			// and "1" do not.
			if (obj1.GetType() != obj2.GetType())
				return false;

			return true;
		}

	}
}
