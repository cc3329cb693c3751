// Stand-in for the inter-process library's named pipe connections, over System.IO.Pipes (local
// sockets under Mono). Each message travels as a 4-byte length and then its UTF-8 bytes.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using AppModule.InterProcessComm;

namespace AppModule.NamedPipes
{
    public abstract class APipeConnection : IInterProcessConnection
    {
        protected PipeStream stream;

        public abstract void Connect();

        public string Read()
        {
            int length = BitConverter.ToInt32(ReadBytes(4), 0);
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        public void Write(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public void Close()
        {
            if (stream != null) stream.Dispose();
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0) throw new IOException("The pipe was closed before the whole message came.");
                read += n;
            }
            return data;
        }
    }

    public class ClientPipeConnection : APipeConnection
    {
        /// <summary>
        /// How long Connect waits for a listening server, in milliseconds.
        /// </summary>
        private const int ConnectTimeout = 3000;
        private string pipeName;
        private string server;

        public ClientPipeConnection(string pipeName, string server)
        {
            this.pipeName = pipeName;
            this.server = server;
        }

        public override void Connect()
        {
            NamedPipeClientStream client = new NamedPipeClientStream(server, pipeName, PipeDirection.InOut);
            stream = client;
            client.Connect(ConnectTimeout);
        }
    }

    public class ServerPipeConnection : APipeConnection
    {
        /// <summary>
        /// Opens the server end at once, so a client can connect before Connect is called.
        /// Several ends of one pipe may be open together.
        /// </summary>
        public ServerPipeConnection(string pipeName)
        {
            stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        /// <summary>
        /// Waits until a client connects.
        /// </summary>
        public override void Connect()
        {
            ((NamedPipeServerStream)stream).WaitForConnection();
        }
    }
}
