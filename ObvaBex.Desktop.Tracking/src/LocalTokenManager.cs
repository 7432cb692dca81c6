/*
 * Supplies a per-installation token kept in a hidden file in the roaming folder: the stored text
 * is returned if the file exists, otherwise a new token is created and written there.
 */
using System.IO;
using ObvaBex.Desktop.Extensions;

namespace ObvaBex.Desktop.Tracking;

public class LocalTokenManager : TokenManager
{
    private readonly string _obvaBexTokenPath = Constants.PathToRoamingFolder + ".localToken";

    public override string GetToken()
    {
        string token = null;

        try
        {
            if (File.Exists(_obvaBexTokenPath))
            {
                token = File.ReadAllText(_obvaBexTokenPath);
            }
            else
            {
                token = CreateToken();

                PersistToken(token);
            }
        }
        catch
        {
            // A read failure leaves token null, so a fresh token is returned without being saved,
            // and a later call may return a different value.
            if (token == null)
            {
                token = CreateToken();
            }
        }

        return token;
    }

    protected override void PersistToken(string token)
    {
        try
        {
            Directory.CreateDirectory(Constants.PathToRoamingFolder);
            File.WriteAllText(_obvaBexTokenPath, token);
            File.SetAttributes(_obvaBexTokenPath, FileAttributes.Hidden);
        }
        catch
        {
            // Directory is not accessible, when the app ist started the first time, this does not matter.
        }
    }
} 
