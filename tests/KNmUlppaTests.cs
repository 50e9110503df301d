/*
 * These tests run KNmUlppa against ServidorAplicacion hosted in the same process on a loopback
 * port. They check four things: that the calls of IKNmUlppa and Midas.IAppServer reach the server
 * with their arguments and results, that faults and lost connections turn into COMException or
 * other exceptions, that login is replayed after a restart, and that Dispose closes the channel.
 * xUnit creates a new instance for each test, so the host field opens a fresh server before each
 * test and Dispose aborts it afterwards. Reiniciar replaces that host partway through a test,
 * which drops the server's session.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmUlppaBD;
using Xunit;

// Every test hosts the stand-in on the same loopback port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmUlppaBD.Tests
{
    public class KNmUlppaTests : IDisposable
    {
        const int Puerto = 18010;
        /// <summary>
        /// This is the text that a timed-out call carries after the exception's type name, when the
        /// client does not reconnect.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        ServiceHost host = ServidorAplicacion.Abrir(Puerto);

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// Passing false leaves the session without a user, so the server refuses everything except
        /// ProgramLogin.
        /// </summary>
        static KNmUlppa Conectar(bool iniciarSesion = true)
        {
            KNmUlppa kn = new KNmUlppa();
            kn.Set_Appserver("localhost:" + Puerto, "KNmUlppaWCF");
            object datos;
            string error;
            if (iniciarSesion)
                Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return kn;
        }

        /// <summary>
        /// The new host has no session state, so any user logged in before the restart is unknown
        /// to it.
        /// </summary>
        void Reiniciar()
        {
            host.Abort();
            host = ServidorAplicacion.Abrir(Puerto);
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrServerRefusal()
        {
            KNmUlppa kn = Conectar(false);
            object datos;
            string error;
            Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, kn.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario no válido", error);
        }

        [Fact]
        public void ProviderCalls_ReachServerThroughMidasAppServer()
        {
            Midas.IAppServer kn = Conectar();
            int n;
            object owner = "o", parametros = DBNull.Value;
            // A null CommandText and DBNull Params reach the server as empty values, which gives
            // "P1,,"; after the call Params holds "".
            Assert.Equal("P1,,", kn.AS_GetRecords("P1", 10, out n, 0, null, ref parametros, ref owner));
            Assert.Equal(10, n);
            Assert.Equal("", parametros);
            parametros = 5;
            Assert.Equal("P1,SQL,5", kn.AS_GetRecords("P1", 1, out n, 0, "SQL", ref parametros, ref owner));
            // Data packets pass the binding's default quotas.
            string sql = new string('S', 100000);
            parametros = new object[] { 1, "a" };
            // The 100000-character command is larger than NetTcpBinding's default
            // MaxReceivedMessageSize of 65536 bytes.
            Assert.Equal("P1," + sql + ",1,a", kn.AS_GetRecords("P1", 1, out n, 0, sql, ref parametros, ref owner));
            Assert.Equal("", parametros);

            object delta = new byte[100000];
            // The server returns null here, and the client hands it back as DBNull.Value.
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("P2", delta, -1, out n, ref owner));
            Assert.Equal(0, n);
            Assert.Equal(delta, owner);

            owner = "o";
            Assert.Equal("", kn.AS_DataRequest("P3", DBNull.Value));
            Assert.Equal("x,2", kn.AS_DataRequest("P3", new object[] { "x", 2 }));
            Assert.Equal("P3,o", kn.AS_GetParams("P3", ref owner));
            Assert.Equal("P3,7,1,o", kn.AS_RowRequest("P3", 7, 1, ref owner));
            parametros = 3;
            kn.AS_Execute("P4", "UPDATE", ref parametros, ref owner);
            Assert.Equal("P4,UPDATE,3,o", parametros);
            // The providers used so far in this session are listed in the order they were first
            // used.
            Assert.Equal("P1,P2,P3,P4", kn.AS_GetProviderNames());
        }

        [Fact]
        public void ServerFunctions_ReachServerThroughIKNmUlppa()
        {
            IKNmUlppa kn = Conectar();
            object datos;
            string error;
            // DBNull as input comes back as a one-item array holding an empty string.
            Assert.Equal(1, kn.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal(2, kn.EjecutarSQL(new object[] { "SELECT", 1 }, out datos, out error));
            Assert.Equal(new object[] { "SELECT", 1 }, datos);
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            kn.BuscarPathProgramaArreglo(new object[] { "NOMI" }, "P", "A", "ana", out datos);
            Assert.Equal(new object[] { "NOMI", "P", "A", "ana" }, datos);
            Assert.Equal(3, kn.GenerarRMT(new object[] { "a", "b", "c" }));

            // The server runs in this process and writes these two calls to Console, so output is
            // captured and then restored in finally even if a call throws.
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                kn.AsignaEmpresa(new object[] { "EMP01" });
                kn.ActualizarSalidas("NOMI");
            }
            finally
            {
                Console.SetOut(consola);
            }
            // The "ana" in the output shows that the server still holds the user from the login in
            // Conectar.
            Assert.Contains("AsignaEmpresa EMP01 por ana", salida.ToString());
            Assert.Contains("ActualizarSalidas NOMI por ana", salida.ToString());
        }

        [Fact]
        public void AfterServerRestart_CallsReconnectAndReplayLogin()
        {
            KNmUlppa kn = Conectar();
            object owner = null, parametros = 1, datos;
            string error;
            int n;
            Reiniciar();
            // After each restart the call still succeeds, which can only happen if KNmUlppa
            // reconnects and logs in again with the last login it sent.
            Assert.Equal("P,SQL,1", kn.AS_GetRecords("P", 1, out n, 0, "SQL", ref parametros, ref owner));
            Reiniciar();
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("P", new byte[] { 1 }, -1, out n, ref owner));
            Reiniciar();
            Assert.Equal(1, kn.EjecutarSQL(new object[] { "SELECT" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT" }, datos);

            // The login to replay is now one that the server refuses.
            Assert.Equal(1, kn.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Reiniciar();
            // When the replayed login is refused, the server's error text becomes the COMException
            // message.
            Assert.Equal("Usuario no válido", Assert.Throws<COMException>(() => kn.AS_GetRecords("P", 1, out n, 0, "SQL", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void ServerFault_BecomesComExceptionWithItsMessage()
        {
            KNmUlppa kn = Conectar(false);
            object owner = null, parametros = 1;
            int n;
            // With no login, the server's fault text reaches the caller inside a COMException.
            Assert.Contains("No ha iniciado sesión", Assert.Throws<COMException>(() => kn.AS_GetRecords("P", 1, out n, 0, "SQL", ref parametros, ref owner)).Message);
            Assert.Contains("No ha iniciado sesión", Assert.Throws<COMException>(() => kn.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ServerGone_CallsThatDoNotReconnectGiveComException()
        {
            // Each client makes exactly one call after the server has gone.
            KNmUlppa ejecutar = Conectar(), generic = Conectar(), fecha = Conectar(), login = Conectar();
            host.Abort();
            object owner = null, parametros = 1, datos;
            string error;
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => ejecutar.AS_Execute("P", "SQL", ref parametros, ref owner)).Message);
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out datos)).Message);
            // BuscarFechaServidor puts two spaces between the type name and the text, whereas the
            // two calls above put none.
            Assert.Equal("System.TimeoutException  " + Inactividad, Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
            // ProgramLogin does not throw here; it reports success with datos set to 0 and a
            // non-empty error.
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void NonArrayArgument_FailsWhereTheCastStands()
        {
            KNmUlppa kn = Conectar();
            object datos;
            // AS_DataRequest and Generic let the cast exception through as it is, while GenerarRMT
            // wraps it in a COMException whose message starts with the type name.
            Assert.Throws<InvalidCastException>(() => kn.AS_DataRequest("P", 5));
            Assert.Throws<InvalidCastException>(() => kn.Generic(5, out datos));
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => kn.GenerarRMT(5)).Message);
        }

        [Fact]
        public void Dispose_ClosesChannelWithServerUpOrGone()
        {
            KNmUlppa kn = Conectar(), perdido = Conectar();
            kn.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kn.BuscarFechaServidor()).Message);
            host.Abort();
            // The test passes as long as disposing a client whose server is gone does not throw.
            perdido.Dispose();
        }
    }
}
