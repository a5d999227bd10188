/*
 * Provides a cancellation token that is cancelled as soon as a given wait handle is signalled. A
 * background task waits on that handle together with the token's own wait handle, and whichever
 * fires first leads it to cancel the token. Close is the orderly shutdown: it cancels, waits for
 * the task and disposes both objects.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	/// Adapts a cancel wait handle to a cancellation token.
	/// </summary>
	public sealed class CancellationAdapter : IDisposable
	{
		private readonly CancellationTokenSource cts;
		private readonly Task monitorCancel;

		public CancellationAdapter(WaitHandle cancelHandle)
		{
			if (cancelHandle == null)
			{
				throw new ArgumentNullException(nameof(cancelHandle));
			}

			this.cts = new CancellationTokenSource();
			this.monitorCancel = Task.Factory.StartNew(() =>
			{
				WaitHandle[] handles = { this.cts.Token.WaitHandle, cancelHandle };

				WaitHandle.WaitAny(handles);
				this.cts.Cancel();
			});
		}

		public static CancellationAdapter Create(IGetJobHandles getJobHandles)
		{
			if (getJobHandles == null)
			{
				throw new ArgumentNullException(nameof(getJobHandles));
			}

			return new CancellationAdapter(getJobHandles.GetCancelHandle());
		}

		public CancellationToken Token => this.cts.Token;

		public void Close()
		{
			this.cts.Cancel();
			// Waiting makes sure the task has finished with cts before cts is disposed.
			this.monitorCancel.Wait();
			this.DisposeCore();
		}

		void IDisposable.Dispose()
		{
			if (!this.monitorCancel.IsCompleted)
			{
				this.cts.Cancel();
				this.monitorCancel.Wait();
			}

			this.DisposeCore();
		}

		private void DisposeCore()
		{
			DisposableExtensions.DisposeAll(new IDisposable[] { this.cts, this.monitorCancel });
		}
	}
}
