namespace PriraRen.Server.Exceptions;

/// <summary>
/// An expected error whose message is meant for the user; ExceptionFilter answers it with 400 and a
/// ClientExceptionDto instead of logging it.
/// </summary>
public class ClientException : Exception
{
    public ClientException(string message) : base(message)
    {
    }

    public ClientException(string message, Exception inner) : base(message, inner)
    {
    }

    public ClientException(string message, string type) : base(message)
    {
        Type = type;
    }

    public string? Type { get; }

    public bool Dismissable { get; } = true;
}
