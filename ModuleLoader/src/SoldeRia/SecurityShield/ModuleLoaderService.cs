using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExtensionAPI;
using Shared;

namespace SoldeRia.SecurityShield
{
	/// <summary>
	/// The background service (ModuleLoader.exe): hosts the modules, the Scheduler and the
	/// SIMManager, and answers the ControllerClient of the launcher and the module screens on
	/// 127.0.0.1 ("com:", "status:", "restore:", each ending "&lt;EOF&gt;").
	/// </summary>
	public class ModuleLoaderService
	{
		private const int DefaultPort = 11100;
		// A file the user restores from quarantine is not scanned again for this long.
		private static readonly TimeSpan RestoreExclusion = new TimeSpan(0, 5, 0);

		private ModuleLoader m_loader = new ModuleLoader();
		private ProfileManager m_profman = ProfileManager.GetProfile();
		private Scheduler m_scheduler = Scheduler.GetInstance();
		private SIMManager m_sim;
		private Queue<Commands> m_pending = new Queue<Commands>();

		public static void Main()
		{
			ModuleLoaderService service = new ModuleLoaderService();
			service.Start();
			service.Listen(GetPort());
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// The port in registry Syncval, else the default, which is then stored for the clients.
		/// </summary>
		internal static int GetPort()
		{
			int port = Utility.GetRegistryValue("Syncval", 0);
			if (port == 0)
			{
				port = DefaultPort;
				Utility.SetRegistryValue("Syncval", port);
			}
			return port;
		}

		/// <summary>
		/// Starts the allowed modules (while the licence is valid) and applies the profile, then
		/// sets the Scheduler and the SIMManager going.
		/// </summary>
		public void Start()
		{
			m_loader.CommandDelegate = new SendCommandDelegate(Dispatch);
			Dispatch(Commands.Init);

			m_scheduler.TimerHit += new CommandDelegate(Dispatch);
			ScheduleSettingsUpdate();
			m_scheduler.QuickTimerCheck();

			m_sim = new SIMManager();
			m_sim.CommandDelegate = new SendCommandDelegate(Dispatch);
			m_sim.ProcessProfile(m_sim.GetSimState());
		}

		/// <summary>
		/// The settings are asked of the server every period of the profile; never for 0 hours.
		/// </summary>
		private void ScheduleSettingsUpdate()
		{
			m_scheduler.UnregisterRecurringEvent(Commands.sh_get_settings, true);
			if (m_profman.UpdatePeriodHours > 0)
			{
				m_scheduler.RegisterRecurringEvent(new TimeSpan(m_profman.UpdatePeriodHours, 0, 0), Commands.sh_get_settings);
			}
		}

		#region Listener
		/// <summary>
		/// Answers each connection on 127.0.0.1:port on a thread of its own; the commands run on
		/// another, one after another.
		/// </summary>
		public void Listen(int port)
		{
			Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
			listener.Listen(10);

			Thread accept = new Thread(delegate()
			{
				while (true)
				{
					Answer(listener.Accept());
				}
			});
			accept.IsBackground = true;
			accept.Start();

			Thread worker = new Thread(Work);
			worker.IsBackground = true;
			worker.Start();
		}

		/// <summary>
		/// Reads the message up to "&lt;EOF&gt;", replies, and closes the connection: the client
		/// waits for the close.
		/// </summary>
		private void Answer(Socket handler)
		{
			try
			{
				StateObject state = new StateObject();
				handler.ReceiveTimeout = 5000;
				string content = string.Empty;
				while (content.IndexOf("<EOF>") < 0)
				{
					int bytesRead = handler.Receive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None);
					if (bytesRead == 0)
					{
						break;
					}
					state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));
					content = state.sb.ToString();
				}
				if (content.IndexOf("<EOF>") >= 0)
				{
					string reply = Reply(content.Substring(0, content.IndexOf("<EOF>")));
					handler.Send(Encoding.ASCII.GetBytes(reply));
				}
			}
			catch (Exception ex)
			{
				FileManagement.Log("ModuleLoader", ex.Message);
			}
			finally
			{
				try
				{
					handler.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException)
				{
				}
				handler.Close();
			}
		}

		/// <summary>
		/// "com:" is queued for the worker, so that a module that sends a command back while
		/// it runs is answered; "restore:" and "status:" are done before the reply. Returns the
		/// reply text ("" for none).
		/// </summary>
		private string Reply(string message)
		{
			int colon = message.IndexOf(':');
			if (colon < 0)
			{
				return string.Empty;
			}
			string arg = message.Substring(colon + 1);
			switch (message.Substring(0, colon))
			{
				case "com":
					Post((Commands)Convert.ToInt32(arg));
					break;
				case "restore":
					m_loader.SetTemporaryScanningExclusion(arg, DateTime.Now.Add(RestoreExclusion));
					break;
				case "status":
					return GetStatus((Filters)Convert.ToInt32(arg)).ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// The state of the filter: 1 on, 0 off, or Errors.FeatureOff when its module is not loaded.
		/// </summary>
		public int GetStatus(Filters filter)
		{
			IPGModule pg = m_loader.GetModule("PGModule") as IPGModule;
			switch (filter)
			{
				case Filters.AntiVirus:
					if (m_loader.GetModule("AVModule") != null)
					{
						return m_loader.GetFileScanningStatus();
					}
					break;
				case Filters.Calls:
					if (pg != null)
					{
						return pg.CallBlock ? 1 : 0;
					}
					break;
				case Filters.Messages:
					if (pg != null)
					{
						return pg.MessageBlock ? 1 : 0;
					}
					break;
			}
			return (int)Errors.FeatureOff;
		}

		private void Post(Commands command)
		{
			lock (m_pending)
			{
				m_pending.Enqueue(command);
				Monitor.Pulse(m_pending);
			}
		}

		private void Work()
		{
			while (true)
			{
				Commands command;
				lock (m_pending)
				{
					while (m_pending.Count == 0)
					{
						Monitor.Wait(m_pending);
					}
					command = m_pending.Dequeue();
				}
				Dispatch(command);
			}
		}
		#endregion

		#region Dispatcher
		/// <summary>
		/// Does what the command names. Commands from the listener, the modules, the Scheduler and
		/// the SIMManager all come here; a failure is logged.
		/// </summary>
		public void Dispatch(Commands command)
		{
			try
			{
				switch (command)
				{
					case Commands.ReloadProfileFromFile:
					case Commands.sh_reload_profile:
					case Commands.sh_get_profile:
					case Commands.refreshProfile:
						m_profman.LoadProfileFromFile();
						ScheduleSettingsUpdate();
						if (Licensed())
						{
							ApplyProfile();
						}
						break;
					case Commands.Init:
					case Commands.sh_reload_modules:
						StartModules();
						break;
					case Commands.RevokeLicense:
						FileManagement.Log("ModuleLoader", "Protection stopped, licence: " + m_profman.GetLicenseState());
						StopProtection();
						break;
					case Commands.ReloadAVDatabase:
					case Commands.Reinit:
						m_loader.ReloadAVDB();
						break;
					case Commands.ReloadFilterLists:
					case Commands.PassPGEvent:
						m_loader.ReloadPGData();
						break;
					case Commands.ReloadSettings:
						m_profman.LoadProfileFromFile();
						if (Licensed())
						{
							ApplySettings();
						}
						break;
					case Commands.SetFireWall:
						m_loader.SetFireWall();
						break;
					case Commands.PauseScanning:
						m_loader.PauseCardScans(true);
						break;
					case Commands.ResumeScanning:
						m_loader.PauseCardScans(false);
						break;
					case Commands.sh_get_settings:
						UpdateResult result = new UpdateResult();
						result.UpdateCompleted += new UpdateResultCompleteDelegate(SettingsUpdated);
						m_profman.GetUpdateAllSettings(result);
						break;
					case Commands.ResumeScheduledCommand:
						m_scheduler.QuickTimerCheck();
						break;
					default:
						// doNothing, and what no module here serves (GPS, e-mail, wipe, password,
						// server list, logs)
						FileManagement.Log("ModuleLoader", "Command not served: " + command);
						break;
				}
			}
			catch (Exception ex)
			{
				FileManagement.Log("ModuleLoader", command + ": " + ex.Message);
			}
		}

		private void SettingsUpdated(UpdateResult result)
		{
			if (result.success)
			{
				m_loader.ReloadAVDB();
				if (Licensed())
				{
					ApplyProfile();
				}
			}
			else
			{
				FileManagement.Log("sh_get_settings", result.ErrorMessage);
			}
		}
		#endregion

		#region Modules
		private bool Licensed()
		{
			return m_profman.GetLicenseState() == LicenseStates.Valid;
		}

		/// <summary>
		/// Stops what runs, then, only while the licence is valid, starts the modules again.
		/// </summary>
		private void StartModules()
		{
			m_profman.LoadProfileFromFile();
			StopProtection();
			if (!Licensed())
			{
				FileManagement.Log("ModuleLoader", "Modules not started, licence: " + m_profman.GetLicenseState());
				return;
			}
			LoadModules();
		}

		/// <summary>
		/// Starts each module file found that the profile allows, and applies the profile.
		/// </summary>
		internal void LoadModules()
		{
			m_loader.FindModules();
			if (m_profman.AVLoadAllowed) { m_loader.StartModule("AVModule"); }
			if (m_profman.FWLoadAllowed) { m_loader.StartModule("FWModule"); }
			if (m_profman.PGLoadAllowed) { m_loader.StartModule("PGModule"); }
			if (m_profman.SCLoadAllowed) { m_loader.StartModule("SCModule"); }
			if (m_profman.BRLoadAllowed) { m_loader.StartModule("BRModule"); }
			ApplyProfile();
		}

		private void ApplyProfile()
		{
			m_loader.SetFileScanning(m_profman.FileScanning);
			m_loader.SetCardScanning(m_profman.CardScanning);
			ApplySettings();
			m_loader.SetFireWall();
		}

		/// <summary>
		/// The blocking switches, then the lists (the PG module loads them only while a filter is on).
		/// </summary>
		private void ApplySettings()
		{
			m_loader.SetCallFiltering(m_profman.CallBlocking);
			m_loader.SetMessageFiltering(m_profman.MessageBlocking);
			m_loader.SetShortcodeFiltering(m_profman.ShortcodeBlocking);
			m_loader.ReloadPGData();
		}

		/// <summary>
		/// Every filter off; the firewall module turns itself off without a valid licence.
		/// </summary>
		private void StopProtection()
		{
			m_loader.SetFileScanning(false);
			m_loader.SetCardScanning(false);
			m_loader.SetCallFiltering(false);
			m_loader.SetMessageFiltering(false);
			m_loader.SetShortcodeFiltering(false);
			m_loader.SetFireWall();
		}
		#endregion
	}
}
