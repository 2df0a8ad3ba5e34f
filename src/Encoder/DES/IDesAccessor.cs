/*
 * Declares the same encryption, decryption and DesModel token contract again, in the Encoder.DES
 * namespace.
 */
using System.Text;

namespace Branebex.Common.Encoder.DES
{
    public interface IDesAccessor
    {
        string Encrypt(string EncryptString, byte[] Key, byte[] IV);
        string Decrypt(string DecryptString, byte[] Key, byte[] IV);
        string DeDesToken(DesModel desModel);
    }
}
