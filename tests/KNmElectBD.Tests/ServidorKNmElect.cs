using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace KNmElectBD.Tests
{
    // Runs the stand-in server (stubs/KNmElectServer) under mono on a free loopback port.
    public sealed class ServidorKNmElect : IDisposable
    {
        Process proceso;
        public string Puerto { get; }
        public List<string> Salida { get; } = new List<string>();

        public ServidorKNmElect()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
            escucha.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            var exe = typeof(ServidorKNmElect).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ServidorKNmElect").Value;
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", new[] { exe, "127.0.0.1", Puerto }) { RedirectStandardOutput = true } };
            var escuchando = new ManualResetEventSlim();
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
            Assert.Equal(0, knm.ProgramLogin(new object[] { usuario, "secreta" }, out _, out _));
            return knm;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
