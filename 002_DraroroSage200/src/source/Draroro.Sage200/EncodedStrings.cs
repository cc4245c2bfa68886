/*
 * Maps integer ids to the texts used at start-up and in licensing, such as file names, paths,
 * messages and control names. Get looks an id up directly.
 */
using System.Collections.Generic;

namespace Draroro.Sage200
{
  /// <summary>
  /// The start-up and licensing string table, looked up by id.
  /// </summary>
  internal static class EncodedStrings
  {
    /// <summary>
    /// Some entries are format strings with placeholders from {0} to {3}, and the caller must
    /// supply that many arguments. A repeated id in this initializer would throw when the class is
    /// first used.
    /// </summary>
    private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
    {
      // Initiator
      { 8883, "MMS.exe" },
      { 8786, "DRARORO" },
      { 10384, "DRARORO-DEV01" },
      { 10399, "DRARORO-DEV02" },
      { 10897, @"\\" },
      { 10928, @"\Draroro\Automation" },
      { 10823, @"\Draroro\Logs" },
      { 13760, "No logging folder has been set. Please set one in the Draroro settings." },
      { 13711, "Draroro" },
      { 13742, "Traceable bin item {1} in bin {0} deleted by {2}." },
      { 14951, "TraceableItem" },
      { 14961, "Traceable bin item {0}: no traceable item found." },
      { 14868, "Traceable bin item {1}: traceable item {0}." },
      { 1534, "TraceableBinItemDbKey" },
      { 1376, "Traceable bin item {0}: no despatches found." },
      { 1298, "SOPDespatchReceiptLine" },
      { 1323, "SOPDespatchReceipt" },
      { 1336, "Traceable bin item {3}: {1} despatched on {0} for order {2}." },
      { 1264, "Initiator: logging the deleted traceable bin item - " },
      { 1111, "stock" },
      { 1732, "Initiator: stock item analysis codes - " },
      { 1774, "analysisCodeEntityInputControl" },
      { 1679, "Initiator: analysis codes - " },

      // BaseLicensedForm
      { 12193, "get_ExplainSettings" },
      { 12059, "BaseLicensedForm: explaining the settings - " },
      { 12001, "groupBox1" },
      { 11935, "BaseLicensedForm: fitting the form's controls - " },
      { 11897, "devenv" },
      { 11810, "Draroro License" },
      { 11832, "BaseLicensedForm" },

      // Licensing
      { 8907, "Your license is due to expire in {0} days. Please contact Draroro to renew your license." },
    };

    public static string Get(int id)
    {
      // An id that is not in the table throws KeyNotFoundException; there is no default text.
      return Strings[id];
    }
  }
}
