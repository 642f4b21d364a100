using LorlaNex.Services;

namespace ePOSTerminal.Tests;

/// <summary>A fresh EPOSTERMINAL_DATA folder and the app's LocalDbService on it.</summary>
public sealed class TempDataFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("epos-test-").FullName;
    public LocalDbService Db { get; } = new();

    public TempDataFolder() => Environment.SetEnvironmentVariable("EPOSTERMINAL_DATA", Path);

    public void Dispose()
    {
        SQLite.SQLiteAsyncConnection.ResetPool();
        Environment.SetEnvironmentVariable("EPOSTERMINAL_DATA", null);
        Directory.Delete(Path, true);
    }
}
