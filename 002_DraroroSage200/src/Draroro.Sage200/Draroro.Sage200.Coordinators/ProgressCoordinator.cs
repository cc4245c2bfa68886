/*
 * Base for long operations that run either directly through Run or through an OperationRunner with
 * progress and cancellation. RunAsync attaches the runner's progress sink and cancellation token
 * to the instance for the length of ExecuteAsync, then detaches them. Subclasses supply Execute
 * and a Title.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Models;
namespace Draroro.Sage200.Coordinators
{
	public abstract class ProgressCoordinator
	{
		public List<GenericError> Errors { get; protected set; } = new List<GenericError>();
		public IProgress<ProgressInfo> AsyncProgress { get; set; }
		public CancellationToken CancelToken { get; set; } = CancellationToken.None;
		protected abstract string Title { get; }
		protected abstract void Execute();
		/// <summary>
		/// By default the synchronous Execute runs in full before the already-completed task is
		/// returned.
		/// </summary>
		protected virtual Task ExecuteAsync()
		{
			Execute();
			return Task.CompletedTask;
		}
		public void Run() => Execute();
		public Task RunAsync(Form Owner) => RunAsync(Owner, null);
		public Task RunAsync(Form Owner, Action<Boolean> SetBusy) => RunAsync(OperationRunner.For(Owner, SetBusy));
		public Task RunAsync(OperationRunner Runner)
		{
			return Runner.RunAsync(Title, async (progress, ct) =>
			{
				AsyncProgress = progress;
				CancelToken = ct;
				try
				{
					await ExecuteAsync();
				}
				finally
				{
					// Reset in the finally so a failed or cancelled run leaves no stale sink or
					// token for a later Run.
					AsyncProgress = null;
					CancelToken = CancellationToken.None;
				}
			});
		}
		protected ProgressScope CreateScope() => new ProgressScope(AsyncProgress);
		protected void ThrowIfCancelled() => CancelToken.ThrowIfCancellationRequested();
		protected void ThrowIfCancelled(Int32 Done, Int32 Total) => CancelToken.ThrowIfCancelled(Errors, Done, Total);
		/// <summary>
		/// Does nothing when no sink is attached, as during Run.
		/// </summary>
		protected void Report(String Message, Int32? Percent) { AsyncProgress?.Report(new ProgressInfo(Message, Percent)); }
	}
}
