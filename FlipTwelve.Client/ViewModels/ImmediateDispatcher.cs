using System;

namespace FlipTwelve.Client.ViewModels;

/// <summary>
/// Runs callbacks on the calling thread.
/// </summary>
public sealed class ImmediateDispatcher : IUiDispatcher
{
    public static readonly ImmediateDispatcher Instance = new();

    /// <summary>
    /// Runs the callback inline before Post returns, with no thread switch.
    /// </summary>
    public void Post(Action action) => action();
}
