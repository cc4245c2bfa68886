/*
 * Counts active lock records and clears them after the user confirms. Start builds the prompt from
 * ActiveLockCount and truncates the table only when the answer is Yes. Any exception, including
 * one from the count, is passed to Utils.Alert.
 */
using Sage.Accounting.Common;
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Draroro.Sage200.Coordinators
{
    public class ClearActiveLocksCoordinator
    {
        public static int ActiveLockCount()
        {
            var locks = new ActiveLocks();
            locks.Find();
            return locks.Count;           
        }

        public static int ClearActiveLocks()
        {
            // TRUNCATE removes every row at once; it does not remove only the locks whose records
            // are closed.
            SqlCommand sqlCommand = new SqlCommand("TRUNCATE TABLE [dbo].[Active LocksSys]");
            return Utils.Execute(sqlCommand);
        }

        public static void Start()
        {
            try
            {
                // Button2 makes No the default answer, so pressing Enter does not clear the locks.
                var result = MessageBox.Show($"Confirm cmomand to clear active locks ({ActiveLockCount()} records will be removed). This may cause locking issues if there still open records in Sage", "Clear Active Locks", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    ClearActiveLocks();
                    MessageBox.Show($"Active locks cleared", "Clear Active Locks", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);

            }
        }
    }
}
