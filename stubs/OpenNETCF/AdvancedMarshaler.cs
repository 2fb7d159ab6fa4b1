// Stand-in for the OpenNETCF library: AdvancedMarshaler and CustomMarshalAsAttribute, which turn the
// public instance fields of a derived class, in declaration order, into a fixed-layout byte array.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenNETCF.Runtime.InteropServices
{
    /// <summary>
    /// Gives the fixed size of a string field: SizeConst characters (Unicode classes) or bytes (ANSI).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CustomMarshalAsAttribute : Attribute
    {
        public int SizeConst;
    }

    /// <summary>
    /// Little-endian layout: bool 4 bytes, ushort 2, uint/float 4, strings at their SizeConst, padded
    /// with NULs.
    /// </summary>
    public abstract class AdvancedMarshaler
    {
        protected byte[] data;

        public byte[] ByteArray
        {
            get
            {
                if (data == null)
                    data = new byte[GetSize()];
                return data;
            }
            set
            {
                data = value;
            }
        }

        public int Size
        {
            get { return GetSize(); }
        }

        public int GetSize()
        {
            int size = 0;
            foreach (FieldInfo field in GetFields())
                size += FieldSize(field);
            return size;
        }

        /// <summary>
        /// Fields to data; the existing buffer is reused when it already has the layout's size.
        /// </summary>
        public void Serialize()
        {
            int size = GetSize();
            if (data == null || data.Length != size)
                data = new byte[size];

            BinaryWriter writer = new BinaryWriter(new MemoryStream(data));
            foreach (FieldInfo field in GetFields())
            {
                object value = field.GetValue(this);
                switch (Type.GetTypeCode(field.FieldType))
                {
                    case TypeCode.Boolean: writer.Write((bool)value ? 1 : 0); break;
                    case TypeCode.UInt16: writer.Write((ushort)value); break;
                    case TypeCode.UInt32: writer.Write((uint)value); break;
                    case TypeCode.Single: writer.Write((float)value); break;
                    case TypeCode.String:
                        byte[] text = new byte[FieldSize(field)];
                        string s = (string)value;
                        if (!string.IsNullOrEmpty(s))
                        {
                            int charsUsed, bytesUsed;
                            bool completed;
                            // Takes only the characters that fit whole; the rest of the field stays NUL.
                            StringEncoding().GetEncoder().Convert(s.ToCharArray(), 0, s.Length, text, 0, text.Length,
                                true, out charsUsed, out bytesUsed, out completed);
                        }
                        writer.Write(text);
                        break;
                }
            }
        }

        /// <summary>
        /// Data to fields; data must hold at least the layout's size.
        /// </summary>
        public void Deserialize()
        {
            if (data == null || data.Length < GetSize())
                throw new InvalidOperationException("The data is shorter than the layout of " + GetType().Name);

            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            foreach (FieldInfo field in GetFields())
            {
                object value = null;
                switch (Type.GetTypeCode(field.FieldType))
                {
                    case TypeCode.Boolean: value = reader.ReadInt32() != 0; break;
                    case TypeCode.UInt16: value = reader.ReadUInt16(); break;
                    case TypeCode.UInt32: value = reader.ReadUInt32(); break;
                    case TypeCode.Single: value = reader.ReadSingle(); break;
                    case TypeCode.String:
                        string s = StringEncoding().GetString(reader.ReadBytes(FieldSize(field)));
                        int end = s.IndexOf('\0');
                        value = end < 0 ? s : s.Substring(0, end);
                        break;
                }
                field.SetValue(this, value);
            }
        }

        private FieldInfo[] GetFields()
        {
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            // Metadata order is declaration order.
            Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
            return fields;
        }

        private bool IsUnicode()
        {
            StructLayoutAttribute layout = GetType().StructLayoutAttribute;
            return layout != null && layout.CharSet == CharSet.Unicode;
        }

        private Encoding StringEncoding()
        {
            return IsUnicode() ? Encoding.Unicode : Encoding.Default;
        }

        private int FieldSize(FieldInfo field)
        {
            switch (Type.GetTypeCode(field.FieldType))
            {
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.Boolean:
                case TypeCode.UInt32:
                case TypeCode.Single:
                    return 4;
                case TypeCode.String:
                    CustomMarshalAsAttribute size = (CustomMarshalAsAttribute)Attribute.GetCustomAttribute(field, typeof(CustomMarshalAsAttribute));
                    if (size == null)
                        throw new NotSupportedException("String field " + field.Name + " has no CustomMarshalAs SizeConst");
                    return IsUnicode() ? size.SizeConst * 2 : size.SizeConst;
            }
            throw new NotSupportedException("Field " + field.Name + " of type " + field.FieldType.Name + " cannot be marshaled");
        }
    }
}
