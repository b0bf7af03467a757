/*
 * Appends primitive values to a growable byte list in the layout the reader expects, so every
 * field must be written in the same order it will be read. Numbers use BitConverter's host byte
 * order.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace WelleLia.CubeBrowser.Package {
    public class ByteWriter {
        private List<byte> byteList;

        public List<byte> ByteList {
            get { return byteList; }
        }

        public ByteWriter() {
            byteList = new List<byte>();
        }

        /// <summary>
        /// Appends to the caller's own list, so the caller sees every write.
        /// </summary>
        public ByteWriter(List<byte> byteList) {
            this.byteList = byteList;
        }

        public void writeByte(byte b) {
            byteList.Add(b);
        }

        public void writeByte(int no) {
            byteList.Add((byte) no);
        }

        public void writeInt(int no) {
            byteList.AddRange(BitConverter.GetBytes(no));
        }

        public void writeUInt(uint no) {
            byteList.AddRange(BitConverter.GetBytes(no));
        }

        public void writeLong(long no) {
            byteList.AddRange(BitConverter.GetBytes(no));
        }

        public void writeFloat(float no) {
            byteList.AddRange(BitConverter.GetBytes(no));
        }

        /// <summary>
        /// Writes the UTF-16 bytes followed by a single 3, which the reader uses as the end marker.
        /// </summary>
        public void writeString(string str) {
            byteList.AddRange(Encoding.Unicode.GetBytes(str));
            byteList.Add(3);
        }

        public void writeBool(bool value) {
            if (value) writeByte(1);
            else writeByte(0);
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the text and writes the 16-byte digest as hyphen-separated
        /// uppercase hex text of 47 characters, stored as a terminated string.
        /// </summary>
        public void writeMd5(string str) {
            MD5 md5Service = new MD5CryptoServiceProvider();
            byte[] passwordAsBytes = Encoding.Unicode.GetBytes(str);
            byte[] hashedPasswordAgain = md5Service.ComputeHash(passwordAsBytes);
            writeString(BitConverter.ToString(hashedPasswordAgain));
        }

        public byte[] GetBytes() {
            return byteList.ToArray();
        }
    }
}
