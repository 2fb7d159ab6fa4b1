// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsMobile.PocketOutlook, the phone's
// contacts and calendar, and the SmsMessage that the message interceptors hand on.
// Contacts and appointments are kept in one file, pocketoutlook.xml, in the folder of this assembly
// (the app folder). Adding an item to Items writes the file at once; a new OutlookSession reads it
// back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class OutlookSession : IDisposable
    {
        private static readonly object fileLock = new object();
        private readonly ContactFolder contacts;
        private readonly AppointmentFolder appointments;

        public OutlookSession()
        {
            contacts = new ContactFolder(this);
            appointments = new AppointmentFolder(this);
            lock (fileLock)
            {
                if (!File.Exists(StorePath))
                    return;
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(StorePath);
                foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    if (e.Name == "Contact")
                    {
                        Contact c = new Contact();
                        ReadObject(e, c);
                        contacts.Items.Load(c);
                    }
                    else if (e.Name == "Appointment")
                    {
                        Appointment a = new Appointment();
                        ReadObject(e, a);
                        appointments.Items.Load(a);
                    }
                }
            }
        }

        public ContactFolder Contacts
        {
            get { return contacts; }
        }

        public AppointmentFolder Appointments
        {
            get { return appointments; }
        }

        /// <summary>
        /// Nothing is held open: every change has already been written to the file.
        /// </summary>
        public void Dispose()
        {
        }

        internal static string StorePath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(OutlookSession).Assembly.Location), "pocketoutlook.xml"); }
        }

        /// <summary>
        /// Writes every contact and appointment of this session to the file.
        /// </summary>
        internal void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Keeps "\r\n" in notes and bodies as written.
            settings.NewLineHandling = NewLineHandling.Entitize;
            lock (fileLock)
            {
                // This overwrites the whole file with only this session's items, so items that
                // another open session added after this one was read are lost. In the real store,
                // all sessions share one database.
                using (XmlWriter w = XmlWriter.Create(StorePath, settings))
                {
                    w.WriteStartElement("pocketoutlook");
                    foreach (Contact c in contacts.Items)
                    {
                        w.WriteStartElement("Contact");
                        WriteObject(w, c);
                        w.WriteEndElement();
                    }
                    foreach (Appointment a in appointments.Items)
                    {
                        w.WriteStartElement("Appointment");
                        WriteObject(w, a);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// One element per settable public property, in declaration order; the recurrence pattern
        /// is written as a nested element. Read-only values (FileAs, IsRecurring...) are derived.
        /// </summary>
        private static void WriteObject(XmlWriter w, object o)
        {
            foreach (PropertyInfo p in o.GetType().GetProperties().OrderBy(p => p.MetadataToken))
            {
                object v = p.GetValue(o, null);
                if (v is AppointmentRecurrence)
                {
                    w.WriteStartElement(p.Name);
                    WriteObject(w, v);
                    w.WriteEndElement();
                }
                else if (p.CanWrite)
                {
                    string text;
                    if (v is DateTime)
                        text = XmlConvert.ToString((DateTime)v, XmlDateTimeSerializationMode.RoundtripKind);
                    else if (v is Enum)
                        text = Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture);
                    else
                        text = Convert.ToString(v, CultureInfo.InvariantCulture);
                    w.WriteElementString(p.Name, text);
                }
            }
        }

        private static void ReadObject(XmlElement e, object o)
        {
            foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>())
            {
                PropertyInfo p = o.GetType().GetProperty(child.Name);
                if (p == null)
                    continue;
                Type t = p.PropertyType;
                string text = child.InnerText;
                if (t == typeof(AppointmentRecurrence))
                    ReadObject(child, p.GetValue(o, null));
                else if (!p.CanWrite)
                    continue;
                else if (t == typeof(DateTime))
                    p.SetValue(o, XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind), null);
                else if (t.IsEnum)
                    p.SetValue(o, Enum.ToObject(t, long.Parse(text, CultureInfo.InvariantCulture)), null);
                else
                    p.SetValue(o, Convert.ChangeType(text, t, CultureInfo.InvariantCulture), null);
            }
        }
    }

    public class ContactFolder
    {
        private readonly ContactCollection items;

        internal ContactFolder(OutlookSession session)
        {
            items = new ContactCollection(session);
        }

        public ContactCollection Items
        {
            get { return items; }
        }
    }

    public class AppointmentFolder
    {
        private readonly AppointmentCollection items;

        internal AppointmentFolder(OutlookSession session)
        {
            items = new AppointmentCollection(session);
        }

        public AppointmentCollection Items
        {
            get { return items; }
        }
    }

    /// <summary>
    /// The items of one folder of a session. Add stores the item in the file.
    /// </summary>
    public class PimItemCollection<T> : IEnumerable<T> where T : PimItem
    {
        private readonly OutlookSession session;
        private readonly List<T> items = new List<T>();

        internal PimItemCollection(OutlookSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// This stub has no Update method. A change made to an item that is already stored reaches
        /// the file only when a later Add on the same session saves everything. The real PimItem
        /// saves its changes through Update.
        /// </summary>
        public void Add(T item)
        {
            Load(item);
            session.Save();
        }

        internal void Load(T item)
        {
            items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ContactCollection : PimItemCollection<Contact>
    {
        internal ContactCollection(OutlookSession session) : base(session)
        {
        }
    }

    public class AppointmentCollection : PimItemCollection<Appointment>
    {
        internal AppointmentCollection(OutlookSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// A contact or appointment. Its text fields read "" when empty, never null.
    /// </summary>
    public abstract class PimItem
    {
        private Dictionary<string, string> text = new Dictionary<string, string>();

        internal string Get([CallerMemberName] string name = null)
        {
            string value;
            return text.TryGetValue(name, out value) ? value : string.Empty;
        }

        internal void Set(string value, [CallerMemberName] string name = null)
        {
            text[name] = value ?? string.Empty;
        }

        /// <summary>
        /// A copy with its own text fields.
        /// </summary>
        internal PimItem CloneItem()
        {
            PimItem copy = (PimItem)MemberwiseClone();
            copy.text = new Dictionary<string, string>(text);
            return copy;
        }
    }

    public class Contact : PimItem
    {
        public string FirstName { get { return Get(); } set { Set(value); } }
        public string MiddleName { get { return Get(); } set { Set(value); } }
        public string LastName { get { return Get(); } set { Set(value); } }
        public string Title { get { return Get(); } set { Set(value); } }
        public string Suffix { get { return Get(); } set { Set(value); } }
        public string Nickname { get { return Get(); } set { Set(value); } }
        public string CompanyName { get { return Get(); } set { Set(value); } }
        public string Department { get { return Get(); } set { Set(value); } }
        public string JobTitle { get { return Get(); } set { Set(value); } }
        public string Body { get { return Get(); } set { Set(value); } }
        public DateTime Birthday { get; set; }

        public string BusinessTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Business2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string BusinessFaxNumber { get { return Get(); } set { Set(value); } }
        public string CompanyTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string CarTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string HomeTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Home2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string HomeFaxNumber { get { return Get(); } set { Set(value); } }
        public string MobileTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string PagerNumber { get { return Get(); } set { Set(value); } }
        public string RadioTelephoneNumber { get { return Get(); } set { Set(value); } }

        public string HomeAddressStreet { get { return Get(); } set { Set(value); } }
        public string HomeAddressCity { get { return Get(); } set { Set(value); } }
        public string HomeAddressState { get { return Get(); } set { Set(value); } }
        public string HomeAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string HomeAddressCountry { get { return Get(); } set { Set(value); } }
        public string BusinessAddressStreet { get { return Get(); } set { Set(value); } }
        public string BusinessAddressCity { get { return Get(); } set { Set(value); } }
        public string BusinessAddressState { get { return Get(); } set { Set(value); } }
        public string BusinessAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string BusinessAddressCountry { get { return Get(); } set { Set(value); } }
        public string OtherAddressStreet { get { return Get(); } set { Set(value); } }
        public string OtherAddressCity { get { return Get(); } set { Set(value); } }
        public string OtherAddressState { get { return Get(); } set { Set(value); } }
        public string OtherAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string OtherAddressCountry { get { return Get(); } set { Set(value); } }

        public string Email1Address { get { return Get(); } set { Set(value); } }
        public string Email2Address { get { return Get(); } set { Set(value); } }
        public string Email3Address { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// The name the contact is filed under: "Last, First", the one name present, or else the
        /// company.
        /// </summary>
        public string FileAs
        {
            // FileAs has no setter here and is always derived from the names. On the real Contact,
            // FileAs can be set.
            get
            {
                if (LastName.Length > 0 && FirstName.Length > 0)
                    return LastName + ", " + FirstName;
                if (LastName.Length + FirstName.Length > 0)
                    return LastName + FirstName;
                return CompanyName;
            }
        }
    }

    /// <summary>
    /// The fields a number can be chosen from. Apart from the SIM entry, each name is that of the
    /// Contact property holding the number.
    /// </summary>
    public enum ContactProperty
    {
        /// <summary>
        /// The real ContactProperty also names fields that are not numbers, such as names,
        /// addresses and e-mail. This stub lists only the number fields and a SIM entry.
        /// </summary>
        BusinessTelephoneNumber,
        Business2TelephoneNumber,
        CompanyTelephoneNumber,
        CarTelephoneNumber,
        HomeTelephoneNumber,
        Home2TelephoneNumber,
        MobileTelephoneNumber,
        PagerNumber,
        RadioTelephoneNumber,
        SimMobileTelephoneNumber
    }

    public class Appointment : PimItem
    {
        private AppointmentRecurrence recurrence = new AppointmentRecurrence();

        public string Subject { get { return Get(); } set { Set(value); } }
        public string Location { get { return Get(); } set { Set(value); } }
        public string Body { get { return Get(); } set { Set(value); } }
        public string Categories { get { return Get(); } set { Set(value); } }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDayEvent { get; set; }
        public BusyStatus BusyStatus { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public bool ReminderSound { get; set; }
        public string ReminderSoundFile { get { return Get(); } set { Set(value); } }
        public bool ReminderVibrate { get; set; }
        public bool ReminderRepeat { get; set; }

        public AppointmentRecurrence RecurrencePattern
        {
            get { return recurrence; }
        }

        public bool IsRecurring
        {
            get { return recurrence.RecurrenceType != RecurrenceType.NoRecurrence; }
        }

        /// <summary>
        /// A new, unsaved appointment with the same fields and its own copy of the pattern.
        /// </summary>
        public Appointment Copy()
        {
            Appointment copy = (Appointment)CloneItem();
            copy.recurrence = recurrence.Clone();
            return copy;
        }
    }

    public class AppointmentRecurrence
    {
        private DateTime patternEndDate;
        private int occurrences = -1;
        private bool noEndDate = true;

        public RecurrenceType RecurrenceType { get; set; }
        public int Interval { get; set; } = 1;
        public DaysOfWeek DaysOfWeekMask { get; set; }
        public int DayOfMonth { get; set; }
        public WeekOfMonth Instance { get; set; }
        public Month MonthOfYear { get; set; }

        // A pattern ends never (NoEndDate), after Occurrences, or on PatternEndDate (Occurrences
        // is then -1); setting one end replaces the others. The three are declared in this order
        // because the file sets properties in declaration order.

        public DateTime PatternEndDate
        {
            get { return patternEndDate; }
            set
            {
                patternEndDate = value;
                occurrences = -1;
                noEndDate = false;
            }
        }

        /// <summary>
        /// The time of day of the end date.
        /// </summary>
        public DateTime PatternEndTime
        {
            get { return patternEndDate; }
        }

        public int Occurrences
        {
            get { return occurrences; }
            set
            {
                occurrences = value;
                noEndDate = false;
            }
        }

        public bool NoEndDate
        {
            get { return noEndDate; }
            set { noEndDate = value; }
        }

        internal AppointmentRecurrence Clone()
        {
            return (AppointmentRecurrence)MemberwiseClone();
        }
    }

    public enum RecurrenceType
    {
        NoRecurrence,
        Daily,
        Weekly,
        Monthly,
        MonthByNumber,
        Yearly
    }

    [Flags]
    public enum DaysOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    /// <summary>
    /// The week within the month; the callers parse it from the digits 1 to 5.
    /// </summary>
    public enum WeekOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }

    /// <summary>
    /// The callers parse it from the month number, so January is 1.
    /// </summary>
    public enum Month
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    public enum BusyStatus
    {
        Free,
        Tentative,
        Busy,
        OutOfOffice
    }

    /// <summary>
    /// A text message as it arrives: who sent it and what it says.
    /// </summary>
    public class SmsMessage
    {
        private string body = string.Empty;

        public Recipient From { get; set; }

        public string Body
        {
            get { return body; }
            set { body = value ?? string.Empty; }
        }
    }

    public class Recipient
    {
        private readonly string address;

        /// <summary>
        /// The real Recipient can also take and expose a display name. This stub keeps only the
        /// address.
        /// </summary>
        public Recipient(string address)
        {
            this.address = address ?? string.Empty;
        }

        public string Address
        {
            get { return address; }
        }
    }
}
