// Part of the stand-in for the phone/desktop platform: one UI thread that runs everything MAUI
// and the app post to the main thread, in order.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace FlipTwelve.Host;

public sealed class HostDispatcher : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public HostDispatcher()
    {
        _thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine($"UI: {exception}");
                }
            }
        }) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public IDispatcher? GetForCurrentThread() => this;

    /// <summary>How many actions were posted so far; the host waits until this stops rising.</summary>
    public int Dispatched => _dispatched;

    private int _dispatched;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref _dispatched);
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public override void Post(SendOrPostCallback callback, object? state) => Dispatch(() => callback(state));

    /// <summary>Runs the function on the UI thread and waits for it.</summary>
    public T Run<T>(Func<T> function)
    {
        if (!IsDispatchRequired)
            return function();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() =>
        {
            try
            {
                done.SetResult(function());
            }
            catch (Exception exception)
            {
                done.SetException(exception);
            }
        });
        return done.Task.GetAwaiter().GetResult();
    }
}
