// Stand-in for the KNmMovtoWCF application server behind the contract IKNmMovtoWCF, which can't be
// had here. It serves the contract over net.tcp on 127.0.0.1 and keeps rows of text in memory, per
// company and provider; it runs no SQL. Every answer is computed from the call and that memory.
// Start: mono KNmMovtoWCF.exe PORT
using KNmMovtoBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;

namespace KNmMovtoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKNmMovtoWCF
    {
        // company -> provider -> rows, shared by every session of the process.
        static readonly Dictionary<string, Dictionary<string, List<string>>> Companies = new Dictionary<string, Dictionary<string, List<string>>>();

        string user;
        string company = "";

        static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmMovtoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + args[0] + "/IKNmMovtoWCF");
            host.Open();
            Console.WriteLine("KNmMovtoWCF stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        void CheckLogin()
        {
            if (user == null)
                throw new InvalidOperationException("Session not logged in: call ProgramLogin first");
        }

        Dictionary<string, List<string>> Providers()
        {
            CheckLogin();
            lock (Companies)
            {
                Dictionary<string, List<string>> providers;
                if (!Companies.TryGetValue(company, out providers))
                    Companies[company] = providers = new Dictionary<string, List<string>>();
                return providers;
            }
        }

        List<string> Rows(string provider)
        {
            List<string> rows;
            if (!Providers().TryGetValue(provider, out rows))
                throw new ArgumentException("Unknown provider: " + provider);
            return rows;
        }

        int Append(string provider, IEnumerable<string> rows)
        {
            lock (Companies)
            {
                var providers = Providers();
                List<string> list;
                if (!providers.TryGetValue(provider, out list))
                    providers[provider] = list = new List<string>();
                list.AddRange(rows);
                return list.Count;
            }
        }

        List<string> Select(string provider, Func<string, bool> match)
        {
            lock (Companies)
                return Rows(provider).Where(match).ToList();
        }

        static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        static byte[] Packet(IEnumerable<string> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows));
        }

        static string Tabbed(IEnumerable<object> values)
        {
            return string.Join("\t", values.Select(Convert.ToString));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Append(ProviderName, Text(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string filter = Convert.ToString(Params[0]);
            var rows = Select(ProviderName, r => r.Contains(filter));
            if (Count != -1)
                rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string filter = Convert.ToString(Data[0]);
            return Select(ProviderName, r => r.Contains(filter)).Count;
        }

        public object AS_GetProviderNames()
        {
            lock (Companies)
                return string.Join("\n", Providers().Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Select(ProviderName, r => true).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string start = Text(Row);
            return Packet(Select(ProviderName, r => r.StartsWith(start)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Companies)
                Params = Rows(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Invalid password: the password is empty";
                return 2;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN.Select(Convert.ToString).ToArray<object>();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Append("SALIDAS", new[] { pStCodProg + "\t" + user });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            var programs = Providers().ContainsKey("PROGRAMAS") ? Select("PROGRAMAS", r => true) : new List<string>();
            pDataOUT = pArrPrograma.Select(code =>
            {
                string row = programs.FirstOrDefault(r => r.StartsWith(code + "\t"));
                return (object)(row == null ? "" : row.Substring(row.IndexOf('\t') + 1) + " " + pStParams);
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Append("RMT", new[] { Tabbed(pDataIN) });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = null;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Empty SQL statement";
                return 1;
            }
            pDataOUT = new object[] { Append("SQL", new[] { Tabbed(pDataIN) }) };
            pStError = "";
            return 0;
        }
    }
}
