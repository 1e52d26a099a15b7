// Stand-in for the networking library (PurrNet): bit packing, packers, delta packers, list packers and type hashes.
using System;
using System.Collections.Generic;
using System.Text;

namespace PurrNet.Packing
{
    // A growing bit buffer with one position for writing and reading.
    public class BitPacker
    {
        byte[] _buffer = new byte[16];

        public int positionInBits { get; private set; }

        // Moves the position on by n bits and returns where it was.
        public int AdvanceBits(int n)
        {
            int old = positionInBits;
            Ensure(old + n);
            positionInBits = old + n;
            return old;
        }

        public void SetBitPosition(int bitPos)
        {
            Ensure(bitPos);
            positionInBits = bitPos;
        }

        // Back to the start, to read what was written.
        public void ResetPosition() => positionInBits = 0;

        public void WriteAt(int bitPos, bool value)
        {
            Ensure(bitPos + 1);
            int mask = 1 << (bitPos & 7);
            _buffer[bitPos >> 3] = (byte)(value ? _buffer[bitPos >> 3] | mask : _buffer[bitPos >> 3] & ~mask);
        }

        public bool ReadAt(int bitPos) => (_buffer[bitPos >> 3] & (1 << (bitPos & 7))) != 0;

        // Writes the low bits of value, lowest first.
        public void WriteBits(ulong value, int bits)
        {
            int start = AdvanceBits(bits);
            for (int i = 0; i < bits; i++)
                WriteAt(start + i, ((value >> i) & 1) != 0);
        }

        public ulong ReadBits(int bits)
        {
            if (positionInBits + bits > _buffer.Length * 8)
                throw new InvalidOperationException("Read past the end of the BitPacker");
            ulong value = 0;
            for (int i = 0; i < bits; i++)
                if (ReadAt(positionInBits + i))
                    value |= 1UL << i;
            positionInBits += bits;
            return value;
        }

        void Ensure(int bits)
        {
            int bytes = (bits + 7) >> 3;
            if (bytes > _buffer.Length)
                Array.Resize(ref _buffer, Math.Max(bytes, _buffer.Length * 2));
        }

        // The bits before the position, as 0 and 1.
        public override string ToString()
        {
            var sb = new StringBuilder(positionInBits);
            for (int i = 0; i < positionInBits; i++)
                sb.Append(ReadAt(i) ? '1' : '0');
            return sb.ToString();
        }
    }

    public static class Packer<T>
    {
        public delegate void WriteFunc(BitPacker packer, T value);
        public delegate void ReadFunc(BitPacker packer, ref T value);

        static WriteFunc _writer = (WriteFunc)BuiltInPackers.Writer(typeof(T));
        static ReadFunc _reader = (ReadFunc)BuiltInPackers.Reader(typeof(T));

        public static bool hasPacker => _writer != null && _reader != null;

        public static void RegisterWriter(WriteFunc writer) => _writer = writer;
        public static void RegisterReader(ReadFunc reader) => _reader = reader;

        public static void Write(BitPacker packer, T value) =>
            (_writer ?? throw new InvalidOperationException($"No packer writer for {typeof(T)}"))(packer, value);

        public static void Read(BitPacker packer, ref T value) =>
            (_reader ?? throw new InvalidOperationException($"No packer reader for {typeof(T)}"))(packer, ref value);
    }

    // Default format (int, bool, any packable T): a changed bit, then the value through Packer if changed.
    public static class DeltaPacker<T>
    {
        public delegate bool WriteFunc(BitPacker packer, T oldValue, T newValue);
        public delegate void ReadFunc(BitPacker packer, T oldValue, ref T value);

        static WriteFunc _writer = FlagThenValue;
        static ReadFunc _reader = ReadFlagThenValue;

        public static void RegisterWriter(WriteFunc writer) => _writer = writer;
        public static void RegisterReader(ReadFunc reader) => _reader = reader;

        public static bool Write(BitPacker packer, T oldValue, T newValue) => _writer(packer, oldValue, newValue);
        public static void Read(BitPacker packer, T oldValue, ref T value) => _reader(packer, oldValue, ref value);

        static bool FlagThenValue(BitPacker packer, T oldValue, T newValue)
        {
            bool changed = !EqualityComparer<T>.Default.Equals(oldValue, newValue);
            Packer<bool>.Write(packer, changed);
            if (changed)
                Packer<T>.Write(packer, newValue);
            return changed;
        }

        static void ReadFlagThenValue(BitPacker packer, T oldValue, ref T value)
        {
            bool changed = false;
            Packer<bool>.Read(packer, ref changed);
            if (changed)
                Packer<T>.Read(packer, ref value);
            else
                value = oldValue;
        }
    }

    // The packers that exist before any registration: int as 32 bits, bool as 1 bit.
    static class BuiltInPackers
    {
        internal static object Writer(Type t)
        {
            if (t == typeof(int))
                return new Packer<int>.WriteFunc((p, v) => p.WriteBits((uint)v, 32));
            if (t == typeof(bool))
                return new Packer<bool>.WriteFunc((p, v) => p.WriteBits(v ? 1UL : 0UL, 1));
            return null;
        }

        internal static object Reader(Type t)
        {
            if (t == typeof(int))
                return new Packer<int>.ReadFunc((BitPacker p, ref int v) => v = (int)(uint)p.ReadBits(32));
            if (t == typeof(bool))
                return new Packer<bool>.ReadFunc((BitPacker p, ref bool v) => v = p.ReadBits(1) != 0);
            return null;
        }
    }

    public static class PackCollections
    {
        // Packer for List<T>: the count (-1 for null), then each element through Packer<T>.
        public static void RegisterList<T>()
        {
            Packer<List<T>>.RegisterWriter((packer, list) =>
            {
                Packer<int>.Write(packer, list?.Count ?? -1);
                if (list != null)
                    foreach (var item in list)
                        Packer<T>.Write(packer, item);
            });
            Packer<List<T>>.RegisterReader((BitPacker packer, ref List<T> list) =>
            {
                int count = 0;
                Packer<int>.Read(packer, ref count);
                if (count < 0)
                {
                    list = null;
                    return;
                }
                list = new List<T>(count);
                for (int i = 0; i < count; i++)
                {
                    T item = default;
                    Packer<T>.Read(packer, ref item);
                    list.Add(item);
                }
            });
        }
    }

    // Stable type hashes (FNV-1a of the full type name) and the types found back from them.
    public static class NetworkRegister
    {
        static readonly Dictionary<uint, Type> types = new Dictionary<uint, Type>();

        // Records the type; returns its hash.
        public static uint Hash(RuntimeTypeHandle handle)
        {
            var type = Type.GetTypeFromHandle(handle);
            uint hash = 2166136261;
            foreach (char c in type.FullName ?? type.Name)
                hash = (hash ^ c) * 16777619;
            types[hash] = type;
            return hash;
        }

        public static bool TryGetType(uint hash, out Type type) => types.TryGetValue(hash, out type);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RegisterPackersAttribute : Attribute
    {
        public readonly int order;
        public RegisterPackersAttribute(int order = 0)
        {
            this.order = order;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GeneratedByILAttribute : Attribute { }
}
