/*
 * Tests the KNmRpved bridge against two in-process servers. They open once, when the class is
 * first used: one ends a session after five idle minutes, the other after two seconds. Both accept
 * only the user ana with password secreto. Each test builds its own bridge through Connect, calls
 * it as a COM client would, and checks what the server stores or echoes back. Server failures
 * reach the test as COMException carrying the server's text. The server keeps rows and params in
 * static tables shared by both hosts, so each test uses its own provider name to keep its rows
 * apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmRpvedBD.Tests
{
    /// <summary>
    /// Drives KNmRpved as the COM client does, against the stand-in application server opened
    /// in-process: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KNmRpvedTests
    {
        /// <summary>
        /// Calls that fail after the idle timeout end their COMException message with this text;
        /// the tests check it with EndsWith, so any text before it is not checked.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Sessions on IdleAddress end after two seconds without a message; the idle test sleeps
        /// three times this long.
        /// </summary>
        private static readonly TimeSpan Idle = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Static initializers, so both servers open once for every test in the class; they are not
        /// closed.
        /// </summary>
        private static readonly string Address = Open(TimeSpan.FromMinutes(5));
        private static readonly string IdleAddress = Open(Idle);

        private static string Open(TimeSpan idle)
        {
            // Port 0 makes the system pick a free loopback port. The listener is stopped to
            // release that port before the service host binds to the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Both calls hand over the same single pair, so both servers accept the same login.
            AppServer.Program.Open(port, idle, new Dictionary<string, string> { { "ana", "secreto" } });
            return "localhost:" + port;
        }

        /// <summary>
        /// Without a password the bridge is only pointed at the server and stays logged out; with
        /// one, the login must return 0 or the test fails here.
        /// </summary>
        private static KNmRpved Connect(string address, string password = null)
        {
            var bridge = new KNmRpved();
            bridge.Set_Appserver(address, "KNmRpvedWCF");
            if (password != null)
            {
                object dataOut;
                string error;
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", password }, out dataOut, out error));
            }
            return bridge;
        }

        /// <summary>
        /// Returns the server's AS_ApplyUpdates result as the bridge passes it back; the error
        /// count and owner data are dropped.
        /// </summary>
        private static object Apply(KNmRpved bridge, string provider, object[] rows)
        {
            object owner = null;
            int errors;
            return bridge.AS_ApplyUpdates(provider, rows, 0, out errors, ref owner);
        }

        /// <summary>
        /// Count -1 asks for all rows. param is passed by ref, so the caller sees whatever value
        /// the bridge writes back into it.
        /// </summary>
        private static object GetRecords(KNmRpved bridge, string provider, string commandText, ref object param, out int count)
        {
            object owner = null;
            return bridge.AS_GetRecords(provider, -1, out count, 0, commandText, ref param, ref owner);
        }

        [Fact]
        public void ProgramLogin_RightPairGivesUser_WrongPairGivesServerError()
        {
            var bridge = Connect(Address);
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            // The same session logs in again with a wrong password: the result is 1 and error
            // holds the server's message.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_ReturnsRows()
        {
            var bridge = Connect(Address, "secreto");
            // The server returns null when no row fails; through the bridge that arrives as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Apply(bridge, "Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }));
            object param = DBNull.Value;
            int count;
            var rows = GetRecords(bridge, "Clientes", "", ref param, out count);
            Assert.Equal(2, count);
            // Rows come back as nested arrays, in the order they were added.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, rows);
        }

        [Fact]
        public void ProviderCalls_ReachTheServer()
        {
            var bridge = Connect(Address, "secreto");
            Apply(bridge, "Proveedores", new object[] { new object[] { 7, "Siete" } });
            object owner = null, param = new object[] { "p", 3 };
            // AS_Execute stores param under the provider, and AS_GetParams below reads it back.
            bridge.AS_Execute("Proveedores", "ACTUALIZAR", ref param, ref owner);
            Assert.Contains("Proveedores", (object[])bridge.AS_GetProviderNames());
            Assert.Equal(new object[] { "p", 3 }, bridge.AS_GetParams("Proveedores", ref owner));
            // AS_RowRequest matches on the first column, so the key {7} finds the row {7,
            // "Siete"}.
            Assert.Equal(new object[] { 7, "Siete" }, bridge.AS_RowRequest("Proveedores", new object[] { 7 }, 0, ref owner));
            Assert.Equal(new object[] { "a", 1 }, bridge.AS_DataRequest("Proveedores", new object[] { "a", 1 }));
        }

        [Fact]
        public void Generic_SeesCompanyFromAsignaEmpresa()
        {
            var bridge = Connect(Address, "secreto");
            // The company is kept in this session on the server. Generic then returns the user,
            // the company and the inputs, and its result is the input count: here 2.
            bridge.AsignaEmpresa(new object[] { "E01" });
            object dataOut;
            Assert.Equal(2, bridge.Generic(new object[] { "x", 5 }, out dataOut));
            Assert.Equal(new object[] { "ana", "E01", "x", 5 }, dataOut);
        }

        [Fact]
        public void ServerDate_Exits_ProgramPaths_Rmt()
        {
            var bridge = Connect(Address, "secreto");
            // Server and test share one machine clock, so a window of one minute either side is
            // enough.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            bridge.ActualizarSalidas("NM001");
            object dataOut;
            bridge.BuscarPathProgramaArreglo(new object[] { "nomina", "informes" }, "/m", "A", "ana", out dataOut);
            // Each program name gets ".exe " followed by the params string.
            Assert.Equal(new object[] { "nomina.exe /m", "informes.exe /m" }, dataOut);
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsData_OrErrorForEmptyStatement()
        {
            var bridge = Connect(Address, "secreto");
            object dataOut;
            string error;
            // A non-empty first item gives 0, an empty error and the input echoed back.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1", 4 }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", 4 }, dataOut);
            Assert.Equal("", error);
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void Dispose_ThenCall_GivesComException()
        {
            var bridge = Connect(Address, "secreto");
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }

        [Fact]
        public void VariantArguments_AreSentAsArrays()
        {
            var bridge = Connect(Address, "secreto");
            // Stores a row so that provider Argumentos exists; GetRecords below would otherwise
            // fail.
            Apply(bridge, "Argumentos", new object[] { new object[] { 1 } });
            object owner = null, param = DBNull.Value;
            int count;
            var log = new StringWriter();
            var console = Console.Out;
            // The in-process server writes each call to Console.Out, so output is captured to read
            // what the server received. It is restored in finally even when the call throws.
            Console.SetOut(log);
            try { GetRecords(bridge, "Argumentos", null, ref param, out count); }
            finally { Console.SetOut(console); }
            // The server received a null CommandText as "" and the DBNull.Value params as an array
            // holding one empty string.
            Assert.Contains("AS_GetRecords(\"Argumentos\", -1, \"\", {\"\"})", log.ToString());
            // After the call, the ref param reads "".
            Assert.Equal("", param);
            param = 9;
            GetRecords(bridge, "Argumentos", "", ref param, out count);
            // A plain 9 is stored on the server as the array {9}, while the caller's param again
            // reads "".
            Assert.Equal(new object[] { 9 }, bridge.AS_GetParams("Argumentos", ref owner));
            Assert.Equal("", param);

            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("Argumentos", DBNull.Value));
            object dataOut;
            // DBNull.Value arrives as {""}, so the count is 1. The company is null because this
            // session never called AsignaEmpresa.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", null, "" }, dataOut);
        }

        [Fact]
        public void CallBeforeLogin_GivesServerError()
        {
            var bridge = Connect(Address);
            // The server refuses any call before login; its message reaches the client unchanged
            // as the COMException message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void AfterIdleTimeout_RetriedCallsLogInAgain_OthersFail()
        {
            var records = Connect(IdleAddress, "secreto");
            Apply(records, "Inactivos", new object[] { new object[] { 1 } });
            var sql = Connect(IdleAddress, "secreto");
            var execute = Connect(IdleAddress, "secreto");
            var generic = Connect(IdleAddress, "secreto");
            var date = Connect(IdleAddress, "secreto");
            var login = Connect(IdleAddress, "secreto");
            var refused = Connect(IdleAddress, "secreto");
            object dataOut, owner = null, param = DBNull.Value;
            string error;
            // The wrong pair is the last login this bridge sends, after Connect's successful one.
            Assert.Equal(1, refused.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            // Three idle periods, six seconds, so every session opened above has been ended by the
            // server.
            Thread.Sleep(Idle + Idle + Idle);

            int count;
            // AS_GetRecords still succeeds: the bridge logs in again and repeats the call. The
            // rows survive because the server's tables outlive sessions.
            Assert.Equal(new object[] { new object[] { 1 } }, GetRecords(records, "Inactivos", "", ref param, out count));
            // EjecutarSQL is repeated the same way and echoes its input.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            // AS_Execute is not repeated and fails.
            Assert.Throws<COMException>(() => execute.AS_Execute("Inactivos", "X", ref param, ref owner));
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out dataOut)).Message);
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => date.BuscarFechaServidor()).Message);
            // A fresh login returns 0, but error is no longer empty.
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.NotEqual("", error);
            // The failure carries the login error that the wrong pair gives.
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => GetRecords(refused, "Inactivos", "", ref param, out count)).Message);

            // Where the server only accepts and drops connections, the new login fails too and
            // the call is not retried.
            var dropping = new TcpListener(IPAddress.Loopback, 0);
            dropping.Start();
            // Accepts and closes every connection in the background, so each new session fails at
            // once.
            Task.Run(() => { while (true) dropping.AcceptTcpClient().Close(); });
            // Set_Appserver on a bridge that is already in use switches it to the new address.
            records.Set_Appserver("localhost:" + ((IPEndPoint)dropping.LocalEndpoint).Port, "KNmRpvedWCF");
            Assert.Throws<COMException>(() => Apply(records, "Inactivos", new object[0]));
            // Stopping the listener makes the next AcceptTcpClient throw, which ends the
            // background loop.
            dropping.Stop();
        }
    }
}
