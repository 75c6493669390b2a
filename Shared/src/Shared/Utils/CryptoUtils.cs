/*
 * Transforms data with XOR: each data byte is XORed with every key byte in turn, which gives the
 * same result as one XOR with the fold of all key bytes. XOR is order-independent, so the reversed
 * key used by both Decrypt overloads gives the same transform, and applying it twice returns the
 * input.
 */
using System.Linq;

namespace Shared.Utils
{
    public class CryptoUtils
    {
        private static object _locker = new object();
        private static byte[] _encryptionKey;
        private static byte[] _encryptionKeyReverse = null;

        static CryptoUtils()
        {
            _encryptionKey = new byte[] 
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

            // Decrypt(byte[]) uses this reversed copy, so it computes the same fold as the forward
            // key.
            _encryptionKeyReverse = _encryptionKey.Reverse().ToArray();
        }

        public static byte[] Encrypt(byte[] data)
        {
            // C# lock is reentrant, so the nested Encrypt call taking the same lock on the same
            // thread does not block.
            lock (_locker)
                return Encrypt(data, _encryptionKey);
        }

        public static byte[] Decrypt(byte[] data)
        {
            lock (_locker)
                return Encrypt(data, _encryptionKeyReverse);
        }

        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            lock (_locker)
            {
                var result = new byte[data.Length];

                for (var i = 0; i < data.Length; i++)
                {
                    var b = data[i];

                    // Example: key {0x0F, 0xF0} folds to 0xFF, so data byte 0x12 becomes 0xED, and
                    // 0xED becomes 0x12 again.
                    foreach (var x in key)
                        b ^= x;

                    result[i] = b;
                }

                return result;
            }
        }

        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            lock (_locker)
                return Encrypt(data, key.Reverse().ToArray());
        }
    }
}
