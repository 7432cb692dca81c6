/*
 * Base for token managers: subclasses load and save, while CreateToken makes a GUID as 32 hex
 * digits.
 */
using System;

namespace ObvaBex.Desktop.Tracking;

public abstract class TokenManager : ITokenManager
{
    public abstract string GetToken();
    protected abstract void PersistToken(string token);

    protected string CreateToken()
    {
        return Guid.NewGuid().ToString("N");
    }
} 
