/*
 * Checks the shared helpers: the DJB string hash and its byte overload, the upper-case MD5 hash of
 * a file or stream, the encrypt and decrypt pair with and without a key, and XML serialisation.
 * Item has public fields and a default constructor, so the XML serialiser can write it and read it
 * back.
 */
using System;
using System.IO;
using System.Text;
using Shared.Utils;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class SharedTests
    {
        public class Item { public string Name; public int Count; }

        [Fact] // document checksums: DJB over code page 1251 bytes; the byte overload agrees with the string one
        public void DjbHashReadsCodePage1251()
        {
            // In each call the second argument is the length of the string.
            Assert.Equal(5381u, HashMethods.DJBHash("", 0));
            Assert.Equal(193485963u, HashMethods.DJBHash("abc", 3));
            Assert.Equal(3901366380u, HashMethods.DJBHash("ИВАНОВ", 6));
            // The Cyrillic text, turned into code page 1251 bytes, hashes to the same value as the
            // string overload.
            Assert.Equal(3901366380u, HashMethods.DJBHash(Encoding.GetEncoding(1251).GetBytes("ИВАНОВ")));
        }

        [Fact]
        public void FileHashIsUpperMd5AndStreamPositionIsKept()
        {
            var file = NewPath();
            File.WriteAllText(file, "abc");
            // The hash is upper-case hex with no separators.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", HashHelper.GetFileHash(file));

            // Position starts at 2, yet the hash is that of all three bytes. So ComputeHash reads
            // from the start, and it puts the position back afterwards.
            var ms = new MemoryStream(Encoding.ASCII.GetBytes("abc")) { Position = 2 };
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", HashHelper.ComputeHash(ms));
            Assert.Equal(2, ms.Position);
        }

        [Fact]
        public void CryptoRoundTrips()
        {
            var data = Encoding.UTF8.GetBytes("данные");
            var key = new byte[] { 1, 2, 4 };
            var enc = CryptoUtils.Encrypt(data, key);
            Assert.NotEqual(data, enc);
            Assert.Equal(data, CryptoUtils.Decrypt(enc, key));
            // The overloads without a key must agree with each other.
            Assert.Equal(data, CryptoUtils.Decrypt(CryptoUtils.Encrypt(data)));
        }

        [Fact]
        public void SerializeRoundTripsAndChecksRoot()
        {
            var xml = SerializeHelper.Serialize(new Item { Name = "Отчёт", Count = 3 });
            var back = SerializeHelper.Deserialize<Item>(xml);
            Assert.Equal("Отчёт", back.Name);
            Assert.Equal(3, back.Count);
            Assert.True(SerializeHelper.CanDeserialize<Item>(xml));
            // A document whose root is not Item is refused.
            Assert.False(SerializeHelper.CanDeserialize<Item>("<Other/>"));
            // A Count that is not a number makes Deserialize throw instead of returning a default.
            Assert.Throws<InvalidOperationException>(() => SerializeHelper.Deserialize<Item>("<Item><Count>x</Count></Item>"));
        }
    }
}
