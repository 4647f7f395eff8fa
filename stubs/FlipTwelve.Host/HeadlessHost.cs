// Stand-in for the phone/desktop platform, which MAUI lacks on Linux: it starts the real app
// (MauiProgram.CreateMauiApp) with a UI thread of its own and a window handler that does nothing
// but carry the MauiContext, and shows the current page as text. Interactive elements are
// numbered; Tap and Type act on the numbers of the last screen shown.
using System.Text;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using FlipTwelve.App;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;

namespace FlipTwelve.Host;

public sealed class HeadlessHost
{
    private readonly HostDispatcher _ui;
    private readonly List<Action<string?>> _targets = [];
    private Window _window = null!;
    private ICommand? _lastCommand;

    private HeadlessHost(HostDispatcher ui) => _ui = ui;

    public MauiApp MauiApp { get; private set; } = null!;

    public static HeadlessHost Start()
    {
        var ui = new HostDispatcher();
        DispatcherProvider.SetCurrent(ui);
        var host = new HeadlessHost(ui) { MauiApp = MauiProgram.CreateMauiApp() };
        ui.Run(() =>
        {
            var context = new MauiContext(host.MauiApp.Services);
            var app = (Application)host.MauiApp.Services.GetRequiredService<IApplication>();
            Application.Current = app;
            host._window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
            host._window.Handler = new HostHandler(context);
            ((IWindow)host._window).Created();
            ((IWindow)host._window).Activated();
            return true;
        });
        return host;
    }

    /// <summary>The current page as text, interactive elements numbered from 1.</summary>
    public string Show() => _ui.Run(() =>
    {
        _targets.Clear();
        var page = Shell.Current?.CurrentPage ?? _window.Page;
        var text = new StringBuilder($"== {page?.Title} ({page?.GetType().Name}) ==\n");
        Walk((page as ContentPage)?.Content, text, 0);
        return text.ToString();
    });

    public void Tap(int number) => _ui.Run(() => { _targets[number - 1](null); return true; });

    public void Type(int number, string text) => _ui.Run(() => { _targets[number - 1](text); return true; });

    /// <summary>Waits until the app has been quiet for a moment, then shows the page.</summary>
    public string Settle()
    {
        var quiet = 0;
        while (quiet < 4)
        {
            var before = _ui.Dispatched;
            Thread.Sleep(100);
            quiet = before == _ui.Dispatched && _lastCommand is not IAsyncRelayCommand { IsRunning: true } ? quiet + 1 : 0;
        }
        return Show();
    }

    private void Walk(IView? view, StringBuilder text, int depth)
    {
        if (view is not VisualElement { IsVisible: true } element)
            return;
        var indent = new string(' ', depth * 2);
        var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        if (tap is not null)
            text.Append(indent).AppendLine($"[{Target(_ => Run(tap.Command, tap.CommandParameter))}] antippen:");
        switch (element)
        {
            case Label { Text.Length: > 0 } label:
                text.Append(indent).AppendLine(label.Text);
                break;
            case Entry entry:
                text.Append(indent).AppendLine($"[{Target(value => entry.Text = value ?? entry.Text)}] Eingabe ({entry.Placeholder}): {entry.Text}");
                break;
            case Button button:
                text.Append(indent).AppendLine($"[{Target(_ => Run(button.IsEnabled ? button.Command : null, button.CommandParameter))}] <{button.Text}>"
                    + (button.IsEnabled ? string.Empty : " (gesperrt)"));
                break;
            case Image image:
                text.Append(indent).AppendLine($"Bild {(image.Source as FileImageSource)?.File}");
                break;
            case ActivityIndicator { IsRunning: true }:
                text.Append(indent).AppendLine("(lädt …)");
                break;
            case ItemsView items when items.ItemTemplate is { } template:
                foreach (var item in items.ItemsSource ?? Array.Empty<object>())
                {
                    var content = (View)template.CreateContent();
                    content.BindingContext = item;
                    content.Parent = items;
                    Walk(content, text, depth + 1);
                }
                break;
            case Layout layout:
                foreach (var child in layout.Children)
                    Walk(child, text, depth + 1);
                break;
            case ScrollView scroll:
                Walk(scroll.Content, text, depth);
                break;
            case Border border:
                Walk(border.Content, text, depth);
                break;
            case ContentView content:
                Walk(content.Content, text, depth);
                break;
        }
    }

    private int Target(Action<string?> action)
    {
        _targets.Add(action);
        return _targets.Count;
    }

    private void Run(ICommand? command, object? parameter)
    {
        _lastCommand = command;
        if (command?.CanExecute(parameter) == true)
            command.Execute(parameter);
    }

    /// <summary>The window's handler: no platform view, only the MauiContext that Shell and DI need.</summary>
    private sealed class HostHandler(IMauiContext context) : IElementHandler
    {
        /// <summary>
        /// Here PlatformView is always null and UpdateValue, Invoke and DisconnectHandler do
        /// nothing, unlike MAUI's handlers, which create a native view and map property changes
        /// onto it.
        /// </summary>
        public object? PlatformView => null;

        public IElement? VirtualView { get; private set; }

        public IMauiContext? MauiContext => context;

        /// <summary>
        /// The passed context is ignored and MauiContext keeps the constructor's, whereas MAUI's
        /// ElementHandler stores the context it is given.
        /// </summary>
        public void SetMauiContext(IMauiContext mauiContext)
        {
        }

        /// <summary>
        /// Only the view is recorded; MAUI's handlers also connect it and push every mapped
        /// property to the native view.
        /// </summary>
        public void SetVirtualView(IElement view) => VirtualView = view;

        public void UpdateValue(string property)
        {
        }

        public void Invoke(string command, object? args = null)
        {
        }

        public void DisconnectHandler()
        {
        }
    }
}
