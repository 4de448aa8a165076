/*
 * Declares lookups that return a key by string identifier or numeric device ID, and a password by
 * device ID.
 */
namespace WelvoVia.Encryption 
{
    public interface IKeyProvider
    {
        byte[] GetKey(string deviceIdentifier);
        byte[] GetKey(uint deviceID);
        string GetPassword(uint deviceID);
    }
}
