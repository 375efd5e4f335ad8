using System;
using System.ServiceModel;
using AppServerStub;
using KNmNsuviBD;
using Xunit;

namespace KNmNsuviBD.Tests
{
    // Each test starts the stand-in server on one port; the tests of one class never run in parallel.
    public class ComAppServerTests : IDisposable
    {
        const int Port = 18731;
        ServiceHost host = AppServer.Start(Port, "ana", "secreta");
        readonly ComAppServer server = new ComAppServer();

        public void Dispose()
        {
            server.Dispose();
            host.Close();
        }

        int Login(string password, out object dataOut, out string error)
        {
            server.Set_Appserver("localhost", Port.ToString());
            return server.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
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
        }
    }
}
