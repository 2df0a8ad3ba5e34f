/*
 * Contract to encrypt or decrypt strings with a given key and IV, and to read DesModel tokens.
 */
namespace Branebex.Common.DES
{
    public interface IDesAccessor
    {
        string Encrypt(string EncryptString, byte[] Key, byte[] IV);
        string Decrypt(string DecryptString, byte[] Key, byte[] IV);
        string DeDesToken(DesModel desModel);
    }
}
