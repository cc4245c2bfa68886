/*
 * Returns a task already completed with a default AsyncVoid, for paths with nothing to await.
 */
using System.Threading.Tasks;

namespace Draroro.Sage200.WebAPI.Models
{
    public partial class EmptyTask
    {
        public static Task Start()
        {
            var tcs = new TaskCompletionSource<AsyncVoid>();
            tcs.SetResult(default(AsyncVoid));
            return tcs.Task;
        }
    }
}
