using System;
using System.Net;

namespace SoldeRia.FW
{
    /// <summary>
    /// A single firewall rule; each Set method records that its part was supplied so callers can
    /// tell defaults from chosen values through IsSet.
    /// </summary>
    public class FirewallRule
    {
        //enums
        public enum RuleStates : int
        {
            Allow = 0,
            Block,
        }
        public enum RuleSources : int
        {
            Server = 0,
            Local,
        }
        public enum OctetOffsets : int
        {
            /// <summary>
            /// Multipliers that place a byte in its octet position; for example ThirdOctet times
            /// 0xFF is 0x0000FF00.
            /// </summary>
            FirstOctet = 1 << 24,
            SecondOctet = 1 << 16,
            ThirdOctet = 1 << 8,
            FourthOctet = 1,
        }

        public enum DataTypes : int
        {
            IP = 1,
            IPMask = 2,
            PortRange = 3,
            RuleState = 4,
            Direction = 5,
        }
        //Constants
        private const int MAXPORT = 65535;
        private const int MINPORT = 0;

        //Members
        IPAddress m_ip;
        uint m_portMin;
        uint m_portMax; //can be single port or a range
        RuleStates m_state;//block or allow
        RuleSources m_source;
        bool m_in, m_out;//inbound / outbound / both
        bool disabled;
        /// <summary>
        /// A bit set here marks an octet that must match; wildcard octets are left zero.
        /// </summary>
        uint m_ipMask;//protection (inverse) mask for IP

        string m_description;

        bool setIP;
        bool setPortRange;
        bool setState;
        bool setDirection;
        bool setMask;
       
        public FirewallRule()
        {
            setIP = setMask = setDirection = setPortRange = setState = false;
        }

        /// <summary>
        /// Sets the rule state of a particular firewall rule.
        /// </summary>
        /// <param name="state">The state for that rule to be in, either Allow or Block.</param>
        /// <returns>A bool representing the success of setting the rule state.</returns>
        /// <exception cref="ArgumentException">Thrown if supplied RuleStates parameter is invalid</exception>
        public bool SetRuleState(RuleStates state)
        {
            switch (state)
            {
                case RuleStates.Allow:
                case RuleStates.Block:
                    m_state = state;
                    setState = true;
                    break;
                default:
                    throw new ArgumentException("Supplied RuleStates value was invalid");
            }
            return true;
        }
        /// <summary>
        /// Sets a firewall rule as enabled or disabled.
        /// </summary>
        public bool Enabled
        {
            get { return !disabled; }
            set { disabled = !value; }
        }
        /// <summary>
        /// Set the ip of the rule.
        /// </summary>
        /// <param name="address">The IP address to set for this rule.</param>
        /// <returns>A bool representing the success of setting the IP.</returns>
        public bool SetIP(IPAddress address)
        {
            m_ip = address;
            setIP = true;
            return true;
        }

        public bool SetIP(int first, int second, int third, int fourth)
        {
            try
            {
                IPAddress ip_address;
                Int64 ip_creator;


                // Builds the address as a big-endian number, e.g. 10,0,0,1 gives 167772161; the
                // long multipliers keep the sum from overflowing int.
                ip_creator = first * 16777216L + second * 65536L + third * 256L + fourth;
                ip_address = new IPAddress(ip_creator);

                return SetIP(ip_address);
            }
            catch
            {
                // Fallback for when the IPAddress constructor throws: builds the octet string
                // and converts it with reversed byte ordering.
                string ip_string = string.Format("{0}.{1}.{2}.{3}", first.ToString(), second.ToString(), third.ToString(), fourth.ToString());

                Int64 ip_creator = IPAddressToLongBackwards(ip_string);

                IPAddress ip_address = new IPAddress(ip_creator);

                return SetIP(ip_address);
            }
           
        }

        private Int64 IPAddressToLongBackwards(string IPAddr)
        {
            System.Net.IPAddress ip = System.Net.IPAddress.Parse(IPAddr);
            byte[] bytes = ip.GetAddressBytes();
            Int64 ip_long_reverse = ((long)bytes[0]) << 24;
            ip_long_reverse += ((long)bytes[1]) << 16;
            ip_long_reverse += ((long)bytes[2]) << 8;
            ip_long_reverse += ((long)bytes[3]);
            return ip_long_reverse;
        }

        /// <summary>
        /// Set the IP mask
        /// should accept 4 booleans to indicate which octets contain 'wildcards'
        /// </summary>
        /// <param name="first">bool corresponding to the first octet of the IP</param>
        /// <param name="second">bool corresponding to the second octet of the IP</param>
        /// <param name="third">bool corresponding to the third octet of the IP</param>
        /// <param name="fourth">bool corresponding to the fourth octet of the IP</param>
        public bool SetIPMask(bool first, bool second, bool third, bool fourth)
        {
            // Clearing all four wildcards gives 0xFFFFFFFF; setting all four gives 0.
            uint mask = 0;
            if (first == false)
            {
                mask += (uint)OctetOffsets.FirstOctet * 0xFF;
            }
            if (second == false)
            {
                mask += (uint)OctetOffsets.SecondOctet * 0xFF;
            }
            if (third == false)
            {
                mask += (uint)OctetOffsets.ThirdOctet * 0xFF;
            }
            if (fourth == false)
            {
                mask += (uint)OctetOffsets.FourthOctet * 0xFF;
            }

            m_ipMask = mask;
            setMask = true;
            return true;
        }

        public void SetIPMask(uint ipMask)
        {
            m_ipMask = ipMask;
            setMask = true;
        }


        /// <summary>
        /// Set the port that should be protected
        /// </summary>
        /// <param name="port">The port to be specified, between 0 and 65535 inclusively</param>
        public bool SetPort(uint port)
        {
            // A single port is stored as a range with equal ends; neither overload checks the
            // bounds or that min is not above max.
            m_portMax = m_portMin = port;
            setPortRange = true;
            return true;
        }

        public bool SetPort(uint portMin, uint portMax)
        {
            m_portMin = portMin;
            m_portMax = portMax;
            setPortRange = true;

            return true;
        }

        public bool SetDirection(bool inbound, bool outbound)
        {
            m_in = inbound; m_out = outbound;
            setDirection = true;
            return true;
        }

        public IPAddress IP
        {
            get
            {
                return m_ip;
            }
        }
        public uint MinPort
        {
            get
            {
                return m_portMin;
            }
        }
        public uint MaxPort
        {
            get
            {
                return m_portMax;
            }
        }
        public uint IPMask
        {
            get
            {
                return m_ipMask;
            }
        }
        public bool FilterInbound
        {
            get
            {
                return m_in;
            }
        }
        public bool FilterOutbound
        {
            get
            {
                return m_out;
            }
        }
        public RuleStates RuleState
        {
            get
            {
                return m_state;
            }
        }
        public RuleSources RuleSource
        {
            get
            {
                return m_source;
            }
            set
            {
                m_source = value;
            }
        }
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(m_description))
                {
                    return m_description;
                }
                // A placeholder is returned for null or empty so list displays always have text.
                return "[Description]";
            }
            set
            {
                m_description = value;
            }
        }

        /// <summary>
        /// Throws for a value outside the five data types rather than returning false.
        /// </summary>
        public bool IsSet(DataTypes type)
        {
            switch (type)
            {
                case DataTypes.Direction:
                    return this.setDirection;

                case DataTypes.IP:
                    return this.setIP;

                case DataTypes.IPMask:
                    return this.setMask;

                case DataTypes.PortRange:
                    return this.setPortRange;

                case DataTypes.RuleState:
                    return this.setState;

                default:
                    throw new ArgumentException("Parameter does not have a \'set\' value");
            }
        }

        public bool IsAnySet()
        {
            return (this.setDirection || this.setIP || this.setMask || this.setPortRange || this.setState);
        }
    }
}
