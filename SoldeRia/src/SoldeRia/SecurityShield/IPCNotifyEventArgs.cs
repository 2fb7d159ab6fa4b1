/*
 * Event data carrying one IPCNotifications value; the only constructor always replaces the
 * UnlockProfile initializer.
 */
using System;

namespace SoldeRia.SecurityShield
{
	public class IPCNotifyEventArgs : EventArgs
	{
		internal IPCNotifications	m_notif = IPCNotifications.UnlockProfile;

		public IPCNotifyEventArgs(IPCNotifications notification)
		{
			m_notif = notification;
		}

		public IPCNotifications			Notification
		{
			get { return m_notif; }
		}
	}
}
