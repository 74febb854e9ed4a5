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
}
