/*
 * A console test command that runs one operation against sales orders and checks the results. It
 * loads a separate assembly and calls its static methods by reflection. Start requires at least
 * one argument, resolves the reflected type, and then dispatches on the first argument to one
 * handler. The handler that loads the type has to run before any other, because Invoke, Text,
 * Status, Secure and Print all read the cached type. Failed checks do not stop a handler; they are
 * counted and reported together once the command ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Factories;
using Sage.Accounting.SOP;
using Sage.Accounting.SOP.Views;
using Sage.Common.DataAccess;
using Sage.ObjectStore;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// Harness: replays order status, print order, amend, clear-amend, and analysis code
    /// operations against the Order Status or ASC.Order.Status.Code class loaded in the harness.
    /// </summary>
    public class OrderStatusAnalysisCodeTestFunction : ConsoleFunction
    {
        /// <summary>
        /// Message for the DataException thrown when there is no command or an unknown one;
        /// create-code throws its own shorter usage text.
        /// </summary>
        private const string Usage =
            "Usage: show <order-no> | create-code <name> <slot> | set-config <name>|none | " +
            "print <order-no> [--no-lock] | amend <order-no> | clear <order-no>";

        /// <summary>
        /// Number of failed Assert calls; Start throws when it is above zero after the command
        /// runs.
        /// </summary>
        private int mvarFailures;

        // Order Status type, resolved reflectively.
        private Type mvarOrderStatusType;

        /// <summary>Runs one test command.</summary>
        /// <param name="Arguments">Command line arguments.</param>
        public override void Start(string[] Arguments)
        {
            // A null array and an empty array both fall into case 0, so the run stops before any
            // assembly is loaded.
            switch (Arguments == null ? 0 : Arguments.Length)
            {
                case 0:
                    throw new DataException(Usage);
            }

            // Must happen before dispatch, since every handler reaches the reflected type through
            // this field.
            mvarOrderStatusType = LoadOrderStatusType();

            // The command word is lowercased, so "SHOW" also matches. Arg gives null for a missing
            // position, and each handler rejects or replaces that null in its own way.
            switch (Arguments[0].ToLower())
            {
                case "show":
                    Show(Arg(Arguments, 1));
                    break;
                case "create-code":
                    CreateCode(Arg(Arguments, 1), Arg(Arguments, 2));
                    break;
                case "set-config":
                    SetConfig(Arg(Arguments, 1));
                    break;
                case "print":
                    // Locking is the default; --no-lock may appear anywhere in the arguments and
                    // matches in any letter case.
                    Print(Arg(Arguments, 1), !HasFlag(Arguments, "--no-lock"));
                    break;
                case "amend":
                    Amend(Arg(Arguments, 1));
                    break;
                case "clear":
                    Clear(Arg(Arguments, 1));
                    break;
                default:
                    throw new DataException(Usage);
            }

            // Failures are reported together here, so one failed check does not hide the checks
            // after it.
            if (mvarFailures > 0)
                throw new ApplicationException(string.Format("{0} assertion(s) failed.", mvarFailures));

            Log.Info("All assertions passed.");
        }

        /// <summary>Logs the order's current print flags and the configured setting.</summary>
        private void Show(string No)
        {
            // Order throws on a missing number or an unknown order, so nothing is logged in that
            // case.
            var vorder = Order(No);

            Log.Info(Text(vorder));
            // The ledger setting is read straight from the SOP ledger, next to the flags text the
            // reflected routine reports.
            Log.Info(string.Format("ASC.Order.Status.Code config: [{0}]",
                Sage.Accounting.SOP.SOPLedgerFactory.Factory.Fetch().Setting.PrintOrderAcknowledges));
        }

        /// <summary>Finds an analysis code of the wanted name, creating it when it does not exist.</summary>
        private void CreateCode(string Name, string Slot)
        {
            if (string.IsNullOrEmpty(Name))
                throw new DataException("Usage: create-code <name> <slot>");

            // The slot must parse as an integer; for example "3" looks up the mapping property
            // AnalysisCode3.
            if (!int.TryParse(Slot, out var vslot))
                throw new DataException("Usage: create-code <name> <slot>");

            var vtype = typeof(SOPOrderReturn).FullName;

            var vmapping = AnalysisCodeMappingFactory.Factory.Fetch(vtype, string.Format("AnalysisCode{0}", vslot));

            // Checked before any analysis code is created, so an unknown slot writes nothing.
            if (vmapping == null)
                throw new ApplicationException(string.Format(
                    "No maintainable analysis code {0} is defined for the {1} analysis code slot.", vtype, vslot));

            var vcodes = AnalysisCodeCollectionFactory.Factory.CreateNew();

            // Searches by exact name and keeps only the first match, so an existing code is reused
            // rather than duplicated.
            vcodes.Query.Filters.Add(new Filter("Name", Name));
            vcodes.Find();

            AnalysisCode vcode = null;
            foreach (AnalysisCode vexisting in vcodes)
            {
                vcode = vexisting;
                break;
            }

            if (vcode == null)
            {
                // A new code is saved before it is mapped, so the mapping points at a stored
                // record.
                vcode = AnalysisCodeFactory.Factory.CreateNew();
                vcode.Name = Name;
                vcode.AllowOvertype = true;
                vcode.AllowNewOnEntry = true;
                vcode.Update();

                Log.Info("Created analysis code " + Name + ".");
            }
            else
            {
                Log.Info("Analysis code " + Name + " already exists.");
            }

            // The slot is remapped whether the code is new or existing, so running the command
            // again is harmless.
            vmapping.AnalysisCode = vcode;
            vmapping.Update();

            Log.Info(string.Format("Mapped core analysis code {0} slot {1} ({2}) to {3} ({4}).",
                vtype, vslot, vmapping.PropertyName, vcode.Name, vmapping.AnalysisCodeMappingDbKey));
        }

        /// <summary>Sets the ASC.Order.Status.Code print flags, or overrides them with none.</summary>
        private void SetConfig(string Name)
        {
            // A null name is sent as an empty string; the message the routine returns is logged.
            Log.Info((string)Invoke("SetPrintOrderAcknowledgesConfigValue",
                Name ?? string.Empty));
            // Passing no order logs the flags text as it stands after the change.
            Log.Info(Text(null));
        }

        /// <summary>
        /// Populates the print orders list for one sales order and runs the Order Status filter over it.
        /// Takes a concurrency lock on the order by default; --no-lock skips it.
        /// </summary>
        private void Print(string No, bool Locked)
        {
            var vorder = Order(No);
            var vtext = Text(vorder);

            Log.Info(vtext);

            // Status is read before printing so the unlocked path can compare against it
            // afterwards.
            var vstatus = Status(vorder);
            var vids = new List<long>();
            bool vfired;
            var vcoordinator = new SOPPrintOrderCoordinator();
            int vcount;
            SOPOrder vprinted;

            try
            {
                vcoordinator.DoPrintOrders = true;
                // Criteria are cleared first, then limited to a single document number as both the
                // lower and upper bound.
                vcoordinator.ClearCriteria();
                vcoordinator.OrderNumberFrom = vorder.DocumentNo;
                vcoordinator.OrderNumberTo = vorder.DocumentNo;

                if (Locked)
                {
                    // The lock key uses the order's SOPOrderReturn id, with the document number as
                    // the field value. A failed lock is only recorded and the print still runs.
                    vcoordinator.LockingCoordinator.CreateConcurrencyLock(
                        new ConcurrencyLockKey("SOPOrderReturn", vorder.SOPOrderReturn.ToString()))
                        .AddFieldValue(vorder.DocumentNo);
                    vcoordinator.LockingCoordinator.Lock();
                    Assert(vcoordinator.LockingCoordinator.AllEntriesAreLocked, "order lock taken.");
                }

                vcoordinator.PopulateOrders();

                // Called directly rather than through Invoke, so a failure here arrives wrapped in
                // TargetInvocationException. The method returns whether the filter acted.
                vfired = (bool)mvarOrderStatusType.Assembly.GetType("ASC.Order.Status.PrintOrderFilter", true)
                    .GetMethod("Apply").Invoke(null, new object[] { vcoordinator.Orders });

                var vtables = new List<string>();
                // The right tables of the list's joins are logged to show how the populated list
                // was built.
                foreach (Join vjoin in vcoordinator.Orders.Joins)
                {
                    vtables.Add(vjoin.RightTable);
                }

                foreach (SOPOrderItemView vitem in vcoordinator.Orders)
                {
                    // The collected ids are later handed to ProcessPrintedOrders.
                    vids.Add(Convert.ToInt64((long)vitem.SOPOrderReturn));
                }

                Log.Info(string.Format("Print orders found: {0}, joins: [{1}], filter fired: {2}",
                    vids.Count, string.Join(", ", vtables.ToArray()), vfired));
            }
            finally
            {
                // Runs even when populating or filtering throws, and whether or not a lock was
                // taken.
                vcoordinator.LockingCoordinator.Clear();
            }

            // The range covers one number, so the order must appear exactly once; a duplicated row
            // would give 2.
            Assert(vids.Count == 1, string.Format("order {0} listed once, found {1}.", vorder.DocumentNo, vids.Count));

            // Without the lock, the filter must not fire and the status, re-read from storage,
            // must still match the earlier value; processing is skipped.
            if (!Locked)
            {
                Assert(!vfired, "filter did not fire without the order lock.");
                Assert(string.Equals(Status(Order(No)), vstatus), "status unchanged at '" + vstatus + "'.");
                return;
            }

            Assert(vfired, "filter fired under the order lock.");

            // Processes only the ids listed above; exactly one must be counted and the re-read
            // status must be "Printed".
            vcount = (int)Invoke("ProcessPrintedOrders", vids);
            Log.Info(string.Format("ProcessPrintedOrders count: {0}", vcount));

            vprinted = Order(No);
            Log.Info(Text(vprinted));

            Assert(vcount == 1, "one order processed.");
            Assert(string.Equals(Status(vprinted), "Printed"), "status is Printed, got '" + Status(vprinted) + "'.");
        }

        /// <summary>Moves the order to Amend, on the amendment routes.</summary>
        private void Amend(string No)
        {
            var vorder = Order(No);

            Log.Info(Text(vorder));

            var vfired = (bool)Invoke("AmendSalesOrder", vorder, "Amend", true);

            Log.Info(string.Format("AmendSalesOrder(Amend) fired: {0}", vfired));

            var vamended = Order(No);

            Log.Info(Text(vamended));

            // The expected outcome depends on Secure. When it is true the status must become
            // Amend. Otherwise the call must report false and leave the status as it was before.
            if (Secure())
            {
                Assert(string.Equals(Status(vamended), "Amend"),
                    "expected status Amend but got " + Status(vamended) + ".");
                return;
            }

            Assert(!vfired && string.Equals(Status(vamended), Status(vorder)),
                "expected the amendment to be refused and the status unchanged.");
        }

        /// <summary>Clears the amendment on the order.</summary>
        private void Clear(string No)
        {
            var vorder = Order(No);
            // Mirrors Amend but with an empty string as the second argument; the result is only
            // logged, with no checks.
            var vfired = (bool)Invoke("ClearAmendSalesOrder", vorder, string.Empty, true);

            Log.Info(string.Format("ClearAmendSalesOrder fired: {0}", vfired));
            Log.Info(Text(Order(No)));
        }

        /// <summary>Loads Order Status, the library that holds ASC.Order.Status.Code, into the harness domain.</summary>
        private static Type LoadOrderStatusType()
        {
            Assembly vassembly = null;
            // Takes an already-loaded copy by its simple name, so the types come from the instance
            // that is already in the domain.
            foreach (var vloaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (vloaded.GetName().Name == "Draroro.Sage200.Functions") { vassembly = vloaded; break; }
            }

            if (vassembly == null)
            {
                var vpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Draroro.Sage200.Functions.dll");

                // Falls back to the file in the base directory, then to normal loading by name.
                vassembly = File.Exists(vpath) ? Assembly.LoadFrom(vpath) : Assembly.Load("Draroro.Sage200.Functions");
            }

            Log.Info(string.Format("Loaded Order Status: {0} {1} from {2}",
                vassembly.GetName().Name, vassembly.GetName().Version, vassembly.Location));

            // throwOnError is true, so a missing type fails here instead of leaving the field
            // null.
            return vassembly.GetType("ASC.Order.Status.ProcessOrderAcknowledgeEntry", true);
        }

        /// <summary>Invokes a static method on Order Status, surfacing the underlying exception.</summary>
        private object Invoke(string Name, params object[] Arguments)
        {
            try
            {
                // Looks the method up by name only and calls it as static, with a null target.
                return mvarOrderStatusType.GetMethod(Name).Invoke(null, Arguments);
            }
            catch (TargetInvocationException vexception)
            {
                // Rethrows the inner exception so the log shows the real error; the wrapper is
                // used only when there is no inner exception.
                throw vexception.InnerException ?? vexception;
            }
        }

        /// <summary>Reads an order's print flags text through the reflected Order Status routine.</summary>
        private string Text(SOPOrderReturn Order)
        {
            return (string)Invoke("GetText", Order);
        }

        /// <summary>Reads an order status through the reflected Order Status find routine.</summary>
        private string Status(SOPOrderReturn Order)
        {
            // A null status becomes an empty string, so comparisons with string.Equals stay
            // simple.
            return (string)Invoke("GetOrderStatus", Order) ?? string.Empty;
        }

        /// <summary>True when the ClearAmend queue order can be secured next to the amendment.</summary>
        private bool Secure()
        {
            // Reads a static property on the reflected type and unboxes it as a bool.
            return (bool)mvarOrderStatusType.GetProperty(
                "SecureClearAmendmentOrderCreationCount").GetValue(null, null);
        }

        /// <summary>Finds one sales order by order number.</summary>
        private static SOPOrder Order(string No)
        {
            if (string.IsNullOrEmpty(No))
                throw new DataException("Missing order number.");

            SOPOrders vorders = new SOPOrders();

            vorders.Query.Filters.Add(new Filter("DocumentNo", No));
            vorders.Find();

            // First is null when no order has this number, which is turned into an
            // ApplicationException below.
            var vorder = vorders.First;

            if (vorder == null)
                throw new ApplicationException("Sales order " + No + " was not found.");

            return vorder;
        }

        /// <summary>Returns the argument at the wanted position, or null when it is not present.</summary>
        private static string Arg(string[] Arguments, int Position)
        {
            // With ["show"], position 1 gives null rather than throwing.
            return Arguments.Length > Position ? Arguments[Position] : null;
        }

        /// <summary>Returns true when an option is present, ignoring case.</summary>
        private static bool HasFlag(string[] Arguments, string Name)
        {
            foreach (var vargument in Arguments)
            {
                if (string.Equals(vargument, Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>Records and logs an assertion, failing the run when it does not hold.</summary>
        private void Assert(bool Condition, string Message)
        {
            // A passing check is only logged. A failing one is counted and logged without
            // throwing, so the checks after it still run.
            if (Condition)
            {
                Log.Info("  OK    " + Message);
                return;
            }

            mvarFailures++;
            Log.Error("  FAIL  " + Message);
        }
    }
}
