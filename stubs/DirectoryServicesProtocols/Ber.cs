// Stand-in for System.DirectoryServices.Protocols: the few BER (X.690) encodings its control values need.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.Protocols
{
    internal static class Ber
    {
        public static byte[] Integer(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte) value);
                value >>= 8;
            } while (!(value == 0 && bytes[0] < 0x80) && !(value == -1 && bytes[0] >= 0x80));
            return Tagged(0x02, bytes.ToArray());
        }

        public static byte[] OctetString(byte[] value)
        {
            return Tagged(0x04, value);
        }

        public static byte[] Sequence(params byte[][] items)
        {
            return Tagged(0x30, items.SelectMany(item => item).ToArray());
        }

        private static byte[] Tagged(byte tag, byte[] content)
        {
            var stream = new MemoryStream();
            stream.WriteByte(tag);
            if (content.Length < 0x80)
            {
                stream.WriteByte((byte) content.Length);
            }
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                stream.WriteByte((byte) (0x80 | length.Length));
                stream.Write(length, 0, length.Length);
            }
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        /// <summary>Reads tag-length-value items one after another.</summary>
        public class Reader
        {
            private readonly byte[] data;
            private int position;

            public Reader(byte[] data)
            {
                this.data = data ?? new byte[0];
            }

            /// <summary>Steps into a constructed item (its content is read next).</summary>
            public void Enter(byte tag)
            {
                Header(tag);
            }

            public byte[] Read(byte tag)
            {
                var length = Header(tag);
                var content = new byte[length];
                Array.Copy(data, position, content, 0, length);
                position += length;
                return content;
            }

            public long ReadInteger()
            {
                var content = Read(0x02);
                long value = content.Length > 0 && content[0] >= 0x80 ? -1 : 0;
                foreach (var b in content) value = (value << 8) | b;
                return value;
            }

            private int Header(byte tag)
            {
                if (position >= data.Length || data[position] != tag)
                    throw new LdapException(Novell.Directory.Ldap.LdapException.DECODING_ERROR, "A decoding error occurred.");
                position++;
                int length = data[position++];
                if (length >= 0x80)
                {
                    var count = length & 0x7f;
                    length = 0;
                    for (var i = 0; i < count; i++) length = (length << 8) | data[position++];
                }
                return length;
            }
        }
    }
}
