using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace KNmElectBD.Tests
{
    // Runs the stand-in server (stubs/KNmElectServer) under mono on a free loopback port, with a
    // certificate that the current user trusts while the tests run.
    public sealed class ServidorKNmElect : IDisposable
    {
        /// <summary>
        /// Created once per test process and shared by every instance, including ones that restart
        /// their server.
        /// </summary>
        static readonly string archivoCertificado = CrearCertificado();
        Process proceso;
        public string Puerto { get; }
        public List<string> Salida { get; } = new List<string>();

        public ServidorKNmElect()
        {
            // Binding to port 0 makes the system pick a free port, which is read and released for
            // the server to take.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
            escucha.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // The server's path comes from the assembly metadata entry "ServidorKNmElect"; Single
            // throws when that entry is missing or repeated.
            var exe = typeof(ServidorKNmElect).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ServidorKNmElect").Value;
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", new[] { exe, "127.0.0.1", Puerto, archivoCertificado }) { RedirectStandardOutput = true } };
            var escuchando = new ManualResetEventSlim();
            // The server prints its first line only after its listeners are open, so any line
            // marks it as ready; the null that ends the output is skipped.
            proceso.OutputDataReceived += (s, e) => { if (e.Data == null) return; lock (Salida) Salida.Add(e.Data); escuchando.Set(); };
            proceso.Start();
            proceso.BeginOutputReadLine();
            if (!escuchando.Wait(TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("KNmElectServer no inició");
        }

        public KNmElect Conectar(string usuario = "ana")
        {
            var knm = new KNmElect();
            knm.Set_Appserver("127.0.0.1", Puerto);
            // Asserts the login succeeded, so a test gets back only a logged-in KNmElect.
            Assert.Equal(0, knm.ProgramLogin(new object[] { usuario, "secreta" }, out _, out _));
            return knm;
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process is gone before a restart reuses the port.
            proceso.Kill();
            proceso.WaitForExit();
        }

        static string CrearCertificado()
        {
            using var clave = RSA.Create(2048);
            var solicitud = new CertificateRequest("CN=127.0.0.1", clave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var nombres = new SubjectAlternativeNameBuilder();
            nombres.AddIpAddress(IPAddress.Loopback);
            solicitud.CertificateExtensions.Add(nombres.Build());
            var certificado = solicitud.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            var archivo = Path.GetTempFileName();
            // Exported with an empty password, which is the one the server uses to load it.
            File.WriteAllBytes(archivo, certificado.ExportPkcs12(Pkcs12ExportPbeParameters.Pkcs12TripleDesSha1, ""));
            // Trusted as a root for the current user until the process exits, when it is removed
            // and the file deleted.
            var almacen = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            almacen.Open(OpenFlags.ReadWrite);
            almacen.Add(X509CertificateLoader.LoadCertificate(certificado.RawData));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { almacen.Remove(certificado); File.Delete(archivo); };
            return archivo;
        }
    }
}
