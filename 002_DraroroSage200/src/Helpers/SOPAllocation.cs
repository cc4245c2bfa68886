/*
 * Changes the allocated quantity of one sales order line by a signed amount. The public overloads
 * share one path: a transaction is opened, any hold on the parent order is lifted, and a manual
 * allocation adjustment is built for that order alone. The adjustment line matching the order line
 * is then set and posted. Finally the original hold is put back and the work is committed, and the
 * adjustment's locks are cleared in every case.
 */
using Sage.Accounting.SOP;
using Sage.ObjectStore;
using Sage.Common.Collections.Generic;
using Sage.Common.Data;
using Sage.Accounting.OrderProcessing;


namespace Draroro.Sage200.Helpers
{
    public class SOPAllocation
    {



        /// <summary>
        /// Reads the line from its key and passes it to the overload below, so both entry points
        /// return the same result.
        /// </summary>
        public static bool Allocate(DbKey SOPOrderReturnLineDbKey, decimal Change)
        {
            SOPOrderReturnLine OrderLine = new SOPOrderReturnLine();
            OrderLine.Read(SOPOrderReturnLineDbKey);
            return Allocate(OrderLine, Change);
        }

        /// <summary>
        /// Returns true only when an adjustment line with this line's key was found and posted.
        /// </summary>
        public static bool Allocate(SOPOrderReturnLine Line, decimal Change)
        {
            bool allocated = false;
            using (PersistentObjectTransaction trans = new PersistentObjectTransaction())
            {
                SOPAllocationAdjustment oAllocAdj = null;
                try
                {
                    //Check for a sales order hold, must be no hold to allocate
                    DocumentStatusEnum oldHold = new DocumentStatusEnum();
                    oldHold = DocumentStatusEnum.NoHolds;
                    SOPOrder oHeaderOld = new SOPOrder();
                    oHeaderOld.Read(Line.SOPOrderReturnDbKey);
                    // Allocation needs the order to have no holds, so any hold is cleared here and
                    // the old status is kept in oldHold.
                    if (oHeaderOld.DocumentStatus != DocumentStatusEnum.NoHolds)
                    {
                        oldHold = oHeaderOld.DocumentStatus;
                        oHeaderOld.DocumentStatus = DocumentStatusEnum.NoHolds;
                        oHeaderOld.Update();
                    }


                    oAllocAdj = new SOPAllocationAdjustment();
                    oAllocAdj.OrderNumberFrom = Line.SOPOrderReturn.DocumentNo;
                    // Setting From and To to the same number limits the adjustment to this single
                    // order.
                    oAllocAdj.OrderNumberTo = oAllocAdj.OrderNumberFrom;
                    oAllocAdj.PopulateManualOrders();
                    oAllocAdj.PopulateManualAllocations();

                    foreach (AllocationManualLine oLine in oAllocAdj.ManualLines)
                    {
                        foreach (AllocationAdjustmentLine oAllocationLine in oLine.AllocationAdjustmentLines)
                        {

                            if (oAllocationLine.StandardItemLineID == Line.PrimaryKey.GetDbKey())
                            {
                                SOPOrderReturnLine oOrderLine = new SOPOrderReturnLine();
                                oOrderLine.Read(oAllocationLine.StandardItemLineID);
                                // Change is relative: with 5 allocated and Change -2, the new
                                // quantity is 3. The current amount comes from a fresh read of the
                                // stored line, not from the Line argument.
                                oAllocationLine.Quantity = oOrderLine.AllocatedQuantity + Change;
                                oAllocationLine.Post();
                                allocated = true;
                            }
                        }
                    }

                    //Reinstate holds
                    if (oldHold != DocumentStatusEnum.NoHolds)
                    {
                        oHeaderOld.DocumentStatus = oldHold;
                        oHeaderOld.Update();
                    }

                    trans.Commit();
                }
                finally
                {
                    // Runs whether or not the commit was reached, releasing the locks taken by the
                    // adjustment.
                    if (oAllocAdj != null && oAllocAdj.LockingCoordinator != null)
                    {
                        oAllocAdj.LockingCoordinator.Clear();
                    }
                }
            }

            return allocated;

        }
    }
}
