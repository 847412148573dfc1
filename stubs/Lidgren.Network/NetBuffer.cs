// Stand-in for Lidgren.Network's NetBuffer: written from Pellarel's callers. Values are stored
// little-endian and whole bytes at a time; Position and LengthBits are counted in bits.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Text;

namespace Lidgren.Network
{
    /// <summary>
    /// <para>
    /// Growing byte buffer that is written at its end and read from its start.
    /// </para>
    /// </summary>
    public class NetBuffer
    {
        private byte[] data = new byte[32];
        private int length;
        private int position;

        /// <summary>
        /// <para>
        /// Read position in bits.
        /// </para>
        /// </summary>
        public int Position
        {
            get { return position * 8; }
        }

        /// <summary>
        /// <para>
        /// Length of the written data in bits.
        /// </para>
        /// </summary>
        public int LengthBits
        {
            get { return length * 8; }
        }

        /// <summary>
        /// <para>
        /// Empties the buffer and moves the read position to its start.
        /// </para>
        /// </summary>
        public void Reset()
        {
            length = 0;
            position = 0;
        }

        public void Write(byte value) { Append(1)[0] = value; }
        public void Write(short value) { BinaryPrimitives.WriteInt16LittleEndian(Append(2), value); }
        public void Write(ushort value) { BinaryPrimitives.WriteUInt16LittleEndian(Append(2), value); }
        public void Write(int value) { BinaryPrimitives.WriteInt32LittleEndian(Append(4), value); }
        public void Write(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(Append(4), value); }
        public void Write(long value) { BinaryPrimitives.WriteInt64LittleEndian(Append(8), value); }
        public void Write(float value) { BinaryPrimitives.WriteSingleLittleEndian(Append(4), value); }
        public void Write(double value) { BinaryPrimitives.WriteDoubleLittleEndian(Append(8), value); }

        /// <summary>
        /// <para>
        /// Writes the UTF-8 bytes of the string after their count.
        /// </para>
        /// </summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            Write(bytes, 0, bytes.Length);
        }

        internal void Write(byte[] bytes, int offset, int count)
        {
            bytes.AsSpan(offset, count).CopyTo(Append(count));
        }

        internal void Write(IPEndPoint endPoint)
        {
            byte[] address = endPoint.Address.GetAddressBytes();
            Write((byte)address.Length);
            Write(address, 0, address.Length);
            Write((ushort)endPoint.Port);
        }

        public byte ReadByte() { return Take(1)[0]; }
        public short ReadInt16() { return BinaryPrimitives.ReadInt16LittleEndian(Take(2)); }
        public ushort ReadUInt16() { return BinaryPrimitives.ReadUInt16LittleEndian(Take(2)); }
        public int ReadInt32() { return BinaryPrimitives.ReadInt32LittleEndian(Take(4)); }
        public uint ReadUInt32() { return BinaryPrimitives.ReadUInt32LittleEndian(Take(4)); }
        public long ReadInt64() { return BinaryPrimitives.ReadInt64LittleEndian(Take(8)); }
        public float ReadFloat() { return BinaryPrimitives.ReadSingleLittleEndian(Take(4)); }
        public float ReadSingle() { return ReadFloat(); }
        public double ReadDouble() { return BinaryPrimitives.ReadDoubleLittleEndian(Take(8)); }

        public string ReadString()
        {
            return Encoding.UTF8.GetString(Take(ReadInt32()));
        }

        public IPEndPoint ReadIPEndPoint()
        {
            IPAddress address = new IPAddress(Take(ReadByte()));
            return new IPEndPoint(address, ReadUInt16());
        }

        internal byte[] ToArray()
        {
            return data.AsSpan(0, length).ToArray();
        }

        private Span<byte> Append(int count)
        {
            if (length + count > data.Length)
                Array.Resize(ref data, Math.Max(data.Length * 2, length + count));

            length += count;
            return data.AsSpan(length - count, count);
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || position + count > length)
                throw new InvalidOperationException("Cannot read " + count + " bytes at byte " + position + " of " + length);

            position += count;
            return data.AsSpan(position - count, count);
        }
    }
}
