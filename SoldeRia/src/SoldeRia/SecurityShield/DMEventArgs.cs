/*
 * Event data carrying a DMEventTypes command, set by the constructor or left at the enum's zero
 * default, plus an optional settable string.
 */
using System;

namespace SoldeRia.SecurityShield
{
	public class DMEventArgs : EventArgs
	{
		internal DMEventTypes m_type;
		private string extraParam;

		public DMEventArgs(DMEventTypes changeType)
		{
			m_type = changeType;
		}

		public DMEventArgs()
		{
		}

		public DMEventTypes Command {
			get	{ return m_type; }
		}

		public string ExtraParam {
			get	{ return extraParam; }
			set	{ extraParam = value; }
		}
    }
}
