namespace Electron;

/// <summary>
/// A message the server writes to the desktop shell over the pipe.
/// </summary>
internal interface IElectronCommand
{
    string Command { get; }
    string Id { get; }
}
