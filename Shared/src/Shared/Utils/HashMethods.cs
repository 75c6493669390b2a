/*
 * Provides a set of 32-bit non-cryptographic string hashes, plus one byte-array variant. The
 * string hashes walk the first len characters, turn each character into one byte through the code
 * page 1251 encoding, and fold it into a uint accumulator. Every method runs under one shared
 * static lock, so calls from different threads run one at a time. The string overloads need len to
 * be no larger than str.Length, since str[i] is read up to len - 1. A len of 0 returns the
 * starting value without reading str. The arithmetic relies on uint wraparound.
 */
using System.Text;

namespace Shared.Utils
{
    public static class HashMethods
    {
        private static object __locker = new object();
        private static Encoding __encoding = Encoding.GetEncoding(1251);

        /// <summary>
        /// Encodes the single character with code page 1251 and keeps the first byte; for ASCII
        /// characters this is the character code, e.g. 'a' gives 97.
        /// </summary>
        private static byte getByte(char c)
        {
            return __encoding.GetBytes(new[] { c })[0];
        }

        /// <summary>
        /// RS Hash Function
        /// </summary>
        public static uint RSHash(string str, uint len)
        {
            lock (__locker)
            {
                // The multiplier a changes at every step (a *= b), so equal characters at
                // different positions add different amounts; for "a" with len 1 the result is 0 *
                // 63689 + 97 = 97.
                uint b = 378551;
                uint a = 63689;
                uint hash = 0;
                for (var i = 0; i < len; i++)
                {
                    hash = hash * a + getByte(str[i]);
                    a *= b;
                }
                return hash;
            }
        }

        /// <summary>
        /// JS Hash Function
        /// </summary>
        public static uint JSHash(string str, uint len)
        {
            lock (__locker)
            {
                uint hash = 1315423911;
                for (var i = 0; i < len; i++)
                    hash ^= (((hash << 5) + (getByte(str[i]))) + (hash >> 2));
                return hash;
            }
        }

        /// <summary>
        /// P. J. Weinberger Hash Function
        /// </summary>
        public static uint PJWHash(string str, uint len)
        {
            lock (__locker)
            {
                uint BitsInUnsignedInt = 32;
                // With 32 bits these give ThreeQuarters = 24, OneEighth = 4 and HighBits =
                // 0xF0000000, so each step shifts in four bits and folds any bits that reach the
                // top nibble back down by 24 places before clearing them.
                uint ThreeQuarters = (BitsInUnsignedInt * 3) / 4;
                uint OneEighth = BitsInUnsignedInt / 8;
                uint HighBits = 0xFFFFFFFF << (int)(BitsInUnsignedInt - OneEighth);
                uint hash = 0;
                uint test = 0;
                for (var i = 0; i < len; i++)
                {
                    hash = (hash << (int)OneEighth) + getByte(str[i]);
                    if ((test = hash & HighBits) != 0)
                        hash = (((hash ^ (test >> (int)ThreeQuarters))) & (~HighBits));
                }
                return hash;
            }
        }

        /// <summary>
        /// ELF Hash Function
        /// </summary>
        public static uint ELFHash(string str, uint len)
        {
            lock (__locker)
            {
                uint hash = 0;
                uint x = 0;
                for (var i = 0; i < len; i++)
                {
                    hash = (hash << 4) + getByte(str[i]);
                    // When the top nibble is set it is xored into bits 4-7 and then cleared, which
                    // keeps the hash below 0x10000000 after every step.
                    if ((x = hash & 0xF0000000) != 0)
                    {
                        hash ^= (x >> 24);
                        hash &= ~x;
                    }
                }
                return hash;
            }
        }

        /// <summary>
        /// BKDR Hash Function
        /// </summary>
        public static uint BKDRHash(string str, uint len)
        {
            lock (__locker)
            {
                uint seed = 131313; // 31 131 1313 13131 131313 etc.. 
                uint hash = 0;
                for (var i = 0; i < len; i++)
                {
                    hash = (hash * seed) + getByte(str[i]);
                }
                return hash;
            }
        }

        /// <summary>
        /// SDBM Hash Function
        /// </summary>
        public static uint SDBMHash(string str, uint len)
        {
            lock (__locker)
            {
                uint hash = 0;
                for (var i = 0; i < len; i++)
                {
                    // The two shifts minus hash equal multiplying by 65599 (64 + 65536 - 1) before
                    // the byte is added.
                    hash = getByte(str[i]) + (hash << 6) + (hash << 16) - hash;
                }
                return hash;
            }
        }

        /// <summary>
        /// DJB Hash Function
        /// </summary>
        public static uint DJBHash(string str, uint len)
        {
            lock (__locker)
            {
                uint hash = 5381;
                for (var i = 0; i < len; i++)
                {
                    // (hash << 5) + hash is hash * 33; for "a" this gives 5381 * 33 + 97 = 177670.
                    hash = ((hash << 5) + hash) + getByte(str[i]);
                }
                return hash;
            }
        }

        /// <summary>
        /// DJB Hash Function
        /// </summary>
        public static uint DJBHash(byte[] data)
        {
            // Uses the same recurrence as the string overload but over raw bytes, so there is no
            // code page step and no len argument; a null array throws.
            lock (__locker)
            {
                uint hash = 5381;
                for (var i = 0; i < data.Length; i++)
                {
                    hash = ((hash << 5) + hash) + data[ i ];
                }
                return hash;
            }
        }

        /// <summary>
        /// DEK Hash Function
        /// </summary>
        public static uint DEKHash(string str, uint len)
        {
            lock (__locker)
            {
                // The seed is the length itself, so an empty input returns 0; each step rotates
                // the hash left by 5 bits (5 + 27 = 32) and xors in the next byte.
                uint hash = len;
                for (var i = 0; i < len; i++)
                {
                    hash = ((hash << 5) ^ (hash >> 27)) ^ getByte(str[i]);
                }
                return hash;
            }
        }

        /// <summary>
        /// AP Hash Function
        /// </summary>
        public static uint APHash(string str, uint len)
        {
            lock (__locker)
            {
                var hash = (uint)0;
                for (var i = 0; i < len; i++)
                {
                    // Even and odd positions use different shift pairs, and odd positions invert
                    // the mixed value before it is xored in.
                    if ((i & 1) == 0)
                    {
                        hash ^= ((hash << 7) ^ (getByte(str[i])) ^ (hash >> 3));
                    }
                    else
                    {
                        hash ^= (~((hash << 11) ^ (getByte(str[i])) ^ (hash >> 5)));
                    }
                }
                return hash;
            }
        }

        public static uint LYHash(string str, uint len)
        {
            lock (__locker)
            {
                uint hash = 0;
                for (var i = 0; i < len; i++)
                {
                    hash = 1664525 * hash + getByte(str[i]) + 1013904223;
                }
                return hash;
            }
        }

        public static uint ROT13Hash(string str, uint len)
        {
            lock (__locker)
            {
                uint hash = 0;
                for (var i = 0; i < len; i++)
                {
                    hash += getByte(str[i]);
                    // (hash << 13) | (hash >> 19) rotates the hash left by 13 bits; that rotated
                    // value is subtracted after each byte is added.
                    hash = hash - ((hash << 13) | (hash >> 19));
                }
                return hash;
            }
        }

        public static uint Bob_Faq6_Hash(string str, uint len)
        {
            lock (__locker)
            {
                // The unchecked block keeps the shifts and additions wrapping even when the
                // project compiles with overflow checking turned on.
                unchecked
                {
                    uint hash = (uint)0;
                    for (var i = 0; i < len; i++)
                    {
                        hash += getByte(str[i]);
                        hash += (hash << 10);
                        hash ^= (hash >> 6);
                    }
                    // After the loop, three more shift-add and shift-xor steps mix the bits of the
                    // last bytes across the whole 32-bit value.
                    hash += (hash << 3);
                    hash ^= (hash >> 11);
                    hash += (hash << 15);
                    return hash;
                }
            }
        }
    }
}
