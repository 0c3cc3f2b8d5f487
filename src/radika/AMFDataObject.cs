/*
 * Encodes and decodes typed values in a simple marker-prefixed binary format: each value is one
 * type marker byte followed by its payload, with numbers and lengths in big-endian order. Decoding
 * starts in ReadAMFDataObject, which reads a marker, asks CreateDataObject for an empty instance
 * of that type and lets the instance's Read consume the payload. Read never consumes the marker,
 * while Write always emits it, so a written value is read back by reading its marker first.
 * AMFObject nests this same dispatch for each property, and AMFECMAArray reuses that property
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Linq;


namespace radika
{

    public abstract class AMFDataObject
    {
        /// <summary>
        /// Marker byte values as they appear on the wire; CreateDataObject has no case for
        /// undefined, so that marker decodes as null.
        /// </summary>
        public enum AMFDataType : byte
        {
            DOUBLE = 0x0, BOOLEAN = 0x01, STRING = 0x02, OBJECT = 0x03, NULL = 0x05, undefined = 0x06, ECMAArray = 0x8
        }

        public abstract AMFDataType DataType { get; }
        public abstract void Write(Stream outStream);
        public abstract void Read(Stream inStream);
        public abstract object Data { get; set; }
        public abstract override string ToString();

        /// <summary>
        /// The type match is exact, so only double, string, bool and int get typed wrappers; int is
        /// widened to a double, and anything else, for example a long or a float, becomes a string
        /// through ToString. A null reference becomes AMFNull.
        /// </summary>
        public static AMFDataObject CreateDataHObject(object o)
        {
            if (o == null)
            {
                return new AMFNull();
            }
            Type vtype = o.GetType();
            if (vtype == typeof(double))
            {
                return new AMFDouble((double)o);
            }
            if (vtype == typeof(string))
            {
                return new AMFString((string)o);
            }
            if (vtype == typeof(bool))
            {
                return new AMFBoolean((bool)o);
            }
            if (vtype == typeof(int))
            {
                return new AMFDouble((int)o + 0);
            }
            return new AMFString(o.ToString());
        }

        /// <summary>
        /// Only the given segment of the buffer is read; values are decoded until the segment ends.
        /// </summary>
        public static List<AMFDataObject> ReadAMFDataObject(byte[] buffer, int offset, int length)
        {
            return ReadAMFDataObject(new MemoryStream(buffer, offset, length));
        }
        public static List<AMFDataObject> ReadAMFDataObject(MemoryStream packetStream)
        {
            List<AMFDataObject> lstItem = new List<AMFDataObject>();
            // Reads marker and value pairs until the stream position reaches its length.
            while (packetStream.Length > packetStream.Position)
            {
                AMFDataType type = (AMFDataType)(byte)packetStream.ReadByte();
                AMFDataObject vAMFObj = CreateDataObject(type);
                // An unknown marker adds a null entry and stops parsing, so a trailing null tells
                // the caller that the remaining bytes were left unread.
                if (vAMFObj == null)
                {
                    lstItem.Add(null);
                    return lstItem;
                }
                vAMFObj.Read(packetStream);
                lstItem.Add(vAMFObj);
            }
            return lstItem;
        }
        /// <summary>
        /// Returns a default-valued instance that is ready for Read; any marker without a case,
        /// including undefined, yields null.
        /// </summary>
        public static AMFDataObject CreateDataObject(AMFDataType type)
        {
            switch (type)
            {
                case AMFDataType.DOUBLE: return new AMFDouble(0);
                case AMFDataType.NULL: return new AMFNull();
                case AMFDataType.OBJECT: return new AMFObject();
                case AMFDataType.BOOLEAN: return new AMFBoolean(false);
                case AMFDataType.ECMAArray: return new AMFECMAArray();
                case AMFDataType.STRING: return new AMFString("");
                default: return null;
            }
        }



    }

    class AMFBoolean : AMFDataObject
    {
        private bool data;

        public override AMFDataType DataType
        {
            get { return AMFDataType.BOOLEAN; }
        }
        public override object Data
        {
            get
            {
                return data;
            }
            set
            {
                // Only a boxed bool is accepted; a value of another type throws
                // InvalidCastException, which is caught and stores false.
                try
                {
                    data = (bool)value;
                }
                catch (InvalidCastException) { data = false; }
            }
        }


        public AMFBoolean(bool svalue)
        {
            data = svalue;
        }
        public override string ToString()
        {
            return string.Format("{0}", data);
        }

        public override void Write(Stream outStream)
        {
            outStream.WriteByte((byte)DataType);
            if (data)
            {
                outStream.WriteByte(0x01);
            }
            else
            {
                outStream.WriteByte(0x00);
            }
        }

        /// <summary>
        /// The marker has already been consumed; any byte other than 0x01 reads as false.
        /// </summary>
        public override void Read(Stream inStream)
        {
            byte v = (byte)inStream.ReadByte();
            if (v == 0x01)
            {
                data = true;
            }
            else
            {
                data = false;
            }
        }

    }
    class AMFDouble : AMFDataObject
    {
        private double data;

        public override AMFDataType DataType
        {
            get { return AMFDataType.DOUBLE; }
        }
        public override object Data
        {
            get
            {
                return data;
            }
            set
            {
                // Unboxing needs an exact double, so a boxed int such as 5 throws
                // InvalidCastException here and stores 0.0.
                try
                {
                    data = (double)value;
                }
                catch (InvalidCastException) { data = 0.0; }
            }
        }

        public override string ToString()
        {
            return data.ToString();
        }

        /// <summary>
        /// The payload is eight bytes of an IEEE 754 double in big-endian order; they are reversed
        /// before BitConverter, which matches a little-endian platform. For example, 3F F0 00 00 00
        /// 00 00 00 decodes to 1.0.
        /// </summary>
        public override void Read(Stream inStream)
        {
            byte[] bytes = new byte[8];
            inStream.Read(bytes, 0, 8);
            data = BitConverter.ToDouble(
                bytes
                .Reverse().ToArray(), 0);
        }

        /// <summary>
        /// The same reversal in the other direction writes the double big-endian after the marker.
        /// </summary>
        public override void Write(Stream outStream)
        {
            outStream.WriteByte((byte)DataType);
            outStream.Write(
                BitConverter.GetBytes(data).Reverse().ToArray(),
                0, 8);
        }



        public AMFDouble(double value)
        {
            data = value;
        }


    }


    class AMFNull : AMFDataObject
    {
        public override AMFDataType DataType
        {
            get { return AMFDataType.NULL; }
        }
        public override object Data
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        public AMFNull()
        {
        }
        public override void Write(Stream outStream)
        {
            outStream.WriteByte((byte)DataType);
        }
        public override string ToString()
        {
            return "AMF_NULL";
        }
        /// <summary>
        /// A null value has no payload, so there is nothing to read after the marker.
        /// </summary>
        public override void Read(Stream inStream)
        {
        }
    }

    class AMFObject : AMFDataObject, IEnumerable<KeyValuePair<string, AMFDataObject>>
    {
        private Dictionary<string, AMFDataObject> members;
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, whereas Read uses the indexer, where a later
        /// key replaces an earlier one.
        /// </summary>
        public void addParameter(string key, AMFDataObject param)
        {
            members.Add(key, param);
        }

        public override AMFDataType DataType
        {
            get { return AMFDataType.OBJECT; }
        }
        public override object Data
        {
            get
            {
                return members;
            }
            set
            {
                members = value as Dictionary<string, AMFDataObject>;
                if (members == null)
                {
                    members = new Dictionary<string, AMFDataObject>();
                }
            }
        }

        /// <summary>
        /// Each pair is followed by a comma, so a single member a holding 1.0 prints as "{a=1,}".
        /// </summary>
        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("{");
            foreach (KeyValuePair<string, AMFDataObject> pair in members)
            {
                buf.Append(string.Format("{0}={1},", pair.Key, pair.Value));
            }
            buf.Append("}");
            return buf.ToString();
        }

        /// <summary>
        /// Reads properties until the three-byte end sequence 00 00 09. Each property is a two-byte
        /// big-endian key length, the UTF-8 key, then a marker and its value.
        /// </summary>
        public override void Read(Stream inStream)
        {
            byte[] buf = new byte[1024];
            while (true)
            {
                int val = 0;
                val |= (inStream.ReadByte() << 16);
                val |= (inStream.ReadByte() << 8);
                val |= (inStream.ReadByte());
                // Peeks three bytes for the end sequence; if they are not that sequence, the
                // position is stepped back so the same bytes are read again as the key length.
                // This needs a seekable stream.
                if (val == 0x000009)
                {
                    break;
                }
                inStream.Position -= 3;
                int nsize = 0;
                nsize |= ((inStream.ReadByte() & 0xff) << 8);
                nsize |= (inStream.ReadByte() & 0xff);
                // The key length is clamped to the bytes left in the stream, and the buffer grows
                // past its initial 1024 bytes when a key is longer.
                long remaining = inStream.Length - inStream.Position;
                if (nsize > remaining)
                {
                    nsize = (int)Math.Max(0, remaining);
                }
                if (nsize > buf.Length)
                {
                    buf = new byte[nsize];
                }
                int readSize = inStream.Read(buf, 0, nsize);
                string key = Encoding.UTF8.GetString(buf, 0, readSize);
                AMFDataType type = (AMFDataType)(byte)inStream.ReadByte();
                AMFDataObject o = AMFDataObject.CreateDataObject(type);
                // An unknown value marker stores null under the key and ends the object without
                // reading its end sequence.
                if (o == null)
                {
                    members[key] = null;
                    break;
                }
                o.Read(inStream);
                members[key] = o;
            }
        }
        /// <summary>
        /// The key length is the key's char count, and each char is written as its low byte only.
        /// The properties are followed by the end sequence that Read looks for.
        /// </summary>
        public override void Write(Stream outStream)
        {
            outStream.WriteByte((byte)DataType);
            foreach (KeyValuePair<string, AMFDataObject> pair in members)
            {
                int nsize = pair.Key.Length;
                outStream.WriteByte((byte)(nsize >> 8));
                outStream.WriteByte((byte)(nsize));
                char[] cary = pair.Key.ToCharArray();
                foreach (char c in cary)
                {
                    outStream.WriteByte((byte)c);
                }
                pair.Value.Write(outStream);
            }
            outStream.WriteByte(0);
            outStream.WriteByte(0);
            outStream.WriteByte(0x09);

        }

        public AMFObject()
        {
            members = new Dictionary<string, AMFDataObject>();
        }


        public IEnumerator<KeyValuePair<string, AMFDataObject>> GetEnumerator()
        {
            foreach (KeyValuePair<string, AMFDataObject> i in members)
            {
                yield return i;
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    class AMFECMAArray : AMFObject
    {
        public AMFECMAArray()
        {
        }
        public override AMFDataType DataType
        {
            get { return AMFDataType.ECMAArray; }
        }
        /// <summary>
        /// The four-byte element count that follows the marker is read and discarded; the elements
        /// are then read as ordinary object properties up to the end sequence.
        /// </summary>
        public override void Read(Stream inStream)
        {
            byte[] vcount = new byte[4];
            inStream.Read(vcount, 0, 4);
            base.Read(inStream);
        }
        public override string ToString()
        {
            return "AMFECMAArray{" + base.ToString() + "}";
        }
    }

    class AMFString : AMFDataObject
    {
        private string data = string.Empty;
        public override AMFDataType DataType
        {
            get { return AMFDataType.STRING; }
        }
        public override object Data
        {
            get
            {
                return data;
            }
            set
            {
                // A null value becomes an empty string; any other value is stored through
                // ToString.
                data = value != null ? value.ToString() : string.Empty;
            }
        }
        public AMFString(string svalue)
        {
            Data = svalue;
        }
        public override void Write(Stream outStream)
        {
            outStream.WriteByte((byte)DataType);
            // Writes a 16-bit big-endian char count, then one low byte per char.
            Int16 nsize = (Int16)(data.Length);
            outStream.WriteByte((byte)(nsize >> 8));
            outStream.WriteByte((byte)nsize);
            char[] cs = data.ToCharArray();
            foreach (char c in cs)
            {
                outStream.WriteByte((byte)c);
            }
        }

        /// <summary>
        /// The characters are appended to the current value, so a fresh instance from
        /// CreateDataObject, which starts empty, holds just the decoded text. For example, 00 03 61
        /// 62 63 yields "abc".
        /// </summary>
        public override void Read(Stream inStream)
        {
            Int16 nsize = 0;
            nsize |= (Int16)(inStream.ReadByte() << 8);
            nsize |= (Int16)(inStream.ReadByte());
            for (int i = 0; i < nsize; i++)
            {
                data += (char)inStream.ReadByte();
            }
        }
        public override string ToString()
        {
            return data;
        }
    }
}
