/*
 * Cancels a token source only when it is non-null and not already cancelled, so callers can invoke
 * it repeatedly or before any source exists.
 */
using System.Threading;

namespace NodeV2.ViewModels.Infrastructure
{
	public static class CancellationTokenExtensions
	{
	    public static void TryCancel(this CancellationTokenSource tokenSource)
	    {
	        if (tokenSource != null && !tokenSource.IsCancellationRequested)
	        {
	            tokenSource.Cancel();
	        }
	    }

	}
}
