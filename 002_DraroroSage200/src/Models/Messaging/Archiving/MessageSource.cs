using Sage.Common.Data;
using Sage.Common.Messaging;

namespace Draroro.Sage200.Models.Messaging.Archiving
{
	public class MessageSource
	{
		/// <summary>
		/// Issued by the Archiving module, containing ClassMessageSource(typeof(DbKey), "SOP.OrderArchiving")
		/// </summary>
		/// <remarks>
		/// The ClassMessageSource.MessageSource property is the SOPOrder.SOPOrderReturn value
		/// </remarks>
		public static readonly ClassMessageSource SOPOrderReturnArchiving =
			new ClassMessageSource(typeof(DbKey), "SOP.OrderArchiving", default(ProcessPoint));

		/// <summary>
		/// Issued by the Archiving module, containing ClassMessageSource(typeof(DbKey), "GL.T.HistoryArchive")
		/// </summary>
		/// <remarks>
		/// The ClassMessageSource.MessageSource is the TransactionHistoryHeader.SysDocID property.  
		/// </remarks>
		public static readonly ClassMessageSource TransactionHistoryArchiving =
			new ClassMessageSource(typeof(DbKey), "GL.T.HistoryArchive", default(ProcessPoint));

	}
}
