/*
 * Holds one firewall rule (block or pass, enable state, direction, port range, address and mask, a
 * description and a server flag) as public fields that the OpenNETCF AdvancedMarshaler base class
 * can lay out as a fixed-size native buffer. The constructor copies each argument into its field
 * and then sizes the inherited data buffer. The ID property holds an identifier that the
 * constructor never sets, so it stays 0 until a caller assigns it.
 */
using OpenNETCF.Runtime.InteropServices;

namespace SoldeRia.FW
{
	public class FwRule : AdvancedMarshaler
	{
		///////////////////////////
		// Data fields
		///////////////////////////
		public bool block;													// Block or Pass
		public bool disable;												// Enable/disable rule now
		public bool outbound;												// Outbound
		public bool inbound;												// Inbound
	
		public ushort minPort;
        public ushort maxPort;
		public uint ipAddress;
        public uint ipMask;

        /// <summary>
        /// Fixed at 40 in the marshaled layout, so the buffer size does not depend on the
        /// description's real length.
        /// </summary>
        [CustomMarshalAs(SizeConst=40)]
		public string description = null;

        public bool serverRule;

        private int ruleId = 0;

		///////////////////////////
		// Constructor
		///////////////////////////
		public FwRule(bool pBlock, bool pDisable, bool pServer, 
			bool pOutbound, bool pInbound, 
			ushort pMinPort, ushort pMaxPort, 
			uint pIpAddress, uint pIpMask, 
			string pDescription)
		{
			this.block = pBlock;
			this.disable = pDisable;
			this.outbound = pOutbound;
			this.inbound = pInbound;
			this.minPort = pMinPort;
            this.maxPort = pMaxPort;
			this.ipAddress = pIpAddress;
			this.description = pDescription;
			this.ipMask = pIpMask;
            this.serverRule = pServer;

            // GetSize comes from the base class and covers the whole field layout, including the
            // fixed description slot.
            this.data = new byte[base.GetSize()];
		}

        #region Public Methods

        public int ID
        {
            get { return ruleId; }
            set { ruleId = value; }
        }
        #endregion
    }
}
