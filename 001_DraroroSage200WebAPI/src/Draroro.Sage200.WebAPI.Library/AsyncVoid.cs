namespace Draroro.Sage200.WebAPI.Models
{
    public partial class EmptyTask
    {
        /// <summary>The result of a task that has none (as Web API's own AsyncVoid).</summary>
        private struct AsyncVoid
        {
        }
    }
}
