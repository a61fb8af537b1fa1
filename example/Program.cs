// Plays the COM client's part: mono Example.exe HOST:PORT SERVICE USER PASSWORD
using System;
using KNmRpvedBD;

namespace Example
{
    /// <summary>
    /// Takes four arguments, as the usage line shows: args[0] is the server's HOST:PORT, args[1]
    /// the service name, args[2] the user and args[3] the password.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new KNmRpved();
            // The bridge is pointed at the server before any other call, because ProgramLogin and
            // every later call go to this address.
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // The pair goes in as one object array, user first. A result of 0 means logged in;
            // otherwise error carries the server's message and the calls below are skipped.
            int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result == 0)
            {
                Console.WriteLine("Fecha del servidor: " + server.BuscarFechaServidor());
                object owner = null, param = DBNull.Value;
                int errors, count;
                // Each inner array is one row stored under provider Clientes.
                server.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errors, ref owner);
                // A Count of -1 asks for every row, and param starts as DBNull.Value, which stands
                // for no params.
                var rows = (object[])server.AS_GetRecords("Clientes", -1, out count, 0, null, ref param, ref owner);
                Console.WriteLine("Filas leídas: " + count);
                foreach (object[] row in rows)
                    Console.WriteLine("  " + string.Join(", ", row));
            }
            // Calls made on the bridge after Dispose throw COMException.
            server.Dispose();
        }
    }
}
