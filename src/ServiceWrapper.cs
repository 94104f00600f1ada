using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the client channel to the application server at net.tcp://valueA:valueB/KNmDesprWCF,
    /// where valueA is the server's host and valueB its port. The contract requires a session,
    /// which net.tcp carries.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> locFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmDesprWCF"));
            Channel = locFactory.CreateChannel();
        }
    }
}
