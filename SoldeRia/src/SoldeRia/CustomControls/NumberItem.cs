/*
 * Holds one phone-number rule, with flags for calls, messages and server origin, and stores the
 * whole list in the file pg.dat as fixed-size records. The inherited members Size, Serialize,
 * ByteArray and Deserialize convert an item's fields to and from a byte array, and CustomMarshalAs
 * gives the number and description fixed sizes. SaveLists writes a two-byte length, a text header
 * "entrySize|count|version" and then the records. StaticLoadLists reads them back, checks the
 * total length and gives duplicate IDs new values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenNETCF.Runtime.InteropServices;
using System.Text.RegularExpressions;//for Regex

namespace SoldeRia.CustomControls
{

    public class NumberItem : AdvancedMarshaler
    {
        private static System.Text.Encoding encoding = System.Text.Encoding.UTF8;

        private const string dataVersionNumber = "1";

        public bool m_call;
        public bool m_msg;
        public bool m_server;

        [CustomMarshalAs(SizeConst = 20)]
        public string m_number;
        [CustomMarshalAs(SizeConst = 40)]
        public string m_description;
        public ushort m_id;


        /// <summary>
        /// test to see if the number is a valid length to be an international
        /// number (7 - 11 characters) or short code number (3 - 5)
        /// </summary>
        /// <param name="number">The number to test</param>
        /// <returns>true if valid</returns>
        public static bool ValidateNumber(string number)
        {
            bool isvalid = false;
            // Only digits and '+' are counted, so "+1 (555) 123-4567" becomes "+15551234567",
            // which is 12 characters long and fails the 7 to 11 range.
            string digits = CleanNumber(number);

            // && binds tighter than ||, so lengths 3 to 5 and 7 to 11 are accepted; 6, anything
            // under 3 and anything over 11 are rejected.
            if (digits.Length <= 11 && digits.Length >= 7 ||   // 11 digit or 10 digit intl number
                digits.Length <= 5 && digits.Length >= 3    )// 5 digit or common short code
                isvalid = true;

            return isvalid;
        }

        public static string CleanNumber(string number)
        {
            // Keeps only digits and '+' wherever they occur, so letters, spaces, dashes and
            // brackets all vanish.
            return Regex.Replace(number, @"[^0-9+]", "");
        }

        public string CleanNumber()
        {
            return CleanNumber(this.m_number);
        }

        /// <summary>
        /// This assumes that the possiblity of a + exists at the beginning
        /// </summary>
        public bool ValidateNumber()
        {
            return ValidateNumber(m_number);
        }

        public NumberItem(ushort id, string number, string description,
            bool blockCalls, bool blockMessages, bool server)
        {
            m_id = id;
            m_call = blockCalls;
            m_msg = blockMessages;

            m_number = number;
            m_description = description;
            m_server = server;


        }

        public ushort ID
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }
        public string Number
        {
            get
            {
                return m_number;
            }
            set
            {
                m_number = value;
            }
        }
        public bool BlockCalls
        {
            get
            {
                return m_call;
            }
            set
            {
                m_call = value;
            }
        }
        public bool BlockMessage
        {
            get
            {
                return m_msg;
            }
            set
            {
                m_msg = value;
            }
        }
        public bool IsServerRule
        {
            get
            {
                return m_server;
            }
        }

        /// <summary>
        /// This does not save the last client or server change date.
        /// Make sure and set those after this function call
        /// </summary>
        public static int SaveLists(NumberItem[] numbers)
        {
            int offset = 0;

            // Working buffer, sized below for the header and all entries.
            byte[] body;

            //only need to serialize because we need to know the sizeof
            int entrySize = new NumberItem(0, string.Empty, string.Empty, false, false, false).Size;

            string hdr = string.Empty;

            // The header text holds record size, record count and format version; if Size were 72,
            // three items would give "72|3|1".
            hdr = string.Format("{0}|{1}|{2}",
                entrySize.ToString(),
                numbers.Length.ToString(),
                dataVersionNumber);

            byte[] hdrbytes = encoding.GetBytes(hdr);
            // Leaves room for two length bytes, the header and one entrySize slot per item; every
            // serialized record has to fit its slot.
            body = new byte[2 + hdrbytes.Length + numbers.Length * entrySize];

            ushort hdrlen = (ushort)hdrbytes.Length;
            if (hdrlen == 65536)
                throw new Exception("byte[].Length returns the declared max array size");

            // The header length is stored high byte first: a 6-byte header gives 0x00, 0x06.
            body[offset++] = (byte)(hdrlen >> 8);
            body[offset++] = (byte)(hdrlen & 0xff);

            hdrbytes.CopyTo(body, offset);
            offset += hdrbytes.Length;

            byte[] entry;
            foreach (NumberItem item in numbers)
            {
                item.Serialize();
                entry = item.ByteArray;
                entry.CopyTo(body, offset);
                offset += entry.Length;
            }

            // Copies exactly the bytes written into a buffer of that length; FileMode.Create
            // replaces any existing pg.dat.
            byte[] final = new byte[offset];

            for (int i = 0; i < offset; i++)
                final[i] = body[i];

            FileManagement.SaveFile("pg.dat", final, System.IO.FileMode.Create);

            return offset;
        }

        public static NumberItem[] StaticLoadLists()
        {
            byte[] pgdat = new byte[0];

            FileManagement.ReadFile("pg.dat", ref pgdat);

            // If nothing was read, the saved list counts as empty.
            if (pgdat.Length == 0)
                return new NumberItem[0];

            //get the length of the header
            ushort hdrlen = pgdat[0];
            // Rebuilds the high-byte-first length: 0x00, 0x06 gives 0 × 256 + 6 = 6.
            hdrlen *= 256;
            hdrlen += pgdat[1];

            int offset = 2;

            byte[] hdrbytes = new byte[hdrlen];

            for (int i = 0; i < hdrlen; i++)
                hdrbytes[i] = pgdat[i + offset];

            string hdr = encoding.GetString(hdrbytes, 0, hdrbytes.Length);

            //create an array of string that splits the '|' separated items
            string[] hdrparts = hdr.Split('|');//need 3 items

            // The header fields follow SaveLists: [0] is the record size, [1] the record count and
            // [2] the version.
            int entrycount = Convert.ToInt32(hdrparts[1]);

            // The file must be exactly as long as SaveLists would write for that size and count;
            // any mismatch throws instead of reading partial records.
            if (pgdat.Length != 2 + hdrlen + entrycount * Convert.ToInt32(hdrparts[0]))
                throw new System.Exception("Data length error loading PG data - sizes don't match");

            System.Collections.ArrayList idlist = new System.Collections.ArrayList();

            offset = 2 + hdrlen;
            // Records are cut at a fresh item's Size, not at the header's size, which only takes
            // part in the length check.
            int entrysize = new NumberItem(0, string.Empty, string.Empty, false, false, false).Size;
            NumberItem[] allnums = new NumberItem[entrycount];
            for (int start = 0; start < entrycount; start++)
            {
                if (pgdat.Length < (start + 1) * entrysize + offset)
                    break;

                // The record bytes are copied into this item's own ByteArray, and Deserialize
                // reads its fields from them.
                NumberItem item = new NumberItem(0, string.Empty, string.Empty, true, true, true);
                byte[] cp = item.ByteArray;

                try
                {
                    Array.Copy(pgdat, start * entrysize + offset, cp, 0, entrysize);
                    item.Deserialize();
                }
                catch (Exception)
                {
                    // A record that fails to copy or deserialize is skipped, leaving null at that
                    // position in the returned array.
                    continue;
                }

                // Duplicate IDs are raised until they are unused: saved IDs 4, 4, 5 load as 4, 5,
                // 6.
                while (idlist.Contains(item.ID))
                {
                    item.ID++;
                }
                idlist.Add(item.ID);

                allnums[start] = item;

            }

            return allnums;
        }
    }
}
