// Stand-in for the application server that serves the IKGnPacdaWCF contract, a separate program
// that is not to be had here: it answers each call from the call's input and the session's state.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using KGnPacdaBD.ServiceReference;

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Open(port);
            Console.WriteLine("AppServer escuchando en net.tcp://127.0.0.1:" + port + "/IAppServerService");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/IAppServerService");
            host.Open();
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        /// <summary>
        /// Midas providers, shared by every session: a record is one line of text.
        /// </summary>
        private static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        private string user;
        private string company;

        private void CheckLogin()
        {
            if (this.user == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private List<string> Records(string ProviderName)
        {
            this.CheckLogin();
            List<string> records;
            if (!Providers.TryGetValue(ProviderName, out records))
            {
                throw new FaultException("Proveedor " + ProviderName + " no existe");
            }
            return records;
        }

        /// <summary>
        /// A data packet is a provider's records as UTF-8 text, one per line.
        /// </summary>
        private static byte[] Packet(IEnumerable<string> records)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", records));
        }

        private static string[] Unpack(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.CheckLogin();
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                {
                    Providers[ProviderName] = new List<string>();
                }
                Providers[ProviderName].AddRange(Unpack(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Providers)
            {
                List<string> records = this.Records(ProviderName);
                List<string> sent = Count < 0 ? records : records.Take(Count).ToList();
                RecsOut = sent.Count;
                return Packet(sent);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (Providers)
            {
                return Packet(this.Records(ProviderName).Where(r => r.Contains(Convert.ToString(Data[0]))));
            }
        }

        public object AS_GetProviderNames()
        {
            this.CheckLogin();
            lock (Providers)
            {
                return string.Join(",", Providers.Keys.OrderBy(k => k, StringComparer.Ordinal));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
            {
                return this.Records(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Providers)
            {
                List<string> records = this.Records(ProviderName);
                string row = Unpack(Row)[0];
                return Packet(records.Where(r => r.StartsWith(row)));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Providers)
            {
                List<string> records = this.Records(ProviderName);
                if (CommandText != "DELETE")
                {
                    throw new FaultException("Comando no admitido: " + CommandText);
                }
                records.Clear();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length == 2 ? pDataIN[0] as string : null;
            string password = user != null ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            this.user = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.CheckLogin();
            pDataOUT = new object[] { this.user, this.company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.CheckLogin();
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Programa no indicado");
            }
            Console.WriteLine("Salida " + this.user + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.CheckLogin();
            string parameters = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe" + parameters)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.CheckLogin();
            this.company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.CheckLogin();
            try
            {
                string sql = (string)pDataIN[0];
                if (!sql.StartsWith("SELECT ", StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("Sentencia no admitida: " + sql);
                }
                pDataOUT = new object[] { new DataTable().Compute(sql.Substring(7), null) };
                pStError = "";
                return 0;
            }
            catch (Exception ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
