using System.ServiceModel;

namespace KGnTrecaBD.KactusDiscovery
{
    /// <summary>
    /// Builds the channel for contract T at net.tcp://{valueA}/{valueB}: valueA is the server's
    /// host:port, valueB the service's name. NetTcpBinding carries the session the contract demands;
    /// no security. Nothing is opened or retried here; KGnTreca does that.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
