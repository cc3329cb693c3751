// Stand-in for the inter-process library's interfaces: the server channel that
// ApplicationController forwards to, and one connection between two processes.
namespace AppModule.InterProcessComm
{
    public interface IChannelManager
    {
        void Initialize();
        void Stop();
        string HandleRequest(string request);
        bool Listen { get; set; }
        void WakeUp();
        void RemoveServerChannel(object param);
    }

    public interface IInterProcessConnection
    {
        void Connect();
        string Read();
        void Write(string text);
        void Close();
    }
}
