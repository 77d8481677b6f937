/*
 * Disposing waits three seconds, then clears the Debouncer's IsExecuting flag. Because Dispose is
 * async void, it returns at once and the flag clears later.
 */
using System;
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Infrastructure
{
	public struct DebounceContext : IDisposable
	{
        private readonly Debouncer _debouncer;

        public DebounceContext(Debouncer debouncer)
		{
            _debouncer = debouncer;
        }

        public async void Dispose()
		{
            await Task.Delay(3000);
            _debouncer.IsExecuting = false;
        }
	}
}
