namespace PriraRen.Server.Exceptions;

/// <summary>
/// An archive the program cannot read, answered as a client error (400).
/// </summary>
public class ZipException : ClientException
{
    public ZipException(string message) : base(message)
    {
    }
}
