using System;

using Shared;

namespace SoldeRia.BR
{
	/// <summary>
	/// The backup and restore module as the service hosts it: the work is DeviceUtility's.
	/// </summary>
	public class BRModule : IBRModule, ICommandPasser
	{
		SendCommandDelegate m_comDel;

		public Shared.SendCommandDelegate CommandDelegate
		{
			set { this.m_comDel = value; }
		}

		public bool BackupData()
		{
			return new DeviceUtility().Backup();
		}

		public bool RestoreData(string token)
		{
			return new DeviceUtility().Restore(token);
		}

		public string Name
		{
			get { return "Backup and Restore"; }
		}
	}
}
