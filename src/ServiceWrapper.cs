using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the client channel to the application server at
    /// net.tcp://pStServidor:pStPuerto/KNmDesprWCF. The contract requires a session, which net.tcp
    /// carries.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            ChannelFactory<T> locFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/KNmDesprWCF"));
            Channel = locFactory.CreateChannel();
        }
    }
}
