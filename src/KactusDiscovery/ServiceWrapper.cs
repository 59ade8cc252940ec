using System.ServiceModel;

namespace KGnTrecaBD.KactusDiscovery
{
    /// <summary>
    /// Builds the channel for contract T at net.tcp://{serverAddress}/{serviceName}: serverAddress is
    /// the server's host:port. NetTcpBinding carries the session the contract demands; no security.
    /// Nothing is opened or retried here; KGnTreca does that.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string serverAddress, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + serverAddress + "/" + serviceName));
            Channel = factory.CreateChannel();
        }
    }
}
