using System.Collections.Generic;

namespace Draroro.Sage200
{
	/// <summary>
	/// The add-on's shared strings: messages by name, and the string table looked up by id.
	/// </summary>
	internal static class Strings
	{
		public static string Archiving => "Archiving sales order history…";

		public static string ConfirmArchiveHistory => "This will archive the sales orders and returns despatched before the selected date.\r\nContinue?";

		public static string ConfirmProcess => "Confirm Process";

		private static readonly Dictionary<int, string> Table = new Dictionary<int, string> {
			{ 26620, "Cancelled" },
			{ 26506, "Operation cancelled by user" },
			{ 26454, "N2" },
			{ 26372, "Text" },
			{ 26389, "Value" },
			{ 26398, "Checked" },
			{ 26344, "Checked" },
			{ 26309, "Value" },
			{ 26271, "Description" },
		};

		public static string Get( int id ) {
			return Table[id];
		}
	}
}
