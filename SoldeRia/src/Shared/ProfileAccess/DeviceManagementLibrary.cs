/*
 * Plain data classes that hold device profiles, settings, rule lists and reports as public get/set
 * properties over private fields; setters store values unchanged, with no validation or
 * conversion. Each type carries SoapTypeAttribute, which XmlSerializer uses when its mapping is
 * built through SoapReflectionImporter (SOAP encoding), and the attribute puts every type in one
 * shared schema namespace. The types nest into trees: allSettings bundles a deviceProfile, a
 * deviceData and a systemSettings, and deviceProfile bundles a device with five settings objects.
 * deviceData and systemSettings hold arrays of rule, signature and sender records,
 * registerHandsetPin2Result wraps a deviceProfile, and productUpdate and virus stand alone. No
 * state is shared between instances and no call order is required; unset members keep the CLR
 * defaults of null, 0 or false.
 */
using System.Xml.Serialization;

namespace Shared.ProfileAccess
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://obleria.com/schema")]
    public partial class deviceProfile
    {
        
        /// <summary>
        /// Starts null because the class has only the implicit parameterless constructor, which
        /// XmlSerializer needs, and no field initializers; code reading a new or partly filled
        /// profile must test for null first.
        /// </summary>
        private device deviceField;
        
        /// <summary>
        /// None of the settings fields is preset to a default object, so virusguard, firewall,
        /// pointguard, controlapp and simChange each stay null until a setter or the deserializer
        /// assigns them.
        /// </summary>
        private virusguardSettings virusguardField;
        
        private firewallSettings firewallField;
        
        private pointguardSettings pointguardField;
        
        private controlappSettings controlappField;

        /// <summary>
        /// Typed simSettings but exposed as simChange; the serialized element takes the property
        /// name, so the element is simChange, while simSettings only names the type.
        /// </summary>
        private simSettings simChangeField;

        /// <summary>
        /// Property names are the serialized element names, so renaming device or any sibling
        /// property changes the XML produced and breaks exchange with peers expecting the current
        /// names.
        /// </summary>
        public device device
        {
            get
            {
                return this.deviceField;
            }
            set
            {
                this.deviceField = value;
            }
        }
        
        /// <summary>
        /// Setters store the reference, not a copy, so mutating the same virusguardSettings
        /// instance later also changes what this profile returns.
        /// </summary>
        public virusguardSettings virusguard
        {
            get
            {
                return this.virusguardField;
            }
            set
            {
                this.virusguardField = value;
            }
        }
        
        public firewallSettings firewall
        {
            get
            {
                return this.firewallField;
            }
            set
            {
                this.firewallField = value;
            }
        }
        
        public pointguardSettings pointguard
        {
            get
            {
                return this.pointguardField;
            }
            set
            {
                this.pointguardField = value;
            }
        }
        
        /// <summary>
        /// Like its siblings, this getter returns the stored object itself, so a caller can change
        /// controlapp settings in place without calling the setter again.
        /// </summary>
        public controlappSettings controlapp
        {
            get
            {
                return this.controlappField;
            }
            set
            {
                this.controlappField = value;
            }
        }

        /// <summary>
        /// Assigning null here clears the SIM settings from the profile; nothing checks for it, so
        /// later readers must handle null.
        /// </summary>
        public simSettings simChange
        {
            get
            {
                return this.simChangeField;
            }
            set
            {
                this.simChangeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class device
    {
        
        /// <summary>
        /// The identity strings in this class are kept exactly as supplied; no format, length or
        /// emptiness check is made, and null and an empty string remain distinct values.
        /// </summary>
        private string imeiField;
        
        private string imsiField;
        
        private string didField;
        
        private string esnField;
        
        private string msisdField;

        /// <summary>
        /// Held as a string rather than a DateTime, so nothing is parsed here; whatever format the
        /// writer used reaches consumers unchanged and they must parse it themselves.
        /// </summary>
        private string expireDateField;

        /// <summary>
        /// A value type, so an unset schedule reads and serializes as 0; a receiver cannot tell an
        /// explicit 0 from a value that was never assigned.
        /// </summary>
        private int scheduleField;

        /// <summary>
        /// Stored and returned as given; this class applies no encoding or transformation to the
        /// key string.
        /// </summary>
        private string serverKeyField;

        /// <summary>
        /// Getter and setter are pure pass-throughs, so the value read back is the same reference
        /// that was last assigned.
        /// </summary>
        public string imei
        {
            get
            {
                return this.imeiField;
            }
            set
            {
                this.imeiField = value;
            }
        }
        
        public string imsi
        {
            get
            {
                return this.imsiField;
            }
            set
            {
                this.imsiField = value;
            }
        }
        
        public string did
        {
            get
            {
                return this.didField;
            }
            set
            {
                this.didField = value;
            }
        }

        public string esn
        {
            get
            {
                return this.esnField;
            }
            set
            {
                this.esnField = value;
            }
        }

        /// <summary>
        /// Stored and serialized under the name msisd exactly as spelled here; a peer using a
        /// different element name would not fill this property.
        /// </summary>
        public string msisd
        {
            get
            {
                return this.msisdField;
            }
            set
            {
                this.msisdField = value;
            }
        }

        public string expireDate
        {
            get
            {
                return this.expireDateField;
            }
            set
            {
                this.expireDateField = value;
            }
        }

        public int schedule
        {
            get
            {
                return this.scheduleField;
            }
            set
            {
                this.scheduleField = value;
            }
        }

        public string serverKey
        {
            get
            {
                return this.serverKeyField;
            }
            set
            {
                this.serverKeyField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class deviceData
    {
        
        /// <summary>
        /// The three array fields start null, not empty; code that iterates firewallData,
        /// pointguardData or virusguardData must guard against null when the list was never set or
        /// was omitted.
        /// </summary>
        private firewallRule[] firewallDataField;
        
        private pointguardRule[] pointguardDataField;
        
        private virusSignature[] virusguardDataField;

        /// <summary>
        /// Returns the stored array itself, so changing an element in place is visible to every
        /// holder of this deviceData without calling the setter.
        /// </summary>
        public firewallRule[] firewallData
        {
            get
            {
                return this.firewallDataField;
            }
            set
            {
                this.firewallDataField = value;
            }
        }
        
        public pointguardRule[] pointguardData
        {
            get
            {
                return this.pointguardDataField;
            }
            set
            {
                this.pointguardDataField = value;
            }
        }
        
        /// <summary>
        /// Named virusguardData but typed virusSignature[]; the element name follows the property,
        /// while each item is a virusSignature record.
        /// </summary>
        public virusSignature[] virusguardData
        {
            get
            {
                return this.virusguardDataField;
            }
            set
            {
                this.virusguardDataField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class firewallRule
    {
        
        /// <summary>
        /// A string id, so values such as "007" keep their leading zeros; no uniqueness check is
        /// made across the rules in an array.
        /// </summary>
        private string idField;
        
        /// <summary>
        /// A bare numeric code with no enumeration in this class; any int, including negatives, is
        /// accepted and passed through.
        /// </summary>
        private int typeField;
        
        private string nameField;
        
        private string descriptionField;
        
        /// <summary>
        /// Kept as text; no address parsing happens, so a malformed value is accepted here and only
        /// fails where a consumer tries to use it.
        /// </summary>
        private string ipField;
        
        /// <summary>
        /// Port bounds are strings, so a value such as "8080" is not converted; nothing checks that
        /// either is numeric or that minPort is not above maxPort, e.g. minPort "90" with maxPort
        /// "80" is stored as is.
        /// </summary>
        private string minPortField;
        
        private string maxPortField;
        
        /// <summary>
        /// Free-form string; the class does not limit direction to a fixed set of values.
        /// </summary>
        private string directionField;

        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
        
        public int type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
        
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
        
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }
        
        public string ip
        {
            get
            {
                return this.ipField;
            }
            set
            {
                this.ipField = value;
            }
        }
        
        public string minPort
        {
            get
            {
                return this.minPortField;
            }
            set
            {
                this.minPortField = value;
            }
        }
        
        public string maxPort
        {
            get
            {
                return this.maxPortField;
            }
            set
            {
                this.maxPortField = value;
            }
        }
        
        public string direction
        {
            get
            {
                return this.directionField;
            }
            set
            {
                this.directionField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class pointguardRule
    {
        
        private string idField;
        
        /// <summary>
        /// An int code, so any value survives a round trip; the class gives no meaning to
        /// particular numbers.
        /// </summary>
        private int blockTypeField;
        
        /// <summary>
        /// Kept as a string, so leading zeros or a leading + are preserved exactly as given instead
        /// of being lost to numeric conversion.
        /// </summary>
        private string numberField;
        
        private string descriptionField;
        
        /// <summary>
        /// Unlike the bool active flags on the settings classes, this one is an int, so it
        /// serializes as a number and values other than 0 and 1 are kept unchanged.
        /// </summary>
        private int activeField;

        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
        
        public int blockType
        {
            get
            {
                return this.blockTypeField;
            }
            set
            {
                this.blockTypeField = value;
            }
        }
        
        public string number
        {
            get
            {
                return this.numberField;
            }
            set
            {
                this.numberField = value;
            }
        }
        
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }
        
        public int active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class virusSignature
    {
        
        /// <summary>
        /// Version is text; any ordering must be done by the consumer, since ordinal string
        /// comparison would put "10" before "9".
        /// </summary>
        private string versionField;
        
        private string nameField;
        
        private string descriptionField;
        
        /// <summary>
        /// Carried verbatim; this class neither decodes nor checks the signature text.
        /// </summary>
        private string signatureField;

        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
        
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
        
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }
        
        public string signature
        {
            get
            {
                return this.signatureField;
            }
            set
            {
                this.signatureField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class allSettings
    {
        
        /// <summary>
        /// Groups a profile, its rule and signature data, and system settings in one object, so a
        /// single serialized document can carry all three; each part may still be null
        /// independently.
        /// </summary>
        private deviceProfile handsetProfileField;
        
        private deviceData handsetDataField;
        /// <summary>
        /// Nothing relates handsetSettings to handsetProfile; the two are set and read separately.
        /// </summary>
        private systemSettings handsetSettingsField;

        public deviceProfile handsetProfile
        {
            get
            {
                return this.handsetProfileField;
            }
            set
            {
                this.handsetProfileField = value;
            }
        }
        
        public deviceData handsetData
        {
            get
            {
                return this.handsetDataField;
            }
            set
            {
                this.handsetDataField = value;
            }
        }

        public systemSettings handsetSettings
        {
            get
            {
                return this.handsetSettingsField;
            }
            set
            {
                this.handsetSettingsField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class systemSettings
    {
        
        /// <summary>
        /// Starts null rather than as an empty array, so a systemSettings with no senders assigned
        /// has no list to iterate.
        /// </summary>
        private smsSender[] smsSendersField;

        public smsSender[] smsSenders
        {
            get
            {
                return this.smsSendersField;
            }
            set
            {
                this.smsSendersField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class smsSender
    {
        
        /// <summary>
        /// The only member, so an smsSender whose senderCode is null or empty is still a valid,
        /// serializable instance.
        /// </summary>
        private string senderCodeField;

        public string senderCode
        {
            get
            {
                return this.senderCodeField;
            }
            set
            {
                this.senderCodeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://obleria.com/schema")]
    public partial class productUpdate
    {
        
        /// <summary>
        /// Stored as a plain string with no URI parsing or checking.
        /// </summary>
        private string urlField;
        
        /// <summary>
        /// Compared nowhere in this class; a consumer deciding whether an update is newer must
        /// parse it, because string order puts "1.10" before "1.9".
        /// </summary>
        private string versionField;

        public string url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }
        
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://obleria.com/schema")]
    public partial class registerHandsetPin2Result
    {
        
        /// <summary>
        /// Holds the same deviceProfile type that deviceProfile trees use elsewhere, so a profile
        /// returned here can be placed directly into allSettings.handsetProfile.
        /// </summary>
        private deviceProfile deviceProfileField;
        
        /// <summary>
        /// A string; this class does not generate or validate it.
        /// </summary>
        private string registrationIdField;

        public deviceProfile deviceProfile
        {
            get
            {
                return this.deviceProfileField;
            }
            set
            {
                this.deviceProfileField = value;
            }
        }
        
        public string registrationId
        {
            get
            {
                return this.registrationIdField;
            }
            set
            {
                this.registrationIdField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://obleria.com/schema")]
    public partial class virus
    {
        /// <summary>
        /// Repeats the five identity strings of device instead of holding a device reference;
        /// nothing here copies values between the two, so filling a virus from a device means
        /// assigning each one.
        /// </summary>
        private string imeiField;
        
        private string imsiField;
        
        private string didField;
        
        private string esnField;
        
        private string msisdField;
        
        /// <summary>
        /// Same member name as in registerHandsetPin2Result, but no code here ties the two values
        /// together.
        /// </summary>
        private string registrationIdField;
        
        private string versionField;
        
        private string filenameField;
        
        private string firmwareField;
        
        /// <summary>
        /// A string, not a DateTime, so format and time zone are whatever the writer chose; nothing
        /// parses or normalizes it.
        /// </summary>
        private string detectedDateTimeField;
        
        /// <summary>
        /// All eleven members of this class are strings, so each one defaults to null and may be
        /// omitted independently.
        /// </summary>
        private string productIdField;

        public string imei
        {
            get
            {
                return this.imeiField;
            }
            set
            {
                this.imeiField = value;
            }
        }
        
        public string imsi
        {
            get
            {
                return this.imsiField;
            }
            set
            {
                this.imsiField = value;
            }
        }
        
        public string did
        {
            get
            {
                return this.didField;
            }
            set
            {
                this.didField = value;
            }
        }
        
        public string esn
        {
            get
            {
                return this.esnField;
            }
            set
            {
                this.esnField = value;
            }
        }
        
        public string msisd
        {
            get
            {
                return this.msisdField;
            }
            set
            {
                this.msisdField = value;
            }
        }
        
        public string registrationId
        {
            get
            {
                return this.registrationIdField;
            }
            set
            {
                this.registrationIdField = value;
            }
        }
        
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
        
        public string filename
        {
            get
            {
                return this.filenameField;
            }
            set
            {
                this.filenameField = value;
            }
        }
        
        public string firmware
        {
            get
            {
                return this.firmwareField;
            }
            set
            {
                this.firmwareField = value;
            }
        }
        
        public string detectedDateTime
        {
            get
            {
                return this.detectedDateTimeField;
            }
            set
            {
                this.detectedDateTimeField = value;
            }
        }
        
        public string productId
        {
            get
            {
                return this.productIdField;
            }
            set
            {
                this.productIdField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class simSettings
    {
        
        /// <summary>
        /// All three flags default to false, so a simSettings created without setting them
        /// serializes with every option off.
        /// </summary>
        private bool wipeEnabledField;
        
        private bool lockEnabledField;

        /// <summary>
        /// Independent of wipeEnabled and lockEnabled; any combination of the three flags can be
        /// stored.
        /// </summary>
        private bool updateSIMField;

        public bool wipeEnabled
        {
            get
            {
                return this.wipeEnabledField;
            }
            set
            {
                this.wipeEnabledField = value;
            }
        }
        
        public bool lockEnabled
        {
            get
            {
                return this.lockEnabledField;
            }
            set
            {
                this.lockEnabledField = value;
            }
        }

        public bool updateSIM
        {
            get
            {
                return this.updateSIMField;
            }
            set
            {
                this.updateSIMField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class controlappSettings
    {
        
        /// <summary>
        /// Fourteen members, all value types: eleven bools, two int limits and one float, so each
        /// is always present in serialized output, carrying false, 0 or 0.0 when never set.
        /// </summary>
        private bool activeField;
        
        /// <summary>
        /// No range check: zero or negative limits are stored as given, and this class defines no
        /// unit for them.
        /// </summary>
        private int logsizelimitField;
        
        private int logeventlimitField;
        
        /// <summary>
        /// The log and disable flags for a channel are separate fields; nothing stops a channel
        /// from being marked both logged and disabled.
        /// </summary>
        private bool logemailField;
        
        private bool logsmsField;
        
        private bool logmmsField;
        
        private bool logvoiceField;
        
        private bool disableemailField;
        
        private bool disablesmsField;
        
        private bool disablemmsField;
        
        private bool disablevoiceField;
        
        private bool enablePictureMonField;
        
        private bool enableBrowserCacheMonField;
        
        /// <summary>
        /// A single-precision float, so it keeps only about seven significant digits and a value
        /// with more precision is rounded when assigned.
        /// </summary>
        private float gpsUpdatePeriodField;

        public bool active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
            }
        }
        
        public int logsizelimit
        {
            get
            {
                return this.logsizelimitField;
            }
            set
            {
                this.logsizelimitField = value;
            }
        }
        
        public int logeventlimit
        {
            get
            {
                return this.logeventlimitField;
            }
            set
            {
                this.logeventlimitField = value;
            }
        }
        
        public bool logemail
        {
            get
            {
                return this.logemailField;
            }
            set
            {
                this.logemailField = value;
            }
        }
        
        public bool logsms
        {
            get
            {
                return this.logsmsField;
            }
            set
            {
                this.logsmsField = value;
            }
        }
        
        public bool logmms
        {
            get
            {
                return this.logmmsField;
            }
            set
            {
                this.logmmsField = value;
            }
        }
        
        public bool logvoice
        {
            get
            {
                return this.logvoiceField;
            }
            set
            {
                this.logvoiceField = value;
            }
        }
        
        public bool disableemail
        {
            get
            {
                return this.disableemailField;
            }
            set
            {
                this.disableemailField = value;
            }
        }
        
        public bool disablesms
        {
            get
            {
                return this.disablesmsField;
            }
            set
            {
                this.disablesmsField = value;
            }
        }
        
        public bool disablemms
        {
            get
            {
                return this.disablemmsField;
            }
            set
            {
                this.disablemmsField = value;
            }
        }
        
        public bool disablevoice
        {
            get
            {
                return this.disablevoiceField;
            }
            set
            {
                this.disablevoiceField = value;
            }
        }

        public bool enablePictureMon
        {
            get
            {
                return this.enablePictureMonField;
            }
            set
            {
                this.enablePictureMonField = value;
            }
        }

        public bool enableBrowserCacheMon
        {
            get
            {
                return this.enableBrowserCacheMonField;
            }
            set
            {
                this.enableBrowserCacheMonField = value;
            }
        }

        public float gpsUpdatePeriod
        {
            get
            {
                return this.gpsUpdatePeriodField;
            }
            set
            {
                this.gpsUpdatePeriodField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class pointguardSettings
    {
        
        /// <summary>
        /// Three bools that all default to false, so a new pointguardSettings reads as inactive
        /// with every option off.
        /// </summary>
        private bool activeField;
        
        private bool blockShortCodesField;
        
        /// <summary>
        /// Each settings class has its own lockout field; setting it here does not affect the
        /// firewall or virusguard lockout.
        /// </summary>
        private bool lockoutField;

        public bool active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
            }
        }
        
        public bool blockShortCodes
        {
            get
            {
                return this.blockShortCodesField;
            }
            set
            {
                this.blockShortCodesField = value;
            }
        }
        
        public bool lockout
        {
            get
            {
                return this.lockoutField;
            }
            set
            {
                this.lockoutField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class firewallSettings
    {
        
        private bool activeField;
        
        /// <summary>
        /// A plain int; no range is enforced, so any level, including negative values, passes
        /// through unchanged.
        /// </summary>
        private int securityLevelField;
        
        private bool lockoutField;

        public bool active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
            }
        }
        
        public int securityLevel
        {
            get
            {
                return this.securityLevelField;
            }
            set
            {
                this.securityLevelField = value;
            }
        }
        
        public bool lockout
        {
            get
            {
                return this.lockoutField;
            }
            set
            {
                this.lockoutField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://obleria.com/schema")]
    public partial class virusguardSettings
    {
        
        private bool activeField;
        
        private bool scancardField;
        
        private bool scanfileField;
        
        /// <summary>
        /// Separate from device.schedule; the two ints are independent and nothing keeps them in
        /// step.
        /// </summary>
        private int scheduleField;

        /// <summary>
        /// Defaults to false like the other flags in this class; a virusguardSettings left unset
        /// serializes with lockout off.
        /// </summary>
        private bool lockoutField;

        public bool active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
            }
        }
        
        public bool scancard
        {
            get
            {
                return this.scancardField;
            }
            set
            {
                this.scancardField = value;
            }
        }
        
        public bool scanfile
        {
            get
            {
                return this.scanfileField;
            }
            set
            {
                this.scanfileField = value;
            }
        }
        
        public int schedule
        {
            get
            {
                return this.scheduleField;
            }
            set
            {
                this.scheduleField = value;
            }
        }

        public bool lockout
        {
            get
            {
                return this.lockoutField;
            }
            set
            {
                this.lockoutField = value;
            }
        }
    }
}
