using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using SoldeRia;

namespace SoldeRia.SecurityShield
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public class ProcessInfo													 
	{
		public IntPtr hProcess; 
		public IntPtr hThread;
		public int ProcessId;
		public int ThreadId; 
	}
	/// <summary>
	/// Encapsulates an asynchronous client socket.
	/// </summary>
	public class AsynchronousClient
	{
		// If set, will forgo searching the SoldeRia.Utility.GetRegistryValue("Syncval", 0);
		int knownPort = 0;
		// ManualResetEvent instances signal completion.
		private static ManualResetEvent connectDone = new ManualResetEvent(false);
		private static ManualResetEvent sendDone = new ManualResetEvent(false);
		private static ManualResetEvent receiveDone = new ManualResetEvent(false);
		// The response from the remote device.
		private static string response = String.Empty;
		private int minPort = 11100;
		private int maxPort = 13000;
		
		[System.Runtime.InteropServices.DllImport("CoreDll.DLL", SetLastError=true)]
		private static extern int CreateProcess(string imageName, 
			string cmdLine , IntPtr lpProcessAttributes,   
			IntPtr lpThreadAttributes, 
			int boolInheritHandles, int dwCreationFlags,  
			IntPtr lpEnvironment, IntPtr lpszCurrentDir,  
			byte[] si, 
			ProcessInfo pi);
		private static void ConnectCallback(IAsyncResult ar) {
			
			try {
				// Retrieve the socket from the state object.
				Socket client = (Socket) ar.AsyncState;
				
				// not connected, let's go
				if(!client.Connected)
				{
					// Signals even when not connected so SendMessage's WaitOne does not block
					// forever; the caller checks Connected itself.
					connectDone.Set();
					return;
				}

				// Complete the connection.
				client.EndConnect(ar);

				// Signal that the connection has been made.
				connectDone.Set();
			} catch(SocketException) {
				// A failed connect lands here without setting connectDone, so the wait in
				// SendMessage relies on the earlier branch being taken.
			}
			return;
		}//end ConnectCallback

		public static bool CreateProcess(string ExeName, string CmdLine, ProcessInfo pi)
		{
			// A null pi gets a local object, so the caller never sees the process and thread
			// handles.
			if(pi == null) {
				pi = new ProcessInfo();
			}
			// Zeroed 128-byte buffer passed as the startup-info argument; CoreDll.DLL's
			// CreateProcess returns 0 when the process could not be created.
			byte[] StartInfo = new byte[128];
			return CreateProcess(ExeName,CmdLine,
				IntPtr.Zero,IntPtr.Zero,0,0,IntPtr.Zero,IntPtr.Zero,StartInfo,pi) != 0;
		}
		private static void Receive(Socket client) {
			try {
				// Create the state object.
				StateObject state = new StateObject();
				state.workSocket = client;

				// Begin receiving the data from the remote device.
				client.BeginReceive(state.buffer , 0, StateObject.BufferSize, 0,
					new AsyncCallback(ReceiveCallback), state);
			} 
			catch {
				receiveDone.Set();
			}
		}

		private static void ReceiveCallback( IAsyncResult ar ) {
			try {
				// Retrieve the state object and the client socket
				// from the asynchronous state object.
				StateObject state = (StateObject) ar.AsyncState;
				Socket client = state.workSocket;

				// Read data from the remote device.
				int bytesRead = client.EndReceive(ar);

				if (bytesRead > 0) {
					// There might be more data, so store the data received so far.
					state.sb.Append(Encoding.ASCII.GetString(state.buffer,0,bytesRead));

					// Get the rest of the data. 
					client.BeginReceive(state.buffer,0,StateObject.BufferSize,0,
						new AsyncCallback(ReceiveCallback), state);
				}
				else {
					// All the data has arrived; put it in response.
					if (state.sb.Length > 0) {
						// An empty reply leaves response holding the previous call's value.
						response = state.sb.ToString();
					}
					// Signal that all bytes have been received.
					receiveDone.Set();
				}
			} 
			catch {
				// A failed read still ends the wait; SendMessage sees the socket disconnected.
				receiveDone.Set();
			}
		}//end ReceiveCallback		

		private static void Send(Socket client, String data) {
			// Convert the string data to byte data using ASCII encoding.
			byte[] byteData = Encoding.ASCII.GetBytes(data);

			// Begin sending the data to the remote device.
			client.BeginSend(byteData, 0, byteData.Length, 0,
				new AsyncCallback(SendCallback), client);
		}

		private static void SendCallback(IAsyncResult ar) {
			try {

				// Retrieve the client socket from the state object.
				Socket client = (Socket) ar.AsyncState;

				// Complete sending the data to the remote device.
				client.EndSend(ar);

				// Signal that all bytes have been sent.
				sendDone.Set();
			} 
			catch {
				sendDone.Set();
			}
		}//end SendCallback

		/// <summary>
		/// The circus of connect, send, response, disconnect
		///   forget async getting into the buggy area of threading context
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public bool SendMessage(string msg) 
		{
			// clear all events
			try 
			{
				// The events and response are static, so every instance shares them and two
				// concurrent SendMessage calls would signal each other's waits.
				connectDone.Reset();
				sendDone.Reset();
				receiveDone.Reset();
			}
			catch(System.ObjectDisposedException) 
			{
				return false;
			}

			IPAddress ip = IPAddress.Loopback;
			bool bFirst = false;

			// Placeholder endpoint; it is replaced below whenever a port is found.
			IPEndPoint remoteEP = new IPEndPoint(ip, 65535); 
			Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			// A nonzero knownPort from an earlier call wins over the registry value; zero from
			// both means the port range is tried instead.
			int portNum = this.knownPort != 0 ? this.knownPort : 
				SoldeRia.Utility.GetRegistryValue("Syncval", 0);
		
			// if we found the key, then we don't need to search
			// if we can't init the endpoint the reason is unknown but try it too, has happened
			if(portNum != 0)
			{
				try 
				{
					// Constructing an IPEndPoint does not contact the service, so reaching this
					// line only means the port number is accepted, not that anything listens on
					// it.
					remoteEP = new IPEndPoint(ip, portNum);
					bFirst = true;
					this.knownPort = portNum;
				}
				catch(System.Net.Sockets.SocketException) 
				{
					bFirst = false;
				}
			}//end first

			if(!bFirst) 
			{
				// guess at it then
				for(portNum = this.minPort; portNum <= this.maxPort; portNum++) 
				{
					try 
					{
						// The first port that builds an endpoint ends the loop, so in practice
						// this picks minPort (11100) and never probes the rest of the range.
						remoteEP = new IPEndPoint(ip, portNum);
						this.knownPort = portNum;
					}
					catch(System.Net.Sockets.SocketException) 
					{
						bFirst = false;
						continue;
					}
					break;
				}//end for
			}//end if

			try 
			{
				client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
				connectDone.WaitOne();

				if(!client.Connected) 
				{
					connectDone.Reset();
					return false;
				}
				// The service is expected to read until this marker; the text is sent as ASCII, so
				// non-ASCII characters do not survive.
				msg += "<EOF>";
				Send(client,msg);
				sendDone.WaitOne();
				Receive(client);
				// Completes only when the peer closes its side (a zero-byte read), not when the
				// reply marker arrives.
				receiveDone.WaitOne();
				// A send or read that failed leaves the socket disconnected and the reply lost.
				if(!client.Connected) 
				{
					client.Close();
					return false;
				}
				client.Shutdown(SocketShutdown.Both);
				client.Close();
				return true;
			}
			catch(Exception e ) 
			{
				System.Windows.Forms.MessageBox.Show(e.Message, "cli.SendMessage Exception",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button1);
				return false;
			}
		}//end SendMessage

		/// <summary>
		/// create a new thing with this and manully verify in case of failure
		/// </summary>
		public AsynchronousClient()
		{
		}


		/// <summary>
		/// Returns the last stored reply without waiting; use GetResponse to block until a receive
		/// finishes.
		/// </summary>
		public string Response
		{
			get
			{
				return response;
			}
		}

		public string GetResponse()
		{
			// receiveDone stays set after a receive until the next SendMessage resets it, so this
			// returns at once for a finished exchange.
			receiveDone.WaitOne();
			return AsynchronousClient.response;
		}

	}//end class
}
