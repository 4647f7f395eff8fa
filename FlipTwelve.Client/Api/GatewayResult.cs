using FlipTwelve.Contracts;

namespace FlipTwelve.Client.Api;

/// <summary>The outcome of a call to the server: success, or an error with a message for the user.</summary>
public class GatewayResult(ErrorResponse? error)
{
    public bool Success => Error is null;

    public ErrorResponse? Error { get; } = error;

    public static GatewayResult Ok() => new(null);

    public static GatewayResult Fail(string message) => new(new ErrorResponse("Gateway", message));
}

public sealed class GatewayResult<T>(T? value, ErrorResponse? error) : GatewayResult(error)
    where T : class
{
    public T? Value { get; } = value;
}
