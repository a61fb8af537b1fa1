// Stand-in for the maker's KactusDiscovery library, which finds the application server and opens
// the channel to it and can't be had here. This one opens a plain WCF channel to
// net.tcp://{valueA}/{valueB}, valueA being the server's host:port and valueB the service's name.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
