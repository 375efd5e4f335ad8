// Does the Delphi host's part: creates the COM server's class directly, logs in and reads from the server.
// Usage: mono Client.exe HOST PORT USER PASSWORD
using System;
using KNmNsuviBD;

class Program
{
    static int Main(string[] args)
    {
        using (ComAppServer server = new ComAppServer())
        {
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // A nonzero result means the login failed; error then holds the server's text, which
            // is printed before exiting with 1.
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + server.BuscarFechaServidor());
            Console.WriteLine("Proveedores: " + server.AS_GetProviderNames());
        }
        return 0;
    }
}
