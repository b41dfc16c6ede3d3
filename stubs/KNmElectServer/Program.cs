// Stand-in for the KNmElect application server, not the real server: a WCF service on Mono
// that answers each call of IKNmElectWCF from the call's own input and its session, so that
// KNmElect can be run and tested here. Start: mono KNmElectServer.exe HOST PORT CERTIFICATE.pfx
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KNmElectBD.ServiceReference;

namespace KNmElectServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, Namespace = "http://valrevia")]
    public class KNmElectServidor : IKNmElectWCF
    {
        static readonly Dictionary<string, List<object>> registros = new Dictionary<string, List<object>>();
        static int contadorRMT;
        string usuario;
        object empresa;

        void VerificaIngreso()
        {
            if (usuario == null)
                throw new FaultException("Debe ingresar al sistema");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave no ingresados";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificaIngreso();
            lock (registros)
            {
                if (!registros.ContainsKey(ProviderName))
                    registros[ProviderName] = new List<object>();
                registros[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            OwnerData = usuario;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificaIngreso();
            object[] datos;
            lock (registros)
            {
                if (!registros.ContainsKey(ProviderName))
                    throw new FaultException("El proveedor " + ProviderName + " no tiene registros");
                datos = (Count >= 0 ? registros[ProviderName].Take(Count) : registros[ProviderName]).ToArray();
            }
            RecsOut = datos.Length;
            OwnerData = usuario;
            return datos;
        }

        public object AS_GetProviderNames()
        {
            VerificaIngreso();
            lock (registros)
                return string.Join(",", registros.Keys);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            VerificaIngreso();
            return Data;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            VerificaIngreso();
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            VerificaIngreso();
            return new object[] { ProviderName, Row, RequestType };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            VerificaIngreso();
            Params = new object[] { ProviderName, CommandText };
            OwnerData = usuario;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificaIngreso();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificaIngreso();
            Console.WriteLine("Salida del programa {0}, usuario {1}", pStCodProg, usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificaIngreso();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificaIngreso();
            return Interlocked.Increment(ref contadorRMT);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificaIngreso();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificaIngreso();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }

    // Mono ignores [ServiceKnownType] on synchronous operations: object[] is given as known type here.
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    // Mono's fault replies carry no RelatesTo, and the client would wait until its timeout.
    class ManejadorErrores : IErrorHandler, IServiceBehavior, IDispatchMessageInspector
    {
        [ThreadStatic] static UniqueId idSolicitud;

        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var falla = MessageFault.CreateFault(new FaultCode("Receiver"), error.Message);
            fault = Message.CreateMessage(version, falla, "http://www.w3.org/2005/08/addressing/soap/fault");
            var contexto = OperationContext.Current;
            fault.Headers.RelatesTo = contexto != null ? contexto.IncomingMessageHeaders.MessageId : idSolicitud;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            idSolicitud = request.Headers.MessageId;
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState) { }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher canal in serviceHostBase.ChannelDispatchers)
            {
                canal.ErrorHandlers.Add(this);
                foreach (var punto in canal.Endpoints)
                    punto.DispatchRuntime.MessageInspectors.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
    }

    // Mono's net.tcp has no TLS: this takes the client's preamble, answers its upgrade request
    // with TLS under the server's certificate, and hands the preamble and the rest on to the service.
    // Preamble records: 0x00 version, 0x01 mode, 0x02 via, 0x03 and 0x04 encoding, 0x09 upgrade
    // request (answered by 0x0A), 0x0C end.
    static class PuertaTls
    {
        public static void Atender(TcpClient cliente, int puertoServicio, X509Certificate2 certificado)
        {
            using (cliente)
            using (var servicio = new TcpClient(IPAddress.Loopback.ToString(), puertoServicio))
            {
                Stream entrada = cliente.GetStream();
                var preambulo = new MemoryStream();
                bool cifrado = false;
                int tipo;
                while ((tipo = Leer(entrada, 1)[0]) != 0x0C)
                {
                    if (tipo > 0x04 && (tipo != 0x09 || cifrado))
                        return;
                    var resto = tipo == 0x00 ? Leer(entrada, 2) : tipo == 0x01 || tipo == 0x03 ? Leer(entrada, 1) : LeerTexto(entrada);
                    if (tipo == 0x09)
                    {
                        entrada.WriteByte(0x0A);
                        var tls = new SslStream(entrada);
                        tls.AuthenticateAsServer(certificado);
                        entrada = tls;
                        cifrado = true;
                        continue;
                    }
                    preambulo.WriteByte((byte)tipo);
                    preambulo.Write(resto, 0, resto.Length);
                }
                if (!cifrado)
                    return;
                preambulo.WriteByte(0x0C);
                var salida = servicio.GetStream();
                salida.Write(preambulo.ToArray(), 0, (int)preambulo.Length);
                var respuestas = new Thread(() => { try { salida.CopyTo(entrada); } catch (Exception) { } cliente.Close(); });
                respuestas.Start();
                try { entrada.CopyTo(salida); } catch (Exception) { }
                servicio.Close();
                respuestas.Join();
            }
        }

        static byte[] Leer(Stream flujo, int largo)
        {
            var datos = new byte[largo];
            for (int leidos = 0, n; leidos < largo; leidos += n)
                if ((n = flujo.Read(datos, leidos, largo - leidos)) == 0)
                    throw new EndOfStreamException();
            return datos;
        }

        // A record's text with its length ahead of it, a 7-bit encoded int, as they came.
        static byte[] LeerTexto(Stream flujo)
        {
            var registro = new MemoryStream();
            int largo = 0, b, corrimiento = 0;
            do
            {
                b = Leer(flujo, 1)[0];
                registro.WriteByte((byte)b);
                largo |= (b & 0x7F) << corrimiento;
                corrimiento += 7;
            } while ((b & 0x80) != 0);
            registro.Write(Leer(flujo, largo), 0, largo);
            return registro.ToArray();
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            var direccion = string.Format("net.tcp://{0}:{1}/IKNmElectWCF", args[0], args[1]);
            var certificado = new X509Certificate2(args[2], "");
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puertoServicio = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            var host = new ServiceHost(typeof(KNmElectServidor));
            var punto = host.AddServiceEndpoint(typeof(IKNmElectWCF), new NetTcpBinding(SecurityMode.None), direccion,
                new Uri(string.Format("net.tcp://{0}:{1}/IKNmElectWCF", IPAddress.Loopback, puertoServicio)));
            foreach (var operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorErrores());
            host.Open();
            var escucha = new TcpListener(Dns.GetHostAddresses(args[0])[0], int.Parse(args[1]));
            escucha.Start();
            Console.WriteLine("KNmElectServer escuchando en " + direccion);
            while (true)
            {
                var cliente = escucha.AcceptTcpClient();
                new Thread(() =>
                {
                    try { PuertaTls.Atender(cliente, puertoServicio, certificado); }
                    catch (Exception error) { Console.Error.WriteLine(error.Message); }
                }).Start();
            }
        }
    }
}
