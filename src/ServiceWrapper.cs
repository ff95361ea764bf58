using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the channel to the service: valueA is the host name and valueB the port. The
    /// endpoint is net.tcp://valueA:valueB/ followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name));
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
