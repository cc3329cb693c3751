using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using AppModule.InterProcessComm;
using AppModule.NamedPipes;
using FileCopier.Controller;
using FileCopier.Data;
using FileCopier.Data.Requests;

namespace FileCopier.Server
{
    /// <summary>
    /// Server side of the pipe: a background thread waits for a client, reads its request,
    /// writes the answer of the Request handler back and waits for the next client.
    /// </summary>
    public class PipeManager : IChannelManager
    {
        private static object listenLocker = new Object();
        private readonly string pipeName;
        private RequestHandler eventRequest = null;
        private bool listen = false;
        /// <summary>
        /// The channel that waits for the next client, closed by WakeUp.
        /// </summary>
        private IInterProcessConnection serverChannel = null;

        public PipeManager(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public event RequestHandler Request
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventRequest += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventRequest -= value;
            }
        }

        /// <summary>
        /// Starts listening on the pipe on a background thread.
        /// </summary>
        public void Initialize()
        {
            Listen = true;
            Thread thread = new Thread(new ThreadStart(ListenThreadEntry));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// While true the listening thread waits for the next client; once false it ends.
        /// </summary>
        public bool Listen
        {
            get
            {
                lock (listenLocker)
                {
                    return listen;
                }
            }
            set
            {
                lock (listenLocker)
                {
                    listen = value;
                }
            }
        }

        private void ListenThreadEntry()
        {
            IInterProcessConnection channel = NewServerChannel();
            while (channel != null)
            {
                try
                {
                    channel.Connect();
                    string request = channel.Read();
                    string response = HandleRequest(request);
                    channel.Write(response);
                    // Once a ShutDown request is answered, the server ends as Quit ends it, on the
                    // window's thread: Mono closes the forms on the thread that calls Exit.
                    Response answer = DataSerializer<Response>.ParseXml(response);
                    if (answer != null && answer.NeedShutDown)
                    {
                        Application.OpenForms[0].BeginInvoke(new MethodInvoker(Application.Exit));
                    }
                }
                catch (Exception ex)
                {
                    if (Listen)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }
                // The next channel opens before this one closes, so a client that comes in
                // between is not turned away.
                IInterProcessConnection next = Listen ? NewServerChannel() : null;
                RemoveServerChannel(channel);
                channel = next;
            }
        }

        private IInterProcessConnection NewServerChannel()
        {
            IInterProcessConnection channel = new ServerPipeConnection(pipeName);
            lock (listenLocker)
            {
                serverChannel = channel;
            }
            return channel;
        }

        /// <summary>
        /// Gives the Request handler's answer, or an empty string when nobody subscribed.
        /// </summary>
        public string HandleRequest(string request)
        {
            RequestHandler handler = eventRequest;
            return handler == null ? string.Empty : handler(request);
        }

        /// <summary>
        /// Frees the resources associated with a server channel.
        /// </summary>
        public void RemoveServerChannel(Object param)
        {
            IInterProcessConnection channel = param as IInterProcessConnection;
            if (channel != null)
            {
                channel.Close();
            }
        }

        /// <summary>
        /// Wakes the listening thread by closing the channel it waits on.
        /// </summary>
        public void WakeUp()
        {
            IInterProcessConnection channel = null;
            lock (listenLocker)
            {
                channel = serverChannel;
            }
            RemoveServerChannel(channel);
        }

        public void Stop()
        {
            Listen = false;
            WakeUp();
        }
    }
}
