/*
 * Drives one pass over the client's calls against the service whose host and port are the two
 * arguments. It logs in, picks company 01, stores three employee rows, and reads back the rows
 * that contain "a". It then lists the providers, runs a parameterised statement and prints the
 * service's date.
 */
using KNmMovtoBD;
using System;
using System.Text;

// Plays the desktop client's part: creates KNmMovto as the client would through its ProgId and
// calls it against the service at HOST PORT.
class Program
{
    static void Main(string[] args)
    {
        using (var server = new KNmMovto())
        {
            server.Set_Appserver(args[0], args[1]);

            object login;
            string error;
            int code = server.ProgramLogin(new object[] { "demo", "secret" }, out login, out error);
            Console.WriteLine("ProgramLogin: " + code + ", user " + ((object[])login)[0]);

            server.AsignaEmpresa(new object[] { "01" });

            int errors;
            object owner = null;
            // Rows are separated by newlines and fields by tabs, sent as UTF-8 bytes; the packet
            // AS_GetRecords returns is decoded with the same encoding.
            object delta = Encoding.UTF8.GetBytes("1001\tAna\n1002\tLuis\n1003\tMarta");
            object applied = server.AS_ApplyUpdates("EMPLEADOS", delta, 0, out errors, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : applied) + ", " + errors + " errors");

            int recsOut;
            object filter = "a";
            // Count -1 asks for every matching row rather than a maximum, and the filter goes by
            // reference, so the call may replace it.
            object records = server.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref filter, ref owner);
            Console.WriteLine("AS_GetRecords (rows with 'a'): " + recsOut + "\n" + Encoding.UTF8.GetString((byte[])records));

            Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());

            object output;
            // The first element is the statement and the rest are the values for its placeholders,
            // in order.
            code = server.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET NOMBRE = ? WHERE CODIGO = ?", "Ana", 1001 }, out output, out error);
            Console.WriteLine("EjecutarSQL: " + code + ", statements so far " + ((object[])output)[0]);

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        }
    }
}
