/*
 * Builds an outgoing packet body in memory: each Write overload appends one value through a
 * BinaryWriter to a growing MemoryStream, in call order, and GetStream returns everything written
 * so far.
 */
using System.IO;
using System.Text;

namespace RalnoNor
{
    public sealed class CSendStreamPacket
    {
        private MemoryStream mMem = null;
        private BinaryWriter mOutput = null;

        public CSendStreamPacket()
        {
            this.mMem = new MemoryStream();
            this.mOutput = new BinaryWriter(this.mMem);
        }

        public void Write(bool val)
        {
            this.mOutput.Write(val);
        }

        public void Write(byte val)
        {
            this.mOutput.Write(val);
        }

        public void Write(short val)
        {
            this.mOutput.Write(val);
        }

        public void Write(int val)
        {
            this.mOutput.Write(val);
        }

        public void Write(long val)
        {
            this.mOutput.Write(val);
        }

        public void Write(float val)
        {
            this.mOutput.Write(val);
        }

        public void Write(ushort val)
        {
            this.mOutput.Write(val);
        }

        public void Write(uint val)
        {
            this.mOutput.Write(val);
        }

        public void Write(ulong val)
        {
            this.mOutput.Write(val);
        }

        public void Write(string val)
        {
            // A string is written as an int UTF-8 byte count followed by the bytes, so "héllo"
            // becomes the int 6 followed by six bytes; a null string throws.
            byte[]  utf8Str   = UTF8Encoding.UTF8.GetBytes(val);
            this.mOutput.Write(utf8Str.Length);
            this.mOutput.Write(utf8Str);
        }

        public byte[] GetStream()
        {
            // The writer is flushed before copying and stays open, so later writes extend what the
            // next call returns.
            this.mOutput.Flush();
            return this.mMem.ToArray();
        }
    }
}
