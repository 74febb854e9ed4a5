/*
 * Reads back the formats SerializationWriter writes, extending BinaryReader with UTF-8 strings.
 * Strings carry a presence byte. Byte arrays, lists and dictionaries carry a count, where a
 * negative count means null. ReadDictionary relies on ReadObject, which picks a reader by type
 * code or builds a bSerializable and lets it read itself.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Reads what SerializationWriter writes: strings carry a presence byte, lists and dictionaries
    /// a count (-1 for null).
    /// </summary>
    public class SerializationReader : BinaryReader
    {
        public SerializationReader(Stream s) : base(s, System.Text.Encoding.UTF8)
        {
        }

        public override string ReadString()
        {
            // A zero byte means null. Any other byte is followed by BinaryReader's length-prefixed
            // string.
            if (ReadByte() == 0)
                return null;
            return base.ReadString();
        }

        public byte[] ReadByteArray()
        {
            int len = ReadInt32();
            // A negative length gives null. ReadBytes returns fewer bytes than asked if the stream
            // ends early.
            if (len < 0) return null;
            return ReadBytes(len);
        }

        public DateTime ReadDateTime()
        {
            // The stored value is a tick count, always taken as UTC.
            return new DateTime(ReadInt64(), DateTimeKind.Utc);
        }

        /// <summary>
        /// The new() constraint lets each item be created empty and then fill itself from the
        /// stream in sequence.
        /// </summary>
        public List<T> ReadBList<T>() where T : bSerializable, new()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                T item = new T();
                item.ReadFromStream(this);
                list.Add(item);
            }
            return list;
        }

        public List<int> ReadInt32List()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            List<int> list = new List<int>(count);
            for (int i = 0; i < count; i++)
                list.Add(ReadInt32());
            return list;
        }

        public Dictionary<K, V> ReadDictionary<K, V>()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            Dictionary<K, V> d = new Dictionary<K, V>(count);
            for (int i = 0; i < count; i++)
            {
                // Keys and values alternate in the stream. A repeated key keeps its last value, so
                // the dictionary can end up with fewer than count entries.
                K key = (K)ReadObject(typeof(K));
                d[key] = (V)ReadObject(typeof(V));
            }
            return d;
        }

        public object ReadObject(Type t)
        {
            // Only these type codes have readers here. Others, such as UInt32, Char or Decimal,
            // reach the throw below unless the type is bSerializable.
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return ReadBoolean();
                case TypeCode.Byte: return ReadByte();
                case TypeCode.Int16: return ReadInt16();
                case TypeCode.UInt16: return ReadUInt16();
                case TypeCode.Int32: return ReadInt32();
                case TypeCode.Int64: return ReadInt64();
                case TypeCode.Single: return ReadSingle();
                case TypeCode.Double: return ReadDouble();
                case TypeCode.String: return ReadString();
                case TypeCode.DateTime: return ReadDateTime();
            }
            if (typeof(bSerializable).IsAssignableFrom(t))
            {
                // Passing true lets a non-public parameterless constructor be used.
                bSerializable o = (bSerializable)Activator.CreateInstance(t, true);
                o.ReadFromStream(this);
                return o;
            }
            throw new NotSupportedException(t.FullName);
        }
    }
}
