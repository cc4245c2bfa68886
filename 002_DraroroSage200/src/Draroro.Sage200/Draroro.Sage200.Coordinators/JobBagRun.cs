using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Draroro.Sage200.Models;
namespace Draroro.Sage200.Coordinators
{
	public class JobBagRun : ProgressCoordinator
	{
		private readonly QUAVONEXJobBag JobBag;
		private readonly QUAVONEXJobBagItem Item;
		public JobBagRun(QUAVONEXJobBag JobBag)
		{
			this.JobBag = JobBag;
		}
		public JobBagRun(QUAVONEXJobBag JobBag, QUAVONEXJobBagItem Item) : this(JobBag)
		{
			this.Item = Item;
		}
		public Int32 ItemsRun { get; private set; }
		public Int32 ItemsFailed { get; private set; }
		public Int32 ItemsSkipped { get; private set; }
		public Boolean Cancelled { get; private set; }
		/// <summary>
		///   True once the run loop has finished, whether it ran to completion or stopped on a
		///   cancel.
		/// </summary>
		public Boolean Finished { get; private set; }
		public String Caption => this.Item == null ? "Job bag '" + JobBag.Name + "'" : "Job bag item '" + this.Item.FunctionName + "'";
		protected override String Title => this.Item == null ? "Running job bag" : "Running job bag item";
		protected override void Execute()
		{
			// snapshot the current database up front so the run's log lines can name it
			String databaseName = Sage.Accounting.Application.StaticActiveCompanyName;
			// folder used to resolve each item's script assembly path
			String AutomationBinFolder = QUAVONEXSettings.Fetch().AutomationBinFolder;
			try
			{
				List<QUAVONEXJobBagItem> Items = new List<QUAVONEXJobBagItem>();
				// single-item run: just the one queued item
				if(this.Item != null)
				{
					Items.Add(this.Item);
					Log.Info("Job bag item '" + this.Item.FunctionName + "' (" + this.JobBag.Name + ") running against '" + databaseName + "'" + (this.Item.Enabled ? "" : " - item is disabled, but running it explicitly"));
				}
				else
				{
					foreach(QUAVONEXJobBagItem existing in this.JobBag.FetchItems())
					{
						Items.Add(existing);
					}
					Log.Info(String.Format("Job bag '{0}' running against '{1}' - {2} item(s) queued.", this.JobBag.Name, databaseName, Items.Count));
				}
				try
				{
					using(ProgressScope scope = CreateScope())
					{
						scope.Show(Items.Count, "Starting job bag");
						Int32 done = 0;
						foreach(QUAVONEXJobBagItem item in Items)
						{
							ThrowIfCancelled(done, Items.Count);
							// label carries its own "Item x of y - " prefix; error log lines
							// reuse the same prefix
							String label = String.Format("Item {0} of {1} - {2}", done + 1, Items.Count, item.FunctionName);
							scope.Set(done, label);
							scope.Pump();
							// disabled items are skipped; a single-item run deliberately bypasses this
							if(!item.Enabled && this.Item == null)
							{
								Log.Info(label + " is disabled - skipped.");
								this.ItemsSkipped++;
								AddOutcome(item.FunctionName, "Skipped - item disabled");
								done++;
								continue;
							}
							try
							{
								RunItem(item, label, AutomationBinFolder);
								this.ItemsRun++;
								AddOutcome(item.FunctionName, "Ran");
							}
							catch(OperationCanceledException)
							{
								throw;
							}
							catch(Exception ex)
							{
								StringBuilder detail = new StringBuilder(ex.Message);
								if(ex.InnerException != null)
								{
									detail.Append(Environment.NewLine).Append(ex.InnerException.Message);
								}
								Log.Error(String.Format("Job bag '{0}' failed on {1}: {2}", this.JobBag.Name, label, detail));
								this.ItemsFailed++;
								AddOutcome(item.FunctionName, detail.ToString());
							}
							finally
							{
								ConsoleFunctionLoader.CurrentItemFolder = null;
							}
							done++;
						}
					}
				}
				finally
				{
					Log.Info(String.Format("Job bag '{0}' against '{1}' completed - {2} run, {3} failed, {4} skipped.", this.JobBag.Name, databaseName, this.ItemsRun, this.ItemsFailed, this.ItemsSkipped));
				}
			}
			catch(OperationCanceledException)
			{
				this.Cancelled = true;
				Log.Warn(String.Format("{0} cancelled on request after {1} item(s).", this.Caption, this.ItemsRun));
			}
			// out here, not in the finally, so a finally that throws can't mask a body error
			Finished = true;
		}
		private void RunItem(QUAVONEXJobBagItem Item, String Label, String AutomationBinFolder)
		{
			String AssemblyPath = Item.ResolveAssemblyPath(AutomationBinFolder);
			// let the assembly resolver find the item's dependencies beside its assembly
			ConsoleFunctionLoader.CurrentItemFolder = Path.GetDirectoryName(AssemblyPath);
			Type functionType = ConsoleFunctionLoader.Load(AssemblyPath).GetType(Item.ClassName, false);
			// ReSharper disable once InvertIf
			if(functionType == null)
			{
				throw new ApplicationException("Class '" + Item.ClassName + "' was not found in '" + AssemblyPath + "'");
			}
			if(!ConsoleFunctionLoader.IsConsoleFunction(functionType))
			{
				throw new ApplicationException("'" + Item.ClassName + "' does not derive from ConsoleFunction.");
			}
			// drop empty and NULL tokens so they don't arrive as bogus arguments
			String[] arguments = CommandLine.Split(Item.Parameters).Where(arg => !IsEmptyArgument(arg)).ToArray();
			Log.Info(Label + " - " + functionType.FullName + " with '" + CommandLine.Join(arguments) + "'.");
			ConsoleFunctionLoader.Invoke(ConsoleFunctionLoader.CreateInstance(functionType), arguments);
		}
		private static Boolean IsEmptyArgument(String Argument)
		{
			String value = (Argument ?? String.Empty).Trim().ToUpperInvariant();
			if(value == "")
			{
				return true;
			}
			return value == "NULL";
		}
		private void AddOutcome(String Function, String Outcome)
		{
			Errors.Add(new GenericError(Function, Outcome));
		}
	}
}
