using System.Text.RegularExpressions;
using FlipTwelve.Client.Api;
using FlipTwelve.Client.Session;
using FlipTwelve.Host;
using Microsoft.Extensions.DependencyInjection;

namespace FlipTwelve.Tests;

/// <summary>The real app under the host stand-in, with a data folder of its own, pointed at the test server.</summary>
public sealed class AppDriver
{
    private static readonly object Gate = new();
    private static AppDriver? _current;

    private AppDriver(HeadlessHost host, string folder) => (Host, Folder) = (host, folder);

    public HeadlessHost Host { get; }

    /// <summary>The app's data folder, where it keeps the server address and the saved seat.</summary>
    public string Folder { get; }

    public IGameGateway Gateway => Host.MauiApp.Services.GetRequiredService<IGameGateway>();

    /// <summary>Starts a fresh app; <paramref name="prepare"/> may first leave a saved seat or address in its folder.</summary>
    public static AppDriver Start(Uri server, Action<string>? prepare = null)
    {
        var data = ServerFixture.NewFolder();
        var folder = Path.Combine(data, "FlipTwelve");
        new FileServerAddress(folder, server).TrySet(server.ToString());
        prepare?.Invoke(folder);
        lock (Gate)
        {
            // One app at a time: the one before stops hearing the server, so it cannot steer Shell.Current.
            _current?.Gateway.DisconnectAsync().Wait();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            return _current = new AppDriver(HeadlessHost.Start(), folder);
        }
    }

    /// <summary>Waits until the page shows every text, and returns it.</summary>
    public string Until(params string[] texts)
    {
        var screen = string.Empty;
        for (var i = 0; i < 100; i++)
        {
            screen = Host.Show();
            if (texts.All(screen.Contains) && !screen.Contains("(lädt"))
                return screen;
            Thread.Sleep(100);
        }
        throw new Xunit.Sdk.XunitException($"Not shown: {string.Join(" | ", texts)}\n{screen}");
    }

    /// <summary>Taps the numbered element on the first line that holds the text.</summary>
    public void Tap(string text) => Host.Tap(Number(Until(text), text));

    public void Type(string placeholder, string text) => Host.Type(Number(Until(placeholder), placeholder), text);

    /// <summary>The tap areas of the game table: opponents' slots, draw pile, discard pile, then my twelve slots.</summary>
    public List<int> TapAreas() =>
        Regex.Matches(Host.Show(), @"\[(\d+)\] antippen:").Select(match => int.Parse(match.Groups[1].Value)).ToList();

    public void TapSlot(int index) => Host.Tap(TapAreas()[^(12 - index)]);

    public void TapDrawPile() => Host.Tap(TapAreas()[^14]);

    public void TapDiscardPile() => Host.Tap(TapAreas()[^13]);

    /// <summary>The image shown under a tap area.</summary>
    public string ImageAt(int tapArea)
    {
        var lines = Host.Show().Split('\n');
        return lines[Array.FindIndex(lines, line => line.Contains($"[{tapArea}] antippen:")) + 1].Trim();
    }

    public static void Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    /// <summary>Types name and code into the lobby and creates or joins.</summary>
    public string Enter(string name, string code, bool create = true)
    {
        Type("Dein Name", name);
        Type("Secret Code", code);
        Tap(create ? "Neue Partie eröffnen" : "Partie beitreten");
        return Until("Code: " + code);
    }

    private static int Number(string screen, string text) =>
        int.Parse(screen.Split('\n').Select(line => Regex.Match(line, @"\[(\d+)\].*" + Regex.Escape(text))).First(match => match.Success).Groups[1].Value);
}
