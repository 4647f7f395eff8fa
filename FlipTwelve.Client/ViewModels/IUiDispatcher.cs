namespace FlipTwelve.Client.ViewModels;

/// <summary>Runs a callback where the view models may change bound state (the UI thread).</summary>
public interface IUiDispatcher
{
    void Post(Action action);
}
