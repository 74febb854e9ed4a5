/*
 * Writes values in a binary layout with UTF-8 text. A string gets a marker byte first, while
 * arrays, lists and dictionaries get an int count that is -1 for null, and dates are written as
 * UTC ticks. WriteObject chooses the overload from the runtime type, and bSerializable items write
 * themselves back through this same writer, so nested objects share one stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace fenvivik_common.Helpers
{
    public class SerializationWriter : BinaryWriter
    {
        public SerializationWriter(Stream s) : base(s, System.Text.Encoding.UTF8)
        {
        }

        public override void Write(string str)
        {
            // Null becomes the single byte 0; otherwise byte 11 is followed by BinaryWriter's
            // length-prefixed UTF-8 text, so "ab" takes 1 + 1 + 2 bytes.
            if (str == null)
            {
                Write((byte)0);
                return;
            }
            Write((byte)11);
            base.Write(str);
        }

        public void WriteByteArray(byte[] b)
        {
            if (b == null)
            {
                Write(-1);
                return;
            }
            Write(b.Length);
            if (b.Length > 0) base.Write(b);
        }

        public void Write(DateTime dt)
        {
            // Local and unspecified times are converted to UTC first, so the ticks do not depend
            // on the writer's time zone.
            Write(dt.ToUniversalTime().Ticks);
        }

        public void Write<T>(List<T> list) where T : bSerializable
        {
            if (list == null)
            {
                Write(-1);
                return;
            }
            Write(list.Count);
            foreach (T item in list)
                item.WriteToStream(this);
        }

        public void Write(List<int> list)
        {
            if (list == null)
            {
                Write(-1);
                return;
            }
            Write(list.Count);
            foreach (int i in list)
                Write(i);
        }

        public void Write<K, V>(IDictionary<K, V> d)
        {
            if (d == null)
            {
                Write(-1);
                return;
            }
            Write(d.Count);
            foreach (KeyValuePair<K, V> kvp in d)
            {
                // No type tag is written, so the reader must already know K and V; each key and
                // value must be a type WriteObject accepts.
                WriteObject(kvp.Key);
                WriteObject(kvp.Value);
            }
        }

        public void WriteObject(object obj)
        {
            switch (obj)
            {
                case bool v: Write(v); break;
                case byte v: Write(v); break;
                case short v: Write(v); break;
                case ushort v: Write(v); break;
                case int v: Write(v); break;
                case long v: Write(v); break;
                case float v: Write(v); break;
                case double v: Write(v); break;
                case string v: Write(v); break;
                case DateTime v: Write(v); break;
                case bSerializable v: v.WriteToStream(this); break;
                // A null object matches no case and also lands here, with a null message.
                default: throw new NotSupportedException(obj?.GetType().FullName);
            }
        }
    }
}
