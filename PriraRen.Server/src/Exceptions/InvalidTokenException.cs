namespace PriraRen.Server.Exceptions;

/// <summary>
/// A refresh or access token that is unknown, revoked or not signed by this server; ExceptionFilter
/// answers it with 410.
/// </summary>
public class InvalidTokenException : Exception
{
    public InvalidTokenException(string message) : base(message)
    {
    }
}
