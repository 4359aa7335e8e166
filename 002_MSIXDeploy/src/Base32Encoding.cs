using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace MSIXDeploy
{
    public static class Base32Encoding
    {
        private const string Alphabet = "0123456789abcdefghjkmnpqrstvwxyz";

        /// <summary>
        /// The PublisherId of a package: the first 8 bytes of the SHA-256 of the UTF-16LE publisher
        /// string, written as 13 base32 characters (the 64 bits padded with one zero bit).
        /// </summary>
        public static string ComputePublisherIdHash(string publisher)
        {
            ulong bits = BinaryPrimitives.ReadUInt64BigEndian(SHA256.HashData(Encoding.Unicode.GetBytes(publisher)));
            StringBuilder publisherId = new StringBuilder();
            for (int shift = 59; shift > -5; shift -= 5)
            {
                ulong index = shift >= 0 ? bits >> shift : bits << -shift;
                publisherId.Append(Alphabet[(int)(index & 31)]);
            }
            return publisherId.ToString();
        }
    }
}
