using System.ServiceModel;

namespace ValreviaDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            var direccion = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name));
            var enlace = new NetTcpBinding(SecurityMode.Transport);
            // TLS on the transport, with no client credential.
            enlace.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            var fabrica = new ChannelFactory<T>(enlace, direccion);
            Channel = fabrica.CreateChannel();
        }
    }
}
