namespace FlipTwelve.Client.Session;

/// <summary>The game server's base address, changeable by the user.</summary>
public interface IServerAddress
{
    Uri Current { get; }

    /// <summary>Takes only an absolute http or https address.</summary>
    bool TrySet(string text);

    void ResetToDefault();
}

/// <summary>Keeps a changed address in a small file in the given folder.</summary>
public sealed class FileServerAddress : IServerAddress
{
    private readonly string _folder;
    private readonly string _path;
    private readonly Uri _default;

    public FileServerAddress(string folder, Uri defaultAddress)
    {
        _folder = folder;
        _path = Path.Combine(folder, "server.txt");
        _default = defaultAddress;
        Current = File.Exists(_path) && Parse(File.ReadAllText(_path)) is { } saved ? saved : defaultAddress;
    }

    public Uri Current { get; private set; }

    public bool TrySet(string text)
    {
        if (Parse(text) is not { } address)
            return false;
        Directory.CreateDirectory(_folder);
        File.WriteAllText(_path, address.ToString());
        Current = address;
        return true;
    }

    public void ResetToDefault()
    {
        File.Delete(_path);
        Current = _default;
    }

    /// <summary>The address always ends with a slash, so relative routes append to it.</summary>
    private static Uri? Parse(string? text) =>
        Uri.TryCreate(text?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? new Uri(uri.ToString().TrimEnd('/') + "/")
            : null;
}
