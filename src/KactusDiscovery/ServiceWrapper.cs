using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Joins a client to its application server: host and port name the server as a Midas client
    /// names it, and the service listens at net.tcp://host:port/ under the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            this.Channel = factory.CreateChannel();
        }
    }
}
