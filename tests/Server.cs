using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
	/// <summary>
	/// Starts the server stand-in (bin/ProfileServer.exe) on a port of this machine for the test
	/// that needs it, and points the client's SOAP URL setting at it.
	/// </summary>
	sealed class Server : IDisposable
	{
		private readonly Process process;

		public Server(int port)
		{
			string exe = Path.Combine(SoldeRia.Utility.GetAppDir(), "ProfileServer.exe");
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + port);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			process = Process.Start(info);
			for (int i = 0; i < 100 && !Listening(port); i++)
			{
				Thread.Sleep(100);
			}
			Environment.SetEnvironmentVariable("SHIELD_SOAP_URL", "http://127.0.0.1:" + port + "/solderia/services/smservice");
		}

		/// <summary>
		/// The next line the server printed (e.g. "backup token: ...").
		/// </summary>
		public string ReadLine()
		{
			return process.StandardOutput.ReadLine();
		}

		private static bool Listening(int port)
		{
			try
			{
				using (TcpClient client = new TcpClient("127.0.0.1", port))
				{
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SHIELD_SOAP_URL", "http://127.0.0.1:1/solderia/services/smservice");
			if (!process.HasExited)
			{
				process.Kill();
			}
			process.WaitForExit();
		}
	}

	/// <summary>
	/// A server that takes each connection and drops it two seconds later without an answer, so
	/// that an update is still in progress when the user cancels it.
	/// </summary>
	sealed class SlowServer : IDisposable
	{
		private readonly TcpListener listener;

		public SlowServer(int port)
		{
			listener = new TcpListener(System.Net.IPAddress.Loopback, port);
			listener.Start();
			listener.BeginAcceptTcpClient(Accept, null);
			Environment.SetEnvironmentVariable("SHIELD_SOAP_URL", "http://127.0.0.1:" + port + "/solderia/services/smservice");
		}

		private void Accept(IAsyncResult ar)
		{
			try
			{
				TcpClient client = listener.EndAcceptTcpClient(ar);
				listener.BeginAcceptTcpClient(Accept, null);
				Thread.Sleep(2000);
				client.Close();
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SHIELD_SOAP_URL", "http://127.0.0.1:1/solderia/services/smservice");
			listener.Stop();
		}
	}
}
