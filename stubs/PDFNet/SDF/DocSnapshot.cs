// Stands in for pdftron.SDF.DocSnapshot: one saved state of a document (its bytes).
namespace pdftron.SDF;

public class DocSnapshot
{
    private static int _lastHash;

    internal DocSnapshot(byte[] bytes, string password)
    {
        Bytes = bytes;
        Password = password;
        Hash = Interlocked.Increment(ref _lastHash);
    }

    internal byte[] Bytes { get; }
    internal string Password { get; }
    private int Hash { get; }

    /// <summary>
    /// Tells the states apart: each snapshot has its own.
    /// </summary>
    public int GetHash() => Hash;
}
