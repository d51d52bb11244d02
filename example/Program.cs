/*
 * Logs into the application server named by the first two arguments through KGnPacda and prints
 * the server time. It then stores the remaining arguments as records of one provider and reads
 * them back. Finally it lists the provider names and disposes the object.
 */
namespace Example
{
    using System;
    using System.Linq;
    using System.Text;
    using KGnPacdaBD;

    /// <summary>
    /// Does the COM caller's part: HOST PORT USER PASSWORD [PROVIDER RECORD...].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KGnPacda com = new KGnPacda();
            com.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = com.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            // ProgramLogin returns 1 on refusal; exit code 1 reports it and no other call is made.
            if (login == 1)
            {
                return 1;
            }
            Console.WriteLine("BuscarFechaServidor: " + com.BuscarFechaServidor());
            if (args.Length > 4)
            {
                object owner = null;
                int errorCount;
                // Each argument after the provider name becomes one line of the UTF-8 delta, so
                // arguments "1;A" "2;B" send "1;A\n2;B".
                com.AS_ApplyUpdates(args[4], Encoding.UTF8.GetBytes(string.Join("\n", args.Skip(5))), 0, out errorCount, ref owner);
                object parameters = DBNull.Value;
                int recsOut;
                object packet = com.AS_GetRecords(args[4], -1, out recsOut, 0, "", ref parameters, ref owner);
                Console.WriteLine("AS_GetRecords: " + recsOut);
                Console.WriteLine(Encoding.UTF8.GetString((byte[])packet));
            }
            Console.WriteLine("AS_GetProviderNames: " + com.AS_GetProviderNames());
            com.Dispose();
            return 0;
        }
    }
}
