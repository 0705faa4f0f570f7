using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KEd3pircBD;
using KEd3pircServer;
using Xunit;

namespace KEd3pircBD.Tests
{
    /// <summary>
    /// Starts a Servidor on a port the system reports as unused and keeps that port as text, the
    /// form Set_Appserver takes; Dispose closes the host.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly string Puerto;
        private readonly Servidor servidor;

        public ServidorFixture()
        {
            // Binding to port 0 lets the system pick an unused port, and the listener is stopped
            // first so that Servidor can bind the same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = new Servidor(puerto);
            Puerto = puerto.ToString();
        }

        public void Dispose()
        {
            servidor.Close();
        }
    }

    public class KEd3pircTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the server is already open when
        /// Set_Appserver points the client at it.
        /// </summary>
        private readonly ServidorFixture servidor = new ServidorFixture();
        private readonly KEd3pirc com = new KEd3pirc();

        public KEd3pircTests()
        {
            com.Set_Appserver("127.0.0.1", servidor.Puerto);
        }

        public void Dispose()
        {
            com.Dispose();
            servidor.Dispose();
        }

        /// <summary>
        /// Logs the shared client in with a non-empty user name; the server keeps that login in the
        /// session of the current channel.
        /// </summary>
        private void Ingresar()
        {
            object datos;
            string error;
            Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        }

        /// <summary>
        /// A KEd3pirc logged in to a server that has since closed: its next call times out.
        /// </summary>
        private static KEd3pirc ServidorCerrado()
        {
            ServidorFixture otro = new ServidorFixture();
            KEd3pirc cerrado = new KEd3pirc();
            cerrado.Set_Appserver("127.0.0.1", otro.Puerto);
            object datos;
            string error;
            Assert.Equal(0, cerrado.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            // Closing the server after a successful login leaves the client holding a channel with
            // no server behind it.
            otro.Dispose();
            return cerrado;
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Ingresar();
            com.Dispose();
            // After Dispose, a call on the same object reaches the caller as a COMException.
            Assert.Throws<COMException>(() => com.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginAnswersTheServersResult()
        {
            object datos;
            string error;
            // Login results pass through from the server: 0 with the user first in the data, 1
            // with the server's text for an empty user, and -1 with a non-empty error when the
            // server is unreachable, without throwing.
            Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, com.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario vacío", error);
            Assert.Equal(-1, ServidorCerrado().ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ProviderDataIsReadBack()
        {
            Ingresar();
            object owner = null;
            int errores, registros;
            // The server stores the delta under the provider name, so AS_GetRecords reads "fila"
            // back with one record, and AS_GetProviderNames lists the only provider.
            com.AS_ApplyUpdates("clientes", "fila", 0, out errores, ref owner);
            object parametros = new object[] { "a", "b" };
            Assert.Equal("fila", com.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(1, registros);
            Assert.Equal("clientes", com.AS_GetProviderNames());
            // AS_GetRecords stored its Params joined with commas, and AS_GetParams answers that
            // text.
            Assert.Equal("a,b", com.AS_GetParams("clientes", ref owner));
            // The server sets OwnerData to the request type, 2, and answers provider:row.
            Assert.Equal("clientes:7", com.AS_RowRequest("clientes", 7, 2, ref owner));
            Assert.Equal(2, owner);
            // DBNull.Value as Data reaches the server as an empty array, so nothing follows the
            // colon.
            Assert.Equal("clientes:", com.AS_DataRequest("clientes", DBNull.Value));
            Assert.Equal("clientes:x,y", com.AS_DataRequest("clientes", new object[] { "x", "y" }));
        }

        [Fact]
        public void ProviderDataIsWritten()
        {
            Ingresar();
            object owner = null, parametros = "1";
            int errores;
            // The server returns null, and KEd3pirc hands it back as DBNull.Value.
            Assert.Same(DBNull.Value, com.AS_ApplyUpdates("pedidos", "delta", 0, out errores, ref owner));
            Assert.Equal(0, errores);
            // The server's "provider: command" text comes back through the ref OwnerData.
            com.AS_Execute("pedidos", "BORRAR", ref parametros, ref owner);
            Assert.Equal("pedidos: BORRAR", owner);
        }

        [Fact]
        public void GetRecordsSendsParamsAsAnArray()
        {
            Ingresar();
            object owner = null;
            int registros;
            // DBNull, a single value and an array all reach the server as arrays: DBNull as an
            // empty one and 5 as {5}, as the joined text read back through AS_GetParams shows. The
            // ref Params comes back as an empty string in every case.
            object[] casos = { DBNull.Value, 5, new object[] { "a", "b" } };
            string[] recibidos = { "", "5", "a,b" };
            for (int i = 0; i < casos.Length; i++)
            {
                object parametros = casos[i];
                com.AS_GetRecords("p", -1, out registros, 0, "SELECT", ref parametros, ref owner);
                Assert.Equal("", parametros);
                Assert.Equal(recibidos[i], com.AS_GetParams("p", ref owner));
            }
        }

        [Fact]
        public void GenericSendsItsDataAndDBNullAsEmpty()
        {
            Ingresar();
            object datos;
            // Generic answers the server's count of values, and the server echoes the data.
            // DBNull.Value goes out as one empty string, so the count is 1.
            Assert.Equal(2, com.Generic(new object[] { "a", 1 }, out datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
            Assert.Equal(1, com.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorAnswersTheServersClock()
        {
            Ingresar();
            // A second either side of the call is allowed, since client and server read the same
            // clock here.
            DateTime antes = DateTime.Now;
            DateTime fecha = com.BuscarFechaServidor();
            Assert.InRange(fecha, antes.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ServerFaultsBecomeCOMExceptionsWithTheServersText()
        {
            Ingresar();
            // A valid code passes. An empty one makes the server throw a FaultException, and its
            // text is carried into the COMException message.
            com.ActualizarSalidas("P01");
            Assert.Contains("El código de programa está vacío", Assert.Throws<COMException>(() => com.ActualizarSalidas("")).Message);
            object owner = null, parametros = null;
            Assert.Contains("CommandText está vacío", Assert.Throws<COMException>(() => com.AS_Execute("p", "", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void BuscarPathProgramaArregloAnswersAPathForEachProgram()
        {
            Ingresar();
            object datos;
            // No AsignaEmpresa has run in this session, so the company part is empty and each path
            // starts with a slash: company/type/user/program?params.
            com.BuscarPathProgramaArreglo(new object[] { "NOM", "RH" }, "m=1", "A", "ana", out datos);
            Assert.Equal(new object[] { "/A/ana/NOM?m=1", "/A/ana/RH?m=1" }, datos);
        }

        [Fact]
        public void GenerarRMTAnswersTheServersCount()
        {
            Ingresar();
            Assert.Equal(3, com.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresaSetsTheSessionsCompany()
        {
            Ingresar();
            // The company is kept in the server's session and appears at the start of the path.
            com.AsignaEmpresa(new object[] { "E01" });
            object datos;
            com.BuscarPathProgramaArreglo(new object[] { "NOM" }, "", "A", "ana", out datos);
            Assert.Equal("E01/A/ana/NOM?", ((object[])datos)[0]);
        }

        [Fact]
        public void EjecutarSQLAnswersFromTheStatementAndItsValues()
        {
            Ingresar();
            object datos;
            string error;
            // Each ? takes the next value in order. With { "SELECT ?" } there is one placeholder
            // and no value, so the split gives 2 parts against 1 input, and the server answers 1
            // with its count message.
            Assert.Equal(0, com.EjecutarSQL(new object[] { "SELECT * FROM t WHERE a = ? AND b = ?", "x", 5 }, out datos, out error));
            Assert.Equal("SELECT * FROM t WHERE a = x AND b = 5", ((object[])datos)[0]);
            Assert.Equal(1, com.EjecutarSQL(new object[] { "SELECT ?" }, out datos, out error));
            Assert.Equal("La sentencia espera 1 valores y recibió 0", error);
        }

        [Fact]
        public void ProcesarStartsAProcessThatProgresoFollows()
        {
            Ingresar();
            object datos;
            string error;
            // Two values start a process of two steps and answer its number. Each Progreso moves
            // it one step, so the answers are {1, 2} and then {2, 2}.
            Assert.Equal(0, com.Procesar(new object[] { "a", "b" }, out datos, out error));
            object numero = ((object[])datos)[0];
            Assert.Equal(0, com.Progreso(new object[] { numero }, out datos, out error));
            Assert.Equal(new object[] { 1, 2 }, datos);
            com.Progreso(new object[] { numero }, out datos, out error);
            Assert.Equal(new object[] { 2, 2 }, datos);
            // Against a closed server, Procesar answers -1 and an error text instead of throwing.
            Assert.Equal(-1, ServidorCerrado().Procesar(new object[] { "a" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AReadOnANewChannelLogsInAgainAndOtherCallsAskForANewLogin()
        {
            Ingresar();
            // A second Set_Appserver gives a new channel and so a new server session that has not
            // logged in. The read still succeeds, so KEd3pirc logs in again for it, and the new
            // session holds no providers, hence the empty answer.
            com.Set_Appserver("127.0.0.1", servidor.Puerto);
            Assert.Equal("", com.AS_GetProviderNames());

            // After yet another channel, AS_Execute is refused, and Generic throws a COMException
            // whose message asks the user to log in again.
            com.Set_Appserver("127.0.0.1", servidor.Puerto);
            object owner = null, parametros = null, datos;
            Assert.Throws<COMException>(() => com.AS_Execute("p", "BORRAR", ref parametros, ref owner));
            COMException error = Assert.Throws<COMException>(() => com.Generic(DBNull.Value, out datos));
            Assert.Contains("ingrese nuevamente", error.Message);
        }

        [Fact]
        public void AWrongInputTypeIsACastErrorOrACOMException()
        {
            Ingresar();
            // A plain string as AS_DataRequest's Data reaches the test as an InvalidCastException,
            // while the failure from GenerarRMT comes as a COMException.
            Assert.Throws<InvalidCastException>(() => com.AS_DataRequest("p", "x"));
            Assert.Throws<COMException>(() => com.GenerarRMT("x"));
        }
    }
}
