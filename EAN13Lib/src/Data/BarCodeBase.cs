using System;
using System.Xml.Serialization;
using Shared.Utils;

namespace EAN13Lib.Data
{
    /// <summary>
    /// Базовый класс для штрихкода
    /// </summary>
    public abstract class BarCodeBase
    {
        public abstract string GetData();

        private static object __locker = new object();

        /// <summary>
        /// Получить хэш фамилии
        /// </summary>
        /// <param name="str">Фамилия</param>
        protected string getLastNameHash(string str)
        {
            return GetLastNameHash(str);
        }

        /// <summary>
        /// Получить хэш (Имя + Отчество)
        /// </summary>
        /// <param name="str">Имя + Отчество</param>
        protected string getHashMiddleNameHash(string str)
        {
            return GetHashMiddleNameHash(str);
        }

        /// <summary>
        /// Получить хэш фамилии
        /// </summary>
        /// <param name="str">Фамилия</param>
        public static string GetLastNameHash(string str)
        {
            return getHash(str, 7);
        }

        /// <summary>
        /// Получить хэш (Имя + Отчество)
        /// </summary>
        /// <param name="str">Имя + Отчество</param>
        public static string GetHashMiddleNameHash(string str)
        {
            return getHash(str, 8);
        }

        /// <summary>
        /// Reduces the BKDR hash modulo 10^len and left-pads it with zeros, so the result is always
        /// exactly len digits. For example, len 7 keeps the low 7 decimal digits.
        /// </summary>
        private static string getHash(string str, byte len)
        {
            // The lock serializes every hash call across all instances.
            lock (__locker)
            {
                uint d = (uint)Math.Pow(10, len);
                // str must not be null, because Length is read before hashing.
                var res = HashMethods.BKDRHash(str, (uint)str.Length);
                var hash = (res % d).ToString();
                return hash.PadLeft(len, '0');
            }
        }
    }
}
