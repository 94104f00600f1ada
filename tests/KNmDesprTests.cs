using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using Xunit;

namespace KNmDesprBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server on a free loopback port for the whole class. Mono's
    /// net.tcp listener can lose a connection that arrives while an earlier one is still being torn
    /// down, so the tests do not reconnect to it at once.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// Puerto is fixed once for the class, so the hosts that Caida reopens keep the address
        /// that existing clients already use.
        /// </summary>
        public readonly int Puerto;
        ServiceHost g_host;

        public ServidorFixture()
        {
            // Binding to port 0 lets the system pick a free loopback port; the listener is stopped
            // right away so that the host can bind that port itself.
            TcpListener locLibre = new TcpListener(IPAddress.Loopback, 0);
            locLibre.Start();
            Puerto = ((IPEndPoint)locLibre.LocalEndpoint).Port;
            locLibre.Stop();
            // The order of these provider names is the order that
            // AS_GetProviderNames_DevuelveLosProveedores expects in "empleados,nomina".
            g_host = ServicioBridge.Abrir(Puerto, "empleados", "nomina");
        }

        /// <summary>Closes the host and opens a new one on the same port: a dropped connection.</summary>
        public void Caida()
        {
            // Closing the host ends every open session, and Abrir also clears the server's stored
            // data, so after this each client holds a dead channel and the server starts empty.
            g_host.Close();
            g_host = ServicioBridge.Abrir(Puerto, "empleados", "nomina");
        }

        public void Dispose()
        {
            g_host.Close();
        }
    }

    public class KNmDesprTests : IClassFixture<ServidorFixture>, IDisposable
    {
        readonly ServidorFixture g_servidor;
        /// <summary>
        /// Every client that Abrir creates goes into this list, including those that Conectar
        /// makes, so Dispose reaches all of them.
        /// </summary>
        readonly List<KNmDespr> g_clientes = new List<KNmDespr>();

        public KNmDesprTests(ServidorFixture pServidor)
        {
            g_servidor = pServidor;
        }

        /// <summary>
        /// Closes every client the test opened, so that no session stays open on the server, and gives
        /// the server time to drop them before the next test connects.
        /// </summary>
        public void Dispose()
        {
            g_clientes.ForEach(c => c.Dispose());
            Thread.Sleep(200);
        }

        KNmDespr Abrir()
        {
            KNmDespr locDespr = new KNmDespr();
            g_clientes.Add(locDespr);
            // No login happens here, so tests that need a client without a session, or that check
            // the login codes themselves, use Abrir directly.
            locDespr.Set_Appserver("localhost", g_servidor.Puerto.ToString());
            return locDespr;
        }

        KNmDespr Conectar(string pClave = "clave")
        {
            KNmDespr locDespr = Abrir();
            object locSalida;
            string locError;
            locDespr.ProgramLogin(new object[] { "ana", pClave }, out locSalida, out locError);
            return locDespr;
        }

        [Fact]
        public void LlamadaAntesDeSet_Appserver_EsCOMException()
        {
            // A call before Set_Appserver fails as COMException, not as a null reference on the
            // missing channel.
            Assert.Throws<COMException>(() => new KNmDespr().AS_GetProviderNames());
        }

        [Fact]
        public void Set_Appserver_RepetidoNoDejaAbiertoElCanalAnterior()
        {
            // The channel is private: the test reads it to see that the one it replaces is aborted.
            KNmDespr locDespr = Conectar();
            // The test reads the private field by the name "com", so renaming that field breaks
            // the test.
            ICommunicationObject locAnterior = (ICommunicationObject)typeof(KNmDespr)
                .GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(locDespr);
            Assert.Equal(CommunicationState.Opened, locAnterior.State);

            locDespr.Set_Appserver("localhost", g_servidor.Puerto.ToString());
            // The replaced channel must reach Closed as soon as Set_Appserver is called again,
            // without any explicit Dispose.
            Assert.Equal(CommunicationState.Closed, locAnterior.State);
        }

        [Fact]
        public void ProgramLogin_AceptaRechazaYSinServidorDevuelveCeroConElError()
        {
            KNmDespr locDespr = Abrir();
            object locSalida;
            string locError;

            // A refused login is reported as the server's code 1, with its text in locError, and
            // not as an exception.
            Assert.Equal(1, locDespr.ProgramLogin(new object[] { "ana", "" }, out locSalida, out locError));
            Assert.Equal("Usuario o clave no validos", locError);

            Assert.Equal(0, locDespr.ProgramLogin(new object[] { "ana", "clave" }, out locSalida, out locError));
            Assert.Equal(new object[] { "ana" }, (object[])locSalida);

            g_servidor.Caida();
            // On the dropped channel the login still returns 0, and the failure shows only as a
            // non-empty error text, so callers must check locError as well as the code.
            Assert.Equal(0, locDespr.ProgramLogin(new object[] { "ana", "clave" }, out locSalida, out locError));
            Assert.False(string.IsNullOrEmpty(locError));
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLosProveedores()
        {
            Assert.Equal("empleados,nomina", Conectar().AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveDBNullYElPaqueteLlegaAlServidor()
        {
            KNmDespr locDespr = Conectar();
            object locOwnerData = "", locParams = DBNull.Value;
            int locErrores, locRegistros;

            Assert.Equal(DBNull.Value, locDespr.AS_ApplyUpdates("nomina", new byte[] { 7, 8 }, 0, out locErrores, ref locOwnerData));
            Assert.Equal(0, locErrores);
            Assert.Equal(new byte[] { 7, 8 }, locDespr.AS_GetRecords("nomina", -1, out locRegistros, 0, "", ref locParams, ref locOwnerData));
        }

        [Fact]
        public void AS_GetRecords_EnviaParamsComoArregloYLosDejaVacios()
        {
            KNmDespr locDespr = Conectar();
            object locOwnerData = null;
            int locRegistros;

            object locParams = DBNull.Value;
            locDespr.AS_GetRecords("empleados", -1, out locRegistros, 0, null, ref locParams, ref locOwnerData);
            Assert.Equal(1, locRegistros);
            Assert.Equal("", locParams);
            Assert.Equal("", locOwnerData);

            // A scalar such as 5 is likewise wrapped as one element.
            locParams = 5;
            locDespr.AS_GetRecords("empleados", -1, out locRegistros, 0, "", ref locParams, ref locOwnerData);
            Assert.Equal(1, locRegistros);
            Assert.Equal("", locParams);

            // An object[] goes through as it is, so its 3 elements give RecsOut 3; in all three
            // cases Params is reset to "".
            locParams = new object[] { 1, 2, 3 };
            locDespr.AS_GetRecords("empleados", -1, out locRegistros, 0, "", ref locParams, ref locOwnerData);
            Assert.Equal(3, locRegistros);
            Assert.Equal("", locParams);
        }

        [Fact]
        public void AS_DataRequest_EnviaDBNullComoVacio()
        {
            KNmDespr locDespr = Conectar();
            Assert.Equal("", locDespr.AS_DataRequest("empleados", DBNull.Value));
            Assert.Equal("a,b", locDespr.AS_DataRequest("empleados", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetParams_DevuelveLosParametros()
        {
            object locOwnerData = "periodo";
            Assert.Equal("periodo", Conectar().AS_GetParams("empleados", ref locOwnerData));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            object locOwnerData = "";
            Assert.Equal("fila 3", Conectar().AS_RowRequest("empleados", "fila 3", 1, ref locOwnerData));
        }

        [Fact]
        public void AS_Execute_LlegaAlProveedor()
        {
            KNmDespr locDespr = Conectar();
            object locParams = "", locOwnerData = "";
            int locRegistros;

            locDespr.AS_Execute("nomina", "CERRAR PERIODO", ref locParams, ref locOwnerData);
            Assert.Equal("CERRAR PERIODO", locDespr.AS_GetRecords("nomina", -1, out locRegistros, 0, "", ref locParams, ref locOwnerData));
        }

        [Fact]
        public void AsignaEmpresa_Generic_Y_BuscarPathProgramaArreglo_UsanLaEmpresa()
        {
            KNmDespr locDespr = Conectar();
            object locSalida;
            locDespr.AsignaEmpresa(new object[] { "EMP01" });

            Assert.Equal(1, locDespr.Generic(DBNull.Value, out locSalida));
            Assert.Equal(new object[] { "ana", "EMP01", "" }, (object[])locSalida);

            locDespr.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "", "", "ana", out locSalida);
            Assert.Equal(new object[] { "EMP01/NOM01.exe" }, (object[])locSalida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            // Server and test run in one process and share the clock, so a one-minute window on
            // each side only has to absorb the round trip.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ProgramaVacioEsCOMException()
        {
            KNmDespr locDespr = Conectar();
            locDespr.ActualizarSalidas("NOM01");
            // The valid name goes through first, so the exception is due only to the empty name,
            // and the fault text "Programa vacio" becomes the COMException message unchanged.
            Assert.Equal("Programa vacio", Assert.Throws<COMException>(() => locDespr.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultadoDelServidor()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveElResultadoOElError()
        {
            KNmDespr locDespr = Conectar();
            object locSalida;
            string locError;

            Assert.Equal(0, locDespr.EjecutarSQL(new object[] { "SELECT 1" }, out locSalida, out locError));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])locSalida);
            Assert.Equal(1, locDespr.EjecutarSQL(new object[] { "" }, out locSalida, out locError));
            Assert.Equal("Sentencia SQL vacia", locError);
        }

        [Fact]
        public void TrasUnaCaida_ReconectanYRepitenElLogin()
        {
            // All four clients log in before the drop; locRechazado's login was refused, because
            // its password is empty.
            KNmDespr locApply = Conectar(), locRecords = Conectar(), locSql = Conectar(), locRechazado = Conectar("");
            g_servidor.Caida();
            object locOwnerData = "", locParams = DBNull.Value, locSalida;
            int locErrores, locRegistros;
            string locError;

            // These three calls survive the drop: the client reconnects, repeats the login and
            // retries. Since Abrir cleared the data, the {1} read next is exactly what locApply
            // stored after the drop.
            Assert.Equal(DBNull.Value, locApply.AS_ApplyUpdates("nomina", new byte[] { 1 }, 0, out locErrores, ref locOwnerData));
            Assert.Equal(new byte[] { 1 }, locRecords.AS_GetRecords("nomina", -1, out locRegistros, 0, "", ref locParams, ref locOwnerData));
            Assert.Equal(0, locSql.EjecutarSQL(new object[] { "SELECT 1" }, out locSalida, out locError));
            // For the refused client the repeated login fails again, and its login error text
            // becomes the COMException message.
            Assert.Equal("Usuario o clave no validos",
                Assert.Throws<COMException>(() => locRechazado.AS_GetRecords("nomina", -1, out locRegistros, 0, "", ref locParams, ref locOwnerData)).Message);
        }

        [Fact]
        public void TrasUnaCaida_LasQueNoReconectanInformanCOMException()
        {
            KNmDespr locGeneric = Conectar(), locExecute = Conectar(), locDataRequest = Conectar();
            g_servidor.Caida();
            object locParams = "", locOwnerData = "", locSalida;

            // Generic, AS_Execute and AS_DataRequest do not reconnect, so after the drop each one
            // fails with COMException.
            Assert.Throws<COMException>(() => locGeneric.Generic(DBNull.Value, out locSalida));
            Assert.Throws<COMException>(() => locExecute.AS_Execute("nomina", "X", ref locParams, ref locOwnerData));
            // A lost session is reported with a message containing "tiempo de inactividad", not
            // with the channel's own error text.
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => locDataRequest.AS_DataRequest("nomina", DBNull.Value)).Message);
        }

        [Fact]
        public void FallaDelServicio_EsCOMExceptionConSuTexto()
        {
            Assert.Equal("Proveedor desconocido: otro", Assert.Throws<COMException>(() => Conectar().AS_DataRequest("otro", DBNull.Value)).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmDespr locDespr = Conectar();
            locDespr.Dispose();
            // After Dispose, calls fail with COMException, just as they do before Set_Appserver.
            Assert.Throws<COMException>(() => locDespr.BuscarFechaServidor());
        }
    }
}
