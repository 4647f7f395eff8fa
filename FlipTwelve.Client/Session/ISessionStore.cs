namespace FlipTwelve.Client.Session;

/// <summary>Keeps the last seat, under the server address it was made against.</summary>
public interface ISessionStore
{
    GameSession? Load(Uri server);

    void Save(GameSession session, Uri server);

    void Clear();
}

/// <summary>Keeps the seat in a small JSON file in the given folder.</summary>
public sealed class FileSessionStore(string folder) : ISessionStore
{
    private sealed record Saved(Uri Server, GameSession Session);

    private readonly string _path = Path.Combine(folder, "session.json");

    public GameSession? Load(Uri server)
    {
        if (!File.Exists(_path))
            return null;
        var saved = System.Text.Json.JsonSerializer.Deserialize<Saved>(File.ReadAllText(_path));
        return saved?.Server == server ? saved.Session : null;
    }

    public void Save(GameSession session, Uri server)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(_path, System.Text.Json.JsonSerializer.Serialize(new Saved(server, session)));
    }

    public void Clear() => File.Delete(_path);
}
