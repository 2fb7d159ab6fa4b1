/*
 * Holds state for one asynchronous socket read: the socket, a 256-byte receive buffer, and the
 * text received so far.
 */
using System.Text;
using System.Net.Sockets;

namespace SoldeRia.SecurityShield
{
    public class StateObject
    {
        public Socket workSocket = null; // Client socket.
        public const int BufferSize = 256;
        // receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();
    }
}
