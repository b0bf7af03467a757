/*
 * Reads values back from a byte array with a forward-only cursor, in the layout the writer
 * produces. Fixed-width numbers go through BitConverter in host byte order, text is two-byte
 * characters ending in a byte 3, and flags are one byte each. Each read moves the cursor by the
 * bytes it consumed. None of them checks the remaining length first, so reading past the end
 * throws from the array access or from BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelleLia.CubeBrowser.Package {
    public class ByteReader {
        private byte[] byteList;
        private int index;
        private byte[] input;

        public bool CanRead { get { return (index < byteList.Length); } }

        public ByteReader(byte[] byteList) {
            this.byteList = byteList;
            this.index = 0;
        }

        public byte ReadByte() {
            index++;
            return byteList[index - 1];
        }

        public byte[] ReadBytes(int length) {
            var values = new byte[length];
            for (int i = 0; i < length; i++) {
                values[i] = byteList[index + i];
            }
            index += length;
            return values;
        }

        public byte[] ReadToEnd() {
            var length = byteList.Length - index;
            var values = new byte[length];
            for (int i = 0; i < length; i++) {
                values[i] = byteList[index + i];
            }
            index += length;
            return values;
        }

        /// <summary>
        /// Returns 0 at the end instead of throwing, so loops that run while a marker byte comes
        /// next stop when the data runs out.
        /// </summary>
        public byte PeekByte() {
            if (index >= byteList.Length)
                return 0;
            return byteList[index];
        }

        public bool HasNext() {
            return index < byteList.Length;
        }

        public int ReadInt() {
            index += 4;
            return BitConverter.ToInt32(byteList, index - 4);
        }

        public uint ReadUInt() {
            index += 4;
            return BitConverter.ToUInt32(byteList, index - 4);
        }

        public long ReadLong() {
            index += 8;
            return BitConverter.ToInt64(byteList, index - 8);
        }

        public float ReadFloat() {
            index += 4;
            return BitConverter.ToSingle(byteList, index - 4);
        }

        /// <summary>
        /// Copies two bytes per character until the next pair starts with 3, then skips that
        /// terminator; for example 48 00 69 00 03 gives "Hi" and moves the cursor five bytes.
        /// </summary>
        public string ReadString() {
            List<byte> values = new List<byte>();
            
            while (byteList[index] != 3) {
                values.Add(byteList[index]);
                values.Add(byteList[index + 1]);
                index += 2;
            }
            index++;
            return Encoding.Unicode.GetString(values.ToArray());
        }

        /// <summary>
        /// Any nonzero byte counts as true.
        /// </summary>
        public bool ReadBool() {
            index += 1;
            return BitConverter.ToBoolean(byteList, index - 1);
        }
    }
}
