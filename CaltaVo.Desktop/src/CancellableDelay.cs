using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Runs an action once a fixed delay has passed, unless the delay is cancelled or started again
/// first.
/// </summary>
internal class CancellableDelay
{
    private readonly int _milliseconds;
    private CancellationTokenSource? _pending;

    public CancellableDelay(int milliseconds)
    {
        _milliseconds = milliseconds;
    }

    public async Task RunAfterDelayAsync(Action action)
    {
        var pending = new CancellationTokenSource();
        Interlocked.Exchange(ref _pending, pending)?.Cancel();
        try
        {
            await Task.Delay(_milliseconds, pending.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        action();
    }

    public void CancelDelay()
    {
        Interlocked.Exchange(ref _pending, null)?.Cancel();
    }
}
