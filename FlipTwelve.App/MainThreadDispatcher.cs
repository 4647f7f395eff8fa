using FlipTwelve.Client.ViewModels;

namespace FlipTwelve.App;

/// <summary>Runs view-model updates on the UI thread.</summary>
public sealed class MainThreadDispatcher : IUiDispatcher
{
    public void Post(Action action) => MainThread.BeginInvokeOnMainThread(action);
}
