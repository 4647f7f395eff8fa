using FlipTwelve.Client.Api;
using FlipTwelve.Client.Session;

namespace FlipTwelve.Tests;

/// <summary>One test per job, through the real app under the host stand-in, against the stand-in server.</summary>
[Collection(nameof(ServerFixture))]
public class AppJobTests(ServerFixture server)
{
    [Fact]
    public void Job01_create_a_game()
    {
        var app = AppDriver.Start(server.Address);
        var code = ServerFixture.Code();

        var screen = app.Enter("  Anna ", $" {code} ");

        Assert.Contains("Anna", screen);
        Assert.Contains("(du)", screen);
        Assert.Contains("Gastgeber", screen);
        Assert.Contains("<Spiel starten> (gesperrt)", screen);
    }

    [Fact]
    public async Task Job05_resume_a_saved_seat_or_drop_it_quietly()
    {
        var code = ServerFixture.Code();
        var (_, bea, _) = server.Client();
        await bea.CreateGameAsync(code, "Bea");
        var (_, anna, _) = server.Client();
        await anna.JoinGameAsync(code, "Anna");

        var app = AppDriver.Start(server.Address, folder => new FileSessionStore(folder).Save(anna.Session!, server.Address));
        app.Until("Code: " + code, "Bea", "Anna", "(du)", "Warte auf den Gastgeber");

        var lost = anna.Session! with { Token = "vergessen" };
        var restarted = AppDriver.Start(server.Address, folder => new FileSessionStore(folder).Save(lost, server.Address));
        var screen = restarted.Until("Dein Name");
        Assert.DoesNotContain("Code:", screen);
        Assert.Null(new FileSessionStore(restarted.Folder).Load(server.Address));
    }
}
