/*
 * Salted PBKDF2 hashing of strings. Hash derives 20 bytes from a random 32-byte salt with 10000
 * iterations and stores them as base64 salt, a '|' separator, then base64 hash. CompareToHash
 * splits that format, re-derives the bytes with the stored salt and compares them one by one.
 */
using System;
using System.Security.Cryptography;

public static class Encryption
{
    public static string Hash(string data)
    {
        int size = 20;
        Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(data, 32) { IterationCount = 10000 };
        byte[] hashed = rfc2898.GetBytes(size);

        return Convert.ToBase64String(rfc2898.Salt) + "|" + Convert.ToBase64String(hashed);
    }

    public static bool CompareToHash(string unhashedData, string storedHash)
    {
        // storedHash must have the '|' separator with a base64 salt before it and a base64 hash
        // after it.
        string[] saltedHash = storedHash.Split('|');
        byte[] salt = Convert.FromBase64String(saltedHash[0]);
        byte[] hash = Convert.FromBase64String(saltedHash[1]);

        byte[] newHash = new Rfc2898DeriveBytes(unhashedData, salt, 10000).GetBytes(20);

        if (newHash.Length != hash.Length)
        {
            return false;
        }

        for (int v = 0; v < newHash.Length; ++v)
        {
            if (newHash[v] != hash[v])
            {
                return false;
            }
        }

        return true;
    }
}
