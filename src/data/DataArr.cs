/*
 * Holds one typed array for a data value; nc_type chooses which of the five arrays is live, and
 * every accessor switches on it. SetValue picks the type from the object it is given. Read fills
 * an array already sized through nc_type and ElemsNum, and Write emits it, with multi-byte
 * elements going through reverseRW in both directions. Read and Write end with the paired
 * read_mod4 and write_mod4 calls, so the two must stay symmetric.
 */
using System;
using System.IO;

namespace U2000.data
{
    /// <summary>
    /// 使用网络字节序的读写器!!!
    /// </summary>
    public class DataArr : AiaBase
    {

        /// <summary>
        /// Arrays other than the live one keep their contents, even after SetValue switches the
        /// type.
        /// </summary>
        public NC_Type nc_type = NC_Type.NC_BYTE;
        public byte[] bytes = new byte[] { };
        public Int16[] shorts = new Int16[] { };
        public Int32[] ints = new Int32[] { };
        public float[] floats = new float[] { };
        public double[] doubles = new double[] { };

        public int TypeBytes
        {
            get
            {
                switch (nc_type)
                {
                    case NC_Type.NC_BYTE:
                    case NC_Type.NC_CHAR: return 1;
                    case NC_Type.NC_SHORT: return 2;
                    case NC_Type.NC_INT:
                    case NC_Type.NC_FLOAT: return 4;
                    case NC_Type.NC_DOUBLE: return 8;
                    default: return 1;
                }
            }
        }

        /// <summary>
        /// Length of the live array, or -1 for an unlisted type.
        /// </summary>
        public int ElemsNum
        {
            get
            {
                switch (nc_type)
                {
                    case NC_Type.NC_BYTE:
                    case NC_Type.NC_CHAR: return bytes.Length;
                    case NC_Type.NC_SHORT: return shorts.Length;
                    case NC_Type.NC_INT: return ints.Length;
                    case NC_Type.NC_FLOAT: return floats.Length;
                    case NC_Type.NC_DOUBLE: return doubles.Length;
                    default: return -1;
                }
            }
            // Keeps existing elements and zero-fills new ones, so 2 floats resized to 5 gain three
            // 0f; an unlisted type ignores the set.
            set
            {
                switch (nc_type)
                {
                    case NC_Type.NC_BYTE:
                    case NC_Type.NC_CHAR: Array.Resize<byte>(ref bytes, value); break;
                    case NC_Type.NC_SHORT: Array.Resize<Int16>(ref shorts, value); break;
                    case NC_Type.NC_INT: Array.Resize<Int32>(ref ints, value); break;
                    case NC_Type.NC_FLOAT: Array.Resize<float>(ref floats, value); break;
                    case NC_Type.NC_DOUBLE: Array.Resize<double>(ref doubles, value); break;
                }
            }
        }

        /// <summary>
        /// Reads the bytes array whatever nc_type is, so it only suits NC_CHAR or NC_BYTE data.
        /// </summary>
        public string StringValue { get { return GlobalState.Str(bytes); } }

        /// <summary>
        /// Returns the boxed first element; an empty live array throws IndexOutOfRangeException.
        /// </summary>
        public object Value1
        {
            get
            {
                switch (nc_type)
                {
                    case NC_Type.NC_BYTE:
                    case NC_Type.NC_CHAR: return bytes[0];
                    case NC_Type.NC_SHORT: return shorts[0];
                    case NC_Type.NC_INT: return ints[0];
                    case NC_Type.NC_FLOAT: return floats[0];
                    case NC_Type.NC_DOUBLE: return doubles[0];
                    default: return bytes[0];
                }
            }
        }

        /// <summary>
        /// Returns the live array itself, so edits by the caller change this object's data.
        /// </summary>
        public object Values
        {
            get
            {
                switch (nc_type)
                {
                    case NC_Type.NC_BYTE:
                    case NC_Type.NC_CHAR: return bytes;
                    case NC_Type.NC_SHORT: return shorts;
                    case NC_Type.NC_INT: return ints;
                    case NC_Type.NC_FLOAT: return floats;
                    case NC_Type.NC_DOUBLE: return doubles;
                    default: return bytes;
                }
            }
        }

        /// <summary>
        /// Null or "" becomes "\0" and "abc" becomes "abc\0"; a string already ending in "\0" gets
        /// no second terminator.
        /// </summary>
        private void SetValue(string str)
        {
            nc_type = NC_Type.NC_CHAR;
            if (string.IsNullOrEmpty(str)) str = "\0"; else
                if (!str.EndsWith("\0", StringComparison.Ordinal)) str += "\0";
            bytes = GlobalState.Bytes(str);
        }

        private void SetValue(float value)
        {
            nc_type = NC_Type.NC_FLOAT;
            this.floats = new float[] { value };
        }

        /// <summary>
        /// Stores the caller's array rather than a copy, as the Int32[] and byte[] overloads also
        /// do.
        /// </summary>
        private void SetValue(float[] values)
        {
            nc_type = NC_Type.NC_FLOAT;
            this.floats = values;
        }

        private void SetValue(Int32[] values)
        {
            nc_type = NC_Type.NC_INT;
            this.ints = values;
        }

        private void SetValue(byte[] values)
        {
            nc_type = NC_Type.NC_BYTE;
            this.bytes = values;
        }

        /// <summary>
        /// name is used only in the error text. Types such as double or short[] throw with
        /// NoImplValue plus the name and value. A null value falls through every test, and
        /// value.ToString() throws NullReferenceException.
        /// </summary>
        public void SetValue(string name, object value)
        {
            if (value is string) SetValue(value as string);
            else if (value is float) SetValue((float)value);
            else if (value is float[]) SetValue((float[])value);
            else if (value is Int32[]) SetValue((Int32[])value);
            else if (value is byte[]) SetValue((byte[])value);
            else
            {
                string s = "\n[Name]" + name + ": " + value.ToString();
                throw new Exception(UiTexts.Messages.NoImplValue + s);
            }
        }

        /// <summary>
        /// Fills only as many elements as the live array already holds. The end-of-stream check
        /// runs before each element, so a short stream leaves the remaining elements unchanged.
        /// Reading BaseStream.Length needs a seekable stream.
        /// </summary>
        public void Read(BinaryReader br)
        {
            for (int i = 0; i < ElemsNum; i++)
            {
                if (br.BaseStream.Position >= br.BaseStream.Length) break;
                switch (nc_type)
                {
                    case NC_Type.NC_BYTE:
                    case NC_Type.NC_CHAR: bytes[i] = br.ReadByte(); break;
                    case NC_Type.NC_SHORT: shorts[i] = reverseRW.ReadShort(br); break;
                    case NC_Type.NC_INT: ints[i] = reverseRW.ReadInt(br); break;
                    case NC_Type.NC_FLOAT: floats[i] = reverseRW.ReadFloat(br); break;
                    case NC_Type.NC_DOUBLE: doubles[i] = reverseRW.ReadDouble(br); break;
                }
            }
            read_mod4(br);
        }

        /// <summary>
        /// An unlisted type writes no elements but still calls write_mod4.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            for (int i = 0; i < ElemsNum; i++)
                switch (nc_type)
                {
                    case NC_Type.NC_BYTE:
                    case NC_Type.NC_CHAR: bw.Write(bytes[i]); break;
                    case NC_Type.NC_SHORT: reverseRW.WriteShort(bw, shorts[i]); break;
                    case NC_Type.NC_INT: reverseRW.WriteInt(bw, ints[i]); break;
                    case NC_Type.NC_FLOAT: reverseRW.WriteFloat(bw, floats[i]); break;
                    case NC_Type.NC_DOUBLE: reverseRW.WriteDouble(bw, doubles[i]); break;
                }
            write_mod4(bw);
        }

        /// <summary>
        /// Afterwards ElemsNum, Read, Write and ToString throw NullReferenceException until an
        /// array is assigned again.
        /// </summary>
        public void Clear()
        {
            bytes = null;
            shorts = null;
            ints = null;
            floats = null;
            doubles = null;
        }

        /// <summary>
        /// More than 100 elements selects "0.00", and a first float or double above 100000
        /// overrides that with "E2". For example, 150 floats starting at 2.5 print "2.50 ...", but
        /// a first value of 250000 prints "2.50E+005". Only float and double use the format.
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            string fmt = "";
            if (ElemsNum > 100) fmt = "0.00";
            // Guards floats[0] and doubles[0] against an empty array.
            if (ElemsNum != 0)
                if (nc_type == NC_Type.NC_FLOAT && floats[0] > 100000f ||
                    nc_type == NC_Type.NC_DOUBLE && doubles[0] > 100000d) fmt = "E2";
            
            string sep = "";
            // Every NUL is removed, not just the terminator; other types are joined with single
            // spaces.
            if (nc_type == NC_Type.NC_CHAR)
            {
                ret = GlobalState.Str(bytes).Replace("\0","");
            }
            else
            {
                bool first = true;
                for (int i = 0; i < ElemsNum; i++)
                {
                    if (first) { sep = ""; first = false; } else sep = " ";
                    switch (nc_type)
                    {
                        case NC_Type.NC_BYTE: ret += sep + bytes[i]; break;
                        case NC_Type.NC_SHORT: ret += sep + shorts[i]; break;
                        case NC_Type.NC_INT: ret += sep + ints[i]; break;
                        case NC_Type.NC_FLOAT: ret += sep + floats[i].ToString(fmt); break;
                        case NC_Type.NC_DOUBLE: ret += sep + doubles[i].ToString(fmt); break;
                    }

                }
            }
            return ret;
        }
    }

}
