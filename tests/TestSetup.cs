using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The parts share one profile, one registry key and the data files of the app folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A listener on the service's port (registry Syncval) that records what the launcher and the
	/// modules send, answers as the service does, and closes each connection.
	/// </summary>
	sealed class Listener : IDisposable
	{
		public const int Port = 11199;
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
		public readonly System.Collections.Generic.List<string> Received = new System.Collections.Generic.List<string>();
		public string Reply = string.Empty;

		public Listener()
		{
			UsePort();
			listener.Start();
			listener.BeginAcceptTcpClient(Accept, null);
		}

		/// <summary>
		/// Points ControllerClient at this port; it keeps the port it read last, so that is reset too.
		/// </summary>
		public static void UsePort()
		{
			SoldeRia.Utility.SetRegistryValue("Syncval", Port);
			object socket = Ui.Field<object>(SoldeRia.SecurityShield.ControllerClient.GetController(), "socket");
			socket.GetType().GetField("knownPort", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(socket, 0);
		}

		private void Accept(IAsyncResult ar)
		{
			TcpClient client;
			try
			{
				client = listener.EndAcceptTcpClient(ar);
				listener.BeginAcceptTcpClient(Accept, null);
			}
			catch (Exception)
			{
				return;
			}
			using (client)
			{
				NetworkStream stream = client.GetStream();
				StringBuilder text = new StringBuilder();
				byte[] buffer = new byte[256];
				int n;
				while (text.ToString().IndexOf("<EOF>") < 0 && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					text.Append(Encoding.ASCII.GetString(buffer, 0, n));
				}
				lock (Received)
				{
					Received.Add(text.ToString().Replace("<EOF>", ""));
				}
				byte[] reply = Encoding.ASCII.GetBytes(Reply);
				stream.Write(reply, 0, reply.Length);
			}
		}

		public void Dispose()
		{
			listener.Stop();
		}
	}

	static class Profile
	{
		/// <summary>
		/// Forgets the handlers that forms of earlier tests left on the profile's events: those
		/// forms are closed, and a reload would call them.
		/// </summary>
		public static void ForgetClosedForms()
		{
			foreach (string name in new[] { "ProfileReloaded", "ProfileModified" })
			{
				typeof(SoldeRia.SecurityShield.ProfileManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)
					.SetValue(SoldeRia.SecurityShield.ProfileManager.GetProfile(), null);
			}
		}
	}
}
