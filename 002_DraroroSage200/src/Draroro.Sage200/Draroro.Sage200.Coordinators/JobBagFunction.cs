using System;
using System.Data;
using System.IO;
namespace Draroro.Sage200.Coordinators
{
	public class JobBagFunction : ConsoleFunction
	{
		private QUAVONEXJobBag JobBag;
		// show the bag's name once it is known instead of the generic name
		public override string DisplayName => JobBag != null ? "[Job bag] " + JobBag.Name : base.DisplayName;
		// failure notifications go to the bag's own addresses
		public override String ErrorEmailAddresses => JobBag != null ? JobBag.EmailAddresses : null;
		public override Boolean AlwaysSendEmail => JobBag != null && JobBag.AlwaysSendEmail;
		public override void Start(String[] Arguments)
		{
			// arguments: <jobbag name> [ITEM <sequence>]
			// the optional ITEM qualifier runs a single QUAVONEXJobBagItem instead of the whole queue
			if(Arguments == null || Arguments.Length < 1 || String.IsNullOrWhiteSpace(Arguments[0]))
			{
				throw new DataException("Console function did not pass through the job bag name.");
			}
			String Name = Arguments[0].Trim();
			this.JobBag = QUAVONEXJobBags.FetchByName(Name);
			// ReSharper disable once InvertIf
			if(this.JobBag == null)
			{
				throw new DataException("No job bag named '" + Name + "' was found. These can be created through 'Automation' in the main menu.");
			}
			// log which configuration file ran and the bag's notification settings
			String config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			String configWritten = File.Exists(config) ? File.GetLastWriteTime(config).ToString("yyyy-MM-dd HH:mm:ss") : "not found";
			Log.Info(String.Format("Job bag '{0}'; configuration '{1}' (written {2}); notify on failure: {3}; always notify: {4}.",
				this.JobBag.Name, config, configWritten, String.IsNullOrWhiteSpace(this.JobBag.EmailAddresses) ? "(none)" : this.JobBag.EmailAddresses, this.JobBag.AlwaysSendEmail));
			// optional ITEM <sequence> qualifier - run one item's function only
			QUAVONEXJobBagItem Item = null;
			for(Int32 i = 1; i < Arguments.Length - 1; i++)
			{
				if(Arguments[i].Equals("ITEM", StringComparison.OrdinalIgnoreCase))
				{
					if(!Int32.TryParse(Arguments[i + 1], out Int32 Sequence))
					{
						throw new DataException("ITEM qualifier '" + Arguments[i + 1] + "' is not a number - use the item's Seq value (visible in the job bag window).");
					}
					foreach(QUAVONEXJobBagItem existing in this.JobBag.FetchItems())
					{
						if(existing.Sequence == Sequence)
						{
							Item = existing;
						}
					}
					if(Item == null)
					{
						throw new DataException(String.Format("No item with sequence {1} exists on job bag '{0}'.", this.JobBag.Name, Sequence));
					}
				}
			}
			JobBagRun Run = Item != null ? new JobBagRun(this.JobBag, Item) : new JobBagRun(this.JobBag);
			Run.Run();
			if(Run.ItemsFailed > 0)
			{
				Log.Error(String.Format("Job bag '{0}' completed with {1} of {2} item(s) failing; see the log above for each failure.",
					this.JobBag.Name, Run.ItemsFailed, Run.ItemsRun + Run.ItemsFailed));
			}
		}
	}
}
