namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Runs a search after a quiet spell, latest call wins: a newer call cancels the wait of an older
/// one, and a result that arrives after a newer call started is dropped instead of applied.
/// </summary>
public sealed class LatestWinsDebouncer
{
    private CancellationTokenSource? _current;

    public async Task RunAsync<T>(int delayMs, Func<Task<T>> work, Func<T, Task> apply)
    {
        Cancel();
        var mine = new CancellationTokenSource();
        _current = mine;
        try
        {
            if (delayMs > 0) await Task.Delay(delayMs, mine.Token);
            var result = await work();
            if (!mine.IsCancellationRequested) await apply(result);
        }
        catch (OperationCanceledException) when (mine.IsCancellationRequested)
        {
        }
    }

    /// <summary>Drops whatever call is waiting or running.</summary>
    public void Cancel()
    {
        _current?.Cancel();
        _current = null;
    }
}
