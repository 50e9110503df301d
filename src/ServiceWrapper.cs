using System.ServiceModel;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server: direccion is its address as host:port and
    /// servicio the name of the service there.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel;

        public ServiceWrapper(string direccion, string servicio)
        {
            // net.tcp carries the session that the contract requires; the quotas are lifted so
            // that whole data packets go through.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            Channel = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + direccion + "/" + servicio)).CreateChannel();
        }
    }
}
