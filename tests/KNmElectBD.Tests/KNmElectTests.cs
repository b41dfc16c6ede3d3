using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmElectBD.Tests
{
    public class KNmElectTests : IClassFixture<ServidorKNmElect>
    {
        readonly ServidorKNmElect servidor;

        public KNmElectTests(ServidorKNmElect servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_Aceptado()
        {
            using var knm = new KNmElect();
            knm.Set_Appserver("127.0.0.1", servidor.Puerto);
            // The server accepts any non-empty user and password and returns 0, with the user name
            // first in dataOUT.
            Assert.Equal(0, knm.ProgramLogin(new object[] { "ana", "secreta" }, out object dataOUT, out _));
            Assert.Equal("ana", ((object[])dataOUT)[0]);
        }

        [Fact]
        public void ProgramLogin_ClaveVacia_Rechazado()
        {
            using var knm = new KNmElect();
            knm.Set_Appserver("127.0.0.1", servidor.Puerto);
            // An empty password makes the server answer 1 with error text, and no session user is
            // set.
            Assert.Equal(1, knm.ProgramLogin(new object[] { "ana", "" }, out _, out string txtError));
            Assert.NotEmpty(txtError);
        }

        [Fact]
        public void AS_ApplyUpdates_SeLeeConGetRecordsYGetProviderNames()
        {
            using var knm = servidor.Conectar();
            object ownerData = null;
            // The server returns null, and the test expects KNmElect to hand it on as
            // DBNull.Value; OwnerData comes back as the session user, "ana" from Conectar.
            Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates("Clientes", "fila 1", 0, out int errores, ref ownerData));
            Assert.Equal(0, errores);
            Assert.Equal("ana", ownerData);
            knm.AS_ApplyUpdates("Clientes", "fila 2", 0, out _, ref ownerData);

            object parametros = new object[] { "p" };
            // Count 1 makes the server Take the first stored delta, so "fila 1" is returned even
            // though "fila 2" was added after it.
            var registros = knm.AS_GetRecords("Clientes", 1, out int recsOut, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { "fila 1" }, registros);
            Assert.Equal(1, recsOut);
            Assert.Contains("Clientes", ((string)knm.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void OtrasLlamadasDeIAppServer()
        {
            using var knm = servidor.Conectar();
            object ownerData = "od";
            // The server echoes its inputs: GetParams gives provider and OwnerData, RowRequest
            // gives provider, row and request type, and DataRequest gives Data as sent.
            Assert.Equal(new object[] { "Prov", "od" }, knm.AS_GetParams("Prov", ref ownerData));
            Assert.Equal(new object[] { "Prov", "fila", 3 }, knm.AS_RowRequest("Prov", "fila", 3, ref ownerData));
            Assert.Equal(new object[] { 1, "dos" }, knm.AS_DataRequest("Prov", new object[] { 1, "dos" }));
            object parametros = null;
            knm.AS_Execute("Prov", "update x", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "Prov", "update x" }, parametros);
        }

        [Fact]
        public void Generic_DespuesDeAsignaEmpresa()
        {
            using var knm = servidor.Conectar();
            knm.AsignaEmpresa(new object[] { "E01" });
            // Generic returns the input's length, 2, and prefixes dataOUT with the session user
            // and the company set by AsignaEmpresa in the same session.
            Assert.Equal(2, knm.Generic(new object[] { "a", 7 }, out object dataOUT));
            Assert.Equal(new object[] { "ana", "E01", "a", 7 }, dataOUT);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            using var knm = servidor.Conectar();
            // The server returns its own DateTime.Now, so the check allows a minute of difference.
            Assert.True(Math.Abs((knm.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            using var knm = servidor.Conectar();
            knm.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out object dataOUT);
            Assert.Equal(new object[] { "P1.exe -x", "P2.exe -x" }, dataOUT);
        }

        [Fact]
        public void GenerarRMT()
        {
            using var knm = servidor.Conectar();
            int primero = knm.GenerarRMT(new object[] { "r" });
            // The counter is static on the server and raised with Interlocked.Increment, so two
            // calls in a row give consecutive numbers.
            Assert.Equal(primero + 1, knm.GenerarRMT(new object[] { "r" }));
        }

        [Fact]
        public void EjecutarSQL()
        {
            using var knm = servidor.Conectar();
            Assert.Equal(1, knm.EjecutarSQL(new object[] { "select 1" }, out object dataOUT, out string error));
            Assert.Equal(new object[] { "select 1" }, dataOUT);
            Assert.Equal("", error);
        }

        [Fact]
        public void ActualizarSalidas()
        {
            using var knm = servidor.Conectar("luis");
            knm.ActualizarSalidas("PRG9");
            // Salida is filled from the server's output thread under this same lock; the server
            // prints the program code and the session user.
            lock (servidor.Salida)
                Assert.Contains(servidor.Salida, l => l.Contains("PRG9") && l.Contains("luis"));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var knm = servidor.Conectar();
            knm.Dispose();
            // Once disposed, a call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => knm.BuscarFechaServidor());
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            using var knm = servidor.Conectar();
            object parametros = DBNull.Value, ownerData = null;
            // No deltas were ever stored under "SinRegistros", so the server throws a fault naming
            // the provider, and the test expects that text inside the COMException.
            var ex = Assert.Throws<COMException>(() => knm.AS_GetRecords("SinRegistros", -1, out _, 0, "", ref parametros, ref ownerData));
            Assert.Contains("SinRegistros", ex.Message);
        }

        [Fact]
        public void DBNull_SaleComoTextoVacio()
        {
            using var knm = servidor.Conectar();
            object ownerData = null, parametros = DBNull.Value;
            knm.AS_ApplyUpdates("Vacios", "f", 0, out _, ref ownerData);
            // Count -1 makes the server return every stored delta, here only "f"; the server
            // leaves Params as received, so the empty text means DBNull.Value was sent as "".
            Assert.Equal(new object[] { "f" }, knm.AS_GetRecords("Vacios", -1, out _, 0, null, ref parametros, ref ownerData));
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { "" }, knm.AS_DataRequest("Vacios", DBNull.Value));
            knm.Generic(DBNull.Value, out object dataOUT);
            // Index 2 is the first input element, after the user and the company, which is null
            // because this session never called AsignaEmpresa.
            Assert.Equal("", ((object[])dataOUT)[2]);
        }
    }

    public class ReconexionTests
    {
        [Fact]
        public void ServidorReiniciado_ConectaDeNuevoIngresaYRepite()
        {
            // The server is killed and started again on the same port; the test expects KNmElect
            // to reconnect, log in again as "marta" (OwnerData carries the session user) and
            // repeat the call.
            using var servidor = new ServidorKNmElect();
            using var knm = servidor.Conectar("marta");
            servidor.Dispose();
            servidor.Iniciar();
            object ownerData = null;
            Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates("Reconexion", "f", 0, out _, ref ownerData));
            Assert.Equal("marta", ownerData);
        }
    }
}
