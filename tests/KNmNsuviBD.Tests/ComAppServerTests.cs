/*
 * Runs ComAppServer against an AppServer service hosted in-process on a fixed port. Most tests log
 * in as ana/secreta, call the wrapper's members, and check the return values and out or ref values
 * it passes back. Server faults, timeouts and failed logins are expected to reach the caller as
 * COMException carrying the server's text. DBNull.Value and null are checked on the way in and
 * out. The host and wrapper are created fresh for each test, and the owner field is reused by
 * every call that takes OwnerData by ref.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using AppServerStub;
using Xunit;

namespace KNmNsuviBD.Tests
{
    // Each test starts the stand-in server on one port; the tests of one class never run in parallel.
    // The stand-in's store outlives its restarts, so each test uses providers of its own.
    public class ComAppServerTests : IDisposable
    {
        const int Port = 18731;
        /// <summary>
        /// xUnit builds a new instance per test, so this initializer opens a listener for every
        /// test, and Dispose must close it before the next test can bind the same port.
        /// </summary>
        ServiceHost host = AppServer.Start(Port, "ana", "secreta");
        readonly ComAppServer server = new ComAppServer();
        object owner;

        public void Dispose()
        {
            server.Dispose();
            host.Close();
        }

        int Login(string password, out object dataOut, out string error)
        {
            // The endpoint is set before every login, so Login also works after Restart or a
            // failed attempt.
            server.Set_Appserver("localhost", Port.ToString());
            return server.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("secreta", out dataOut, out error));
        }

        /// <summary>
        /// The account is replaced but the records stay, because AppServer keeps both in static
        /// fields. A new password therefore makes every later re-login fail.
        /// </summary>
        void Restart(string password)
        {
            host.Close();
            host = AppServer.Start(Port, "ana", password);
        }

        object Apply(string provider, string delta, out int errors)
        {
            // A MaxErrors of -1 is passed as is; AppServer ignores it and applies every record
            // whose key is new.
            return server.AS_ApplyUpdates(provider, delta, -1, out errors, ref owner);
        }

        object Read(string provider, int count, object param, out int recsOut)
        {
            return server.AS_GetRecords(provider, count, out recsOut, 0, null, ref param, ref owner);
        }

        // The stand-in holds its store for two seconds while the call waits one for its reply; the server
        // then does the work of the call that timed out.
        void TimesOut(Action call)
        {
            // The private com field is read as a WCF channel so its OperationTimeout can be
            // shortened. The shorter timeout stays for the rest of the test, which is why every
            // caller does this as its last call.
            object com = typeof(ComAppServer).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            ((IContextChannel)com).OperationTimeout = TimeSpan.FromSeconds(1);
            object store = typeof(AppServer).GetField("Store", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Locking the same static Store object blocks the server-side call, because every
            // AppServer data method locks it. The 200 ms sleep lets this task take the lock before
            // the call is sent.
            Task hold = Task.Run(() => { lock (store) Thread.Sleep(2000); });
            Thread.Sleep(200);
            Assert.Throws<COMException>(call);
            // Waiting here keeps the lock from outliving the test into Dispose and the next test's
            // host.
            hold.Wait();
        }

        [Fact]
        public void ProgramLogin_AcceptsTheAccountAndRejectsAWrongPassword()
        {
            object dataOut;
            string error;
            Assert.Equal(1, Login("otra", out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, Login("secreta", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            host.Close();
            // With the host closed, the test expects a failure code of 1 rather than an exception.
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            server.Set_Appserver("localhost", Port.ToString());
            COMException e = Assert.Throws<COMException>(() => server.AS_GetProviderNames());
            // Calling without logging in makes AppServer throw its session fault, and the text
            // must arrive unchanged.
            Assert.Equal("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void ApplyUpdates_ReturnsDBNullWhenAllAppliedAndTheRejectedRecords()
        {
            Login();
            int errors;
            // AppServer returns null when nothing is rejected, but the caller is expected to see
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Apply("clientes", "1;Ana\n2;Luis", out errors));
            Assert.Equal(0, errors);
            // Key 2 already exists, so "2;Otro" comes back rejected with one error, while "3;Eva"
            // is stored.
            Assert.Equal("2;Otro", Apply("clientes", "2;Otro\n3;Eva", out errors));
            Assert.Equal(1, errors);
            TimesOut(() => Apply("clientes", "3;Eva", out errors));
        }

        [Fact]
        public void GetRecords_ReadsAllOneKeyOrACount()
        {
            Login();
            int n;
            Apply("ventas", "1;a\n2;b\n3;c", out n);
            // DBNull.Value as Params reads with no filter, and a count of -1 takes every record:
            // three here.
            Assert.Equal("1;a\n2;b\n3;c", Read("ventas", -1, DBNull.Value, out n));
            Assert.Equal(3, n);
            // The first element of the array is the key filter, so only the record whose text
            // before ';' is "2" is returned.
            Assert.Equal("2;b", Read("ventas", -1, new object[] { "2" }, out n));
            Assert.Equal(1, n);
            Assert.Equal("1;a\n2;b", Read("ventas", 2, DBNull.Value, out n));
            Assert.Equal(2, n);
        }

        [Fact]
        public void ProviderNamesParamsRowAndDataRequest()
        {
            Login();
            int n;
            Apply("personas", "7;Ana;Ventas\n8;Luis;Compras", out n);
            // Contains is used rather than equality because the store also holds providers left by
            // the other tests.
            Assert.Contains("personas", ((string)server.AS_GetProviderNames()).Split('\n'));
            Read("personas", -1, new object[] { "8" }, out n);
            // The filter sent by the previous Read is what the server remembers for this provider.
            Assert.Equal("8", server.AS_GetParams("personas", ref owner));
            Assert.Equal("7;Ana;Ventas", server.AS_RowRequest("personas", "7", 0, ref owner));
            // A key with no record gives null here, not DBNull.Value.
            Assert.Null(server.AS_RowRequest("personas", "9", 0, ref owner));
            Assert.Equal("7;Ana;Ventas\n8;Luis;Compras", server.AS_DataRequest("personas", new object[] { "7", "8" }));
            // DBNull.Value as Data matches no key, so the joined result is empty.
            Assert.Equal("", server.AS_DataRequest("personas", DBNull.Value));
        }

        [Fact]
        public void Execute_DeletesOrFailsWithTheServersText()
        {
            Login();
            int n;
            Apply("pedidos", "1;x\n2;y", out n);
            object param = "1";
            // The command is compared without regard to case, and OwnerData receives the number of
            // records removed: 1 for key "1".
            server.AS_Execute("pedidos", "delete", ref param, ref owner);
            Assert.Equal(1, owner);
            Assert.Equal("2;y", Read("pedidos", -1, DBNull.Value, out n));
            COMException e = Assert.Throws<COMException>(() => server.AS_Execute("pedidos", "UPDATE", ref param, ref owner));
            Assert.Equal("Comando no soportado: UPDATE", e.Message);
        }

        [Fact]
        public void Generic_ShowsTheCompanyAndTheExits()
        {
            Login();
            server.AsignaEmpresa(new object[] { "EMP01" });
            server.ActualizarSalidas("NM001");
            server.ActualizarSalidas("NM002");
            object dataOut;
            // The test expects DBNull.Value to reach the server as one empty string. That gives
            // the count 1 and the trailing "" after user, company and the comma-joined exits.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP01", "NM001,NM002", "" }, (object[])dataOut);
        }

        [Fact]
        public void ServerDateProgramPathsAndRMT()
        {
            Login();
            // Only a one-minute window is checked, since the time is taken on the server.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-e 1", "A", "ana", out dataOut);
            // Each program name gets ".exe " and the shared parameters appended, in order.
            Assert.Equal(new object[] { "NM001.exe -e 1", "NM002.exe -e 1" }, (object[])dataOut);
            Assert.Equal(2, server.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void EjecutarSQL_SelectsOrReturnsTheError()
        {
            Login();
            int n;
            Apply("cargos", "1;Jefe", out n);
            object dataOut;
            string error;
            // Only "SELECT * FROM name" on a known provider is accepted, in any case, and each
            // record becomes one element.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select * from cargos" }, out dataOut, out error));
            Assert.Equal(new object[] { "1;Jefe" }, (object[])dataOut);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "DROP TABLE cargos" }, out dataOut, out error));
            Assert.Equal("Sentencia no soportada: DROP TABLE cargos", error);
            TimesOut(() => server.EjecutarSQL(new object[] { "select * from cargos" }, out dataOut, out error));
        }

        [Fact]
        public void LostConnection_ReconnectsAndLogsInAgain()
        {
            Login();
            int n;
            Apply("turnos", "1;Mañana", out n);
            Restart("secreta");
            // After a restart the old session has no user, so this read passes only if the wrapper
            // reconnects and logs in again with the saved account.
            Assert.Equal("1;Mañana", Read("turnos", -1, DBNull.Value, out n));
            Restart("secreta");
            object dataOut;
            string error;
            // Mono reports the lost connection as a timeout: the statement is not resent, but the next one goes through.
            Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT * FROM turnos" }, out dataOut, out error));
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT * FROM turnos" }, out dataOut, out error));
            Restart("cambiada");
            // With the password changed, the automatic re-login fails, and its error text is what
            // the read throws.
            COMException e = Assert.Throws<COMException>(() => Read("turnos", -1, DBNull.Value, out n));
            Assert.Equal("Usuario o clave no válidos", e.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            server.Dispose();
            // After Dispose the wrapper is expected to throw instead of reopening the channel.
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
