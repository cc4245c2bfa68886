/*
 * Processes pending Windows Forms messages synchronously, then returns an already completed task,
 * so awaiting it never gives up the thread.
 */
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Draroro.Sage200
{
    public static class UIPump
    {
        public static Task Yield()
        {
            Application.DoEvents();
            return Task.CompletedTask;
        }
    }
}
