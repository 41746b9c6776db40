namespace PriraRen.Server.Exceptions;

/// <summary>
/// A wrong password, answered as a client error (400).
/// </summary>
public class PasswordException : ClientException
{
    private const string WrongPasswordMessage = "Das angegebene Passwort ist nicht korrekt!";

    public PasswordException() : base(WrongPasswordMessage)
    {
    }

    public PasswordException(Exception inner) : base(WrongPasswordMessage, inner)
    {
    }
}
