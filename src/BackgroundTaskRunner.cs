using System;
using System.Threading;
using System.Threading.Tasks;
using fenvivik;
using fenvivik_common.Helpers;

internal sealed partial class BackgroundTaskRunner : ComponentHost
{
    public bool IsFinished;
    private readonly VoidDelegate loadAction;
    private readonly BoolReturnDelegate readyCheck;
    private Task loadTask;
    private CancellationTokenSource cancellationSource;
    public Exception LoadError;
    private bool disposed;

    public BackgroundTaskRunner(VoidDelegate loadAction, BoolReturnDelegate readyCheck = null) : base(false)
    {
        // Sets the global loading flag before the work starts.
        GameBase.BackgroundLoading = true;
        this.loadAction = loadAction;
        this.readyCheck = readyCheck;
        cancellationSource = new CancellationTokenSource();
        // The load begins right away in the constructor and can be cancelled through the token
        // source.
        loadTask = RunAsync(cancellationSource.Token);
    }

    /// <summary>
    /// Runs the load on a pool thread, then waits for the ready check; a failure is kept in
    /// LoadError. The loading flag is cleared either way.
    /// </summary>
    private async Task RunAsync(CancellationToken token)
    {
        try
        {
            await Task.Run(() => loadAction(), token);
            while (readyCheck != null && !readyCheck() && !token.IsCancellationRequested)
                await Task.Delay(10, token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            LoadError = e;
        }
        finally
        {
            IsFinished = true;
            GameBase.BackgroundLoading = false;
        }
    }
}
