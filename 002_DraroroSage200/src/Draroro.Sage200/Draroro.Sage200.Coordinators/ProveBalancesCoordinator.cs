/*
 * Runs Sage's purchase, sales and stock prove-balances housekeeping as a console function, logs
 * each error it reports, and emails the errors when a recipient list is passed as the first
 * argument. Disconnected logins are cleared before the check and force-cleared after it. Start
 * logs any exception instead of rethrowing it.
 */
using System;
using Draroro.Sage200.Models;
using System.Collections.Generic;
using Sage.Accounting.Stock;
namespace Draroro.Sage200.Coordinators
{
	public class ProveBalancesCoordinator : ConsoleFunction
	{
		public override void Start(String[] Arguments)
		{
			try
			{
				Log.Info("Starting Proving balances console application.");
				Boolean ForceClear = false;
				// The forced clear below runs only when nothing before it throws, since an
				// exception jumps straight to the catch.
				ClearDisconnectedLoginsCoordinator.ClearDisconnectedLogins(ForceClear);
				List<String> ArrayLogData = Process();
				foreach(String LogEntry in ArrayLogData)
				{
					Log.Error(LogEntry);
				}
				if(Arguments.Length > 0)
				{
					if(ArrayLogData.Count > 0)
					{
						// The argument is split on both ';' and ',', so "a@x;b@y" yields two
						// recipients. No email is sent when no errors were found.
						Utils.SendEmail(new Email(Arguments[0].Split(';', ','), "TILT Sage200 prove balances errors", String.Join("\r\n", ArrayLogData), null));
					}
				}
				ClearDisconnectedLoginsCoordinator.ClearDisconnectedLogins(true);
			}
			catch(Exception exception)
			{
				Log.Error(exception.Message);
			}
			finally
			{
				Log.Info("Finishing Proving balances console application.");
			}
		}
		public static List<String> Process()
		{
			List<String> ArrayLogData = new List<String>();
			ProveBalancesHouseKeeper houseKeeper = new ProveBalancesHouseKeeper();
			houseKeeper.PerformProvePOP = true;
			houseKeeper.PerformProveSOP = true;
			houseKeeper.PerformProveStock = true;
			houseKeeper.ReportOnly = false;
			houseKeeper.ProveStockBalances();
			// Each error is prefixed with its area, so a stock error is logged as "STOCK - "
			// followed by its description.
			if(houseKeeper.POPErrorLog.Count > 0 || houseKeeper.SOPErrorLog.Count > 0 || houseKeeper.StockErrorLog.Count > 0)
			{
				foreach(Sage.Accounting.Common.ProveErrorItem error in houseKeeper.POPErrorLog)
				{
					ArrayLogData.Add("POP - " + error.ErrorDescription);
				}
				foreach(Sage.Accounting.Common.ProveErrorItem error in houseKeeper.SOPErrorLog)
				{
					ArrayLogData.Add("SOP - " + error.ErrorDescription);
				}
				foreach(Sage.Accounting.Common.ProveErrorItem error in houseKeeper.StockErrorLog)
				{
					ArrayLogData.Add("STOCK - " + error.ErrorDescription);
				}
			}
			else
			{
				Log.Info("No errors proving balances.");
			}
			return (ArrayLogData);
		}
	}
}
