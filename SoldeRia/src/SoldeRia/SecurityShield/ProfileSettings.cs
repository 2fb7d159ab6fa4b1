/*
 * Holds a device profile as a fixed-layout record on the OpenNETCF AdvancedMarshaler base: the
 * public fields, in declaration order, make up the record, and CustomMarshalAs gives each string
 * field a fixed character count. The constructor gives the fields their defaults and then
 * allocates the inherited data buffer at the size the base class reports. Properties wrap some of
 * the fields; most string setters silently ignore a value longer than its field's count rather
 * than cut it, and the registration code refuses changes once it is marked fixed.
 */
using OpenNETCF.Runtime.InteropServices;
using System.Runtime.InteropServices;

namespace SoldeRia.SecurityShield
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order, so adding, removing or reordering
    /// one changes the record; strings use Unicode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class ProfileSettings : AdvancedMarshaler
    {
        /// <summary>
        /// Feature switches and their lock flags; apart from m_fixedRegCode, which backs
        /// FixedRegistrationCode, none has a property here, and m_brEnabled is not set by the
        /// constructor, so it stays false.
        /// </summary>
        public bool m_avEnabled;
        public bool m_fwEnabled;
        public bool m_pgEnabled;
        public bool m_scEnabled;
        public bool m_brEnabled;
        public bool m_avLocked;
        public bool m_fwLocked;
        public bool m_pgLocked;
        public bool m_scLocked;
        public bool m_fixedRegCode;


        public bool m_fileScanning;
        public bool m_cardScanning;


        /// <summary>
        /// The constructor sets m_updatePeriod to 24 and the other two to 0; none of the three has
        /// a property.
        /// </summary>
        public ushort m_updatePeriod;
        public ushort m_scanPeriod;
        public ushort m_firewallLevel;

        /// <summary>
        /// Each SizeConst is the field's fixed character count, and the matching setters below
        /// reject longer values instead of truncating them.
        /// </summary>
        [CustomMarshalAs(SizeConst = 6)]
        public string m_expiration;
        [CustomMarshalAs(SizeConst = 10)]
        public string m_lastUpdate;
        [CustomMarshalAs(SizeConst = 10)]
        public string m_lastScan;
        [CustomMarshalAs(SizeConst = 10)]
        public string m_lastRemind;
        [CustomMarshalAs(SizeConst = 7)]
        public string m_virusDBver;
        [CustomMarshalAs(SizeConst = 50)]
        public string m_username;
        [CustomMarshalAs(SizeConst = 25)]
        public string m_password;
        [CustomMarshalAs(SizeConst = 128)]
        public string m_renewUrl;
        [CustomMarshalAs(SizeConst = 32)]
        public string m_regCode;

        /// <summary>
        /// Exposed by CallBlocking, MessageBlocking and ShortcodeBlocking; the first two default to
        /// on.
        /// </summary>
        public bool m_callBlock;
        public bool m_messageBlock;
        public bool m_shortcodeBlock;
        [CustomMarshalAs(SizeConst = 128)]
        public string m_soapUrl;

        public bool m_controlEmail;
        public bool m_controlSMS;
        public bool m_controlMMS;
        public bool m_controlVoice;
        public bool m_controlOutgoingCalls;
        public bool m_controlPicMon;
        public bool m_controlBrowserPicMon;

        /// <summary>
        /// GPS switches default to off; sendGPSUpdatePeriod defaults to 0 and, like
        /// m_sendLogsEventCount and m_sendLogsTheshold, is reached only as a field.
        /// </summary>
        public bool m_controlPeriodicGPS;
        public bool m_controlGPSTheft;

        public ushort m_sendLogsEventCount;
        public ushort m_sendLogsTheshold;

        public float sendGPSUpdatePeriod;
        [CustomMarshalAs(SizeConst = 10)]
        public string lastGPSLocate;
        public bool m_simCheckEnabled;
        public bool m_simCheckWipeEnabled;

        public bool m_locked;
        public bool m_dataRoamingEnabled;
        


        /// <summary>
        /// Fields not assigned here, such as m_brEnabled, m_controlPicMon and
        /// m_controlBrowserPicMon, keep false. Every string gets a non-null value, which
        /// FixedRegistrationCode needs because it reads m_regCode.Length. The inherited data buffer
        /// is allocated last, at the byte count GetSize reports.
        /// </summary>
        public ProfileSettings()
        {
            m_avEnabled = false;
            m_fwEnabled = false;
            m_pgEnabled = false;
            m_scEnabled = false;

            m_avLocked = false;
            m_fwLocked = false;
            m_pgLocked = false;
            m_scLocked = false;


            m_cardScanning = true;
            m_fileScanning = true;

            m_firewallLevel = 0;

            m_scanPeriod = 0;	// no automatic scan
            m_updatePeriod = 24;	// 24 hours

            m_callBlock = true;
            m_messageBlock = true;
            m_shortcodeBlock = false;

            m_controlEmail = true;
            m_controlSMS = true;
            m_controlMMS = true;
            m_controlVoice = true;
            m_controlOutgoingCalls = false;

            m_sendLogsEventCount = 20;
            m_sendLogsTheshold = 64;

            m_controlPeriodicGPS = false;
            m_controlGPSTheft = false;

            sendGPSUpdatePeriod = 0F;
            
            m_simCheckEnabled = false;

            m_simCheckWipeEnabled = false;

            m_dataRoamingEnabled = false;

            m_expiration = string.Empty;
            m_lastUpdate = string.Empty;
            m_lastScan = string.Empty;
            m_lastRemind = string.Empty;
            lastGPSLocate = string.Empty;
            this.m_virusDBver = "1.5.0";
            this.m_username = string.Empty;
            this.m_password = string.Empty;
            this.m_regCode = string.Empty;
            this.m_renewUrl = string.Empty;

            this.m_soapUrl = string.Empty;

            m_fixedRegCode = false;
            this.m_locked = false;

            uint size = (uint)GetSize();
            data = new byte[size];
        }


        /// <summary>
        /// Accepts only an empty string or exactly 6 characters; other lengths are dropped without
        /// error, and a null throws when its Length is read.
        /// </summary>
        public string Expiration
        {
            get
            {
                return m_expiration;
            }
            set
            {
                if (value.Length == 6 || value.Length == 0)
                {
                    m_expiration = value;
                }
            }
        }
        /// <summary>
        /// A value over 10 characters is dropped and the old value kept; LastScanned, LastReminder,
        /// LastGPSLocate and VirusDBVersion (limit 7) follow the same rule.
        /// </summary>
        public string LastUpdated
        {
            get
            {
                return m_lastUpdate;
            }
            set
            {
                if (value.Length <= 10)
                {
                    m_lastUpdate = value;
                }
            }
        }
        public string LastScanned
        {
            get
            {
                return m_lastScan;
            }
            set
            {
                if (value.Length <= 10)
                {
                    m_lastScan = value;
                }
            }
        }
        public string LastReminder
        {
            get
            {
                return m_lastRemind;
            }
            set
            {
                if (value.Length <= 10)
                {
                    m_lastRemind = value;
                }
            }
        }
        public string VirusDBVersion
        {
            get
            {
                return m_virusDBver;
            }
            set
            {
                if (value.Length <= 7)
                {
                    m_virusDBver=value;
                }
            }
        }
        /// <summary>
        /// Null is stored as given; a non-null value over 50 characters is ignored. Password
        /// follows the same rule with a limit of 25.
        /// </summary>
        public string Username
        {
            get
            {
                return m_username;
            }
            set
            {
                if (value == null || value.Length <= 50)
                {
                    m_username = value;
                }
            }
        }
        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                if (value == null || value.Length <= 25)
                {
                    m_password = value;
                }
            }
        }
        public string RenewalURL
        {
            get
            {
                return m_renewUrl;
            }
            set
            {
                m_renewUrl = value;
            }
        }
        public string SoapURL{
            get{
                return m_soapUrl;
            }
            set{
                m_soapUrl = value;
            }
        }
        /// <summary>
        /// Changes are ignored while FixedRegistrationCode is true or the value exceeds 32
        /// characters. Example: with m_fixedRegCode set and an empty code, FixedRegistrationCode
        /// reads false, so the first code is accepted; after that the code stays fixed.
        /// </summary>
        public string RegistrationCode
        {
            get
            {
                return m_regCode;
            }
            set
            {
                if (!FixedRegistrationCode && value.Length <= 32)
                {
                    m_regCode = value;
                }
            }
        }
        public bool CallBlocking
        {
            get
            {
                return m_callBlock;
            }
            set
            {
                m_callBlock = value;
            }
        }
        public bool MessageBlocking
        {
            get
            {
                return m_messageBlock;
            }
            set
            {
                m_messageBlock = value;
            }
        }
        public bool ShortcodeBlocking
        {
            get
            {
                return m_shortcodeBlock;
            }
            set
            {
                m_shortcodeBlock = value;
            }
        }

        /// <summary>
        /// With ControlSMS, ControlMMS and ControlVoice, these switches default to on, while
        /// ControlOutgoingCalls defaults to off.
        /// </summary>
        public bool ControlEmail
        {
            get
            {
                return m_controlEmail;
            }
            set
            {
                m_controlEmail = value;
            }
        }

        public bool ControlSMS
        {
            get
            {
                return m_controlSMS;
            }
            set
            {
                m_controlSMS = value;
            }
        }

        public bool ControlMMS
        {
            get
            {
                return m_controlMMS;
            }
            set
            {
                m_controlMMS = value;
            }
        }

        public bool ControlVoice
        {
            get
            {
                return m_controlVoice;
            }
            set
            {
                m_controlVoice = value;
            }
        }
        public bool ControlOutgoingCalls
        {
            get
            {
                return m_controlOutgoingCalls;
            }
            set
            {
                m_controlOutgoingCalls = value;
            }
        }
        public bool ControlPicMon
        {
            get
            {
                return m_controlPicMon;
            }
            set
            {
                m_controlPicMon = value;
            }
        }

        public bool ControlBrowserPicMon
        {
            get
            {
                return m_controlBrowserPicMon;
            }
            set
            {
                m_controlBrowserPicMon = value;
            }
        }
        
        public bool ControlPeriodicGPS
        {
            get
            {
                return m_controlPeriodicGPS;
            }
            set
            {
                m_controlPeriodicGPS = value;
            }
        }

        public bool ControlGPSTheft
        {
            get
            {
                return m_controlGPSTheft;
            }
            set
            {
                m_controlGPSTheft = value;
            }
        }

        /// <summary>
        /// True only when the flag is set and a registration code exists; an empty m_regCode reads
        /// false whatever m_fixedRegCode holds. The setter stores the flag as given.
        /// </summary>
        public bool FixedRegistrationCode
        {
            get
            {
                if (m_regCode.Length == 0)
                {
                    return false;
                }
                return m_fixedRegCode;
            }
            set
            {
                m_fixedRegCode = value;
            }
        }


        public string LastGPSLocate
        {
            get
            {
                return lastGPSLocate;
            }
            set
            {
                if (value.Length <= 10)
                {
                    lastGPSLocate = value;
                }
            }
        }


        public bool SIMCheckEnabled
        {
            get
            {
                return m_simCheckEnabled;
            }

            set
            {
                m_simCheckEnabled = value;
            }
        }

        /// <summary>
        /// A separate flag; nothing here ties it to SIMCheckEnabled.
        /// </summary>
        public bool SIMWipeEnabled
        {
            get
            {
                return m_simCheckWipeEnabled;
            }
            set
            {
                m_simCheckWipeEnabled = value;
            }
        }

        public bool DataRoamingEnabled
        {
            get
            {
                return m_dataRoamingEnabled;
            }
            set
            {
                m_dataRoamingEnabled = value;
            }
        }

        /// <summary>
        /// Backs m_locked, which is separate from the per-feature lock flags.
        /// </summary>
        public bool DeviceLocked
        {
            get
            {
                return m_locked;
            }
            set
            {
                m_locked = value;
            }
        }
    }
}
