using FlipTwelve.App.Converters;

namespace FlipTwelve.App;

/// <summary>The application: shared converters, and one window showing the Shell.</summary>
public class App : Application
{
    private readonly IServiceProvider _services;

    /// <summary>The Shell is made with the window, once these resources exist for its pages.</summary>
    public App(IServiceProvider services)
    {
        Resources.Add(nameof(InvertedBool), new InvertedBool());
        Resources.Add(nameof(IsNotNull), new IsNotNull());
        _services = services;
    }

    /// <summary>Logs a failure that the user only sees as a short message.</summary>
    public static void Record(string what, Exception exception) =>
        Console.Error.WriteLine($"FlipTwelve: {what} fehlgeschlagen: {exception}");

    protected override Window CreateWindow(IActivationState? activationState) => new(_services.GetRequiredService<AppShell>());
}
