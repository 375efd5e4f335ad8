// Stand-in for the Kactus application server, which cannot be had here. It serves the IAppServerWcf contract
// over net.tcp with one account and a store in memory: provider name -> records, a record being one line of
// text whose key is the text before its first ';'. Values in 'object' slots are strings or numbers only
// (Mono's WCF ignores ServiceKnownType on operations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using KNmNsuviBD.ServiceReference;

namespace AppServerStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IAppServerWcf
    {
        // Compartido por todas las sesiones (y por los reinicios del servidor, como una base de datos).
        static string cuenta, clave;
        static readonly Dictionary<string, List<string>> Store = new Dictionary<string, List<string>>();
        static readonly Dictionary<string, object> UltimosParams = new Dictionary<string, object>();

        // Por sesión.
        string usuario;
        string empresa = "";
        readonly List<string> salidas = new List<string>();

        public static ServiceHost Start(int port, string user, string password)
        {
            cuenta = user;
            clave = password;
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + port + "/" + typeof(IAppServerWcf).Name);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("AppServer escuchando en " + host.Description.Endpoints[0].Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Key(string record)
        {
            int i = record.IndexOf(';');
            return i < 0 ? record : record.Substring(0, i);
        }

        void Sesion()
        {
            if (usuario == null) throw new FaultException("Sesión no iniciada");
        }

        List<string> Provider(string name)
        {
            Sesion();
            List<string> records;
            return Store.TryGetValue(name, out records) ? records : new List<string>();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length == 2 && Equals(pDataIN[0], cuenta) && Equals(pDataIN[1], clave))
            {
                usuario = cuenta;
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Store)
            {
                List<string> records = Provider(ProviderName);
                Store[ProviderName] = records;
                List<string> rechazados = new List<string>();
                foreach (string record in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (records.Any(r => Key(r) == Key(record))) rechazados.Add(record);
                    else records.Add(record);
                }
                ErrorCount = rechazados.Count;
                return rechazados.Count == 0 ? null : string.Join("\n", rechazados);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Store)
            {
                Sesion();
                if (!Store.ContainsKey(ProviderName)) throw new FaultException("Proveedor desconocido: " + ProviderName);
                object filtro = Params.Length > 0 ? Params[0] : null;
                UltimosParams[ProviderName] = filtro;
                IEnumerable<string> records = Store[ProviderName];
                if (filtro is string && (string)filtro != "") records = records.Where(r => Key(r) == (string)filtro);
                if (Count >= 0) records = records.Take(Count);
                List<string> leidos = records.ToList();
                RecsOut = leidos.Count;
                return string.Join("\n", leidos);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (Store)
            {
                return string.Join("\n", Provider(ProviderName).Where(r => Data.Contains(Key(r))));
            }
        }

        public object AS_GetProviderNames()
        {
            lock (Store)
            {
                Sesion();
                return string.Join("\n", Store.Keys.OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Store)
            {
                Sesion();
                object filtro;
                return UltimosParams.TryGetValue(ProviderName, out filtro) ? filtro : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Store)
            {
                return Provider(ProviderName).FirstOrDefault(r => Key(r) == Convert.ToString(Row));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Store)
            {
                List<string> records = Provider(ProviderName);
                if (!string.Equals(CommandText, "DELETE", StringComparison.OrdinalIgnoreCase))
                    throw new FaultException("Comando no soportado: " + CommandText);
                string key = Convert.ToString(Params);
                OwnerData = records.RemoveAll(r => Key(r) == key);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa, string.Join(",", salidas) }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            lock (Store)
            {
                Sesion();
                string sql = Convert.ToString(pDataIN[0]);
                Match m = Regex.Match(sql, @"^\s*SELECT\s+\*\s+FROM\s+(\S+)\s*$", RegexOptions.IgnoreCase);
                if (m.Success && Store.ContainsKey(m.Groups[1].Value))
                {
                    pDataOUT = Store[m.Groups[1].Value].ToArray<object>();
                    pStError = "";
                    return 0;
                }
                pDataOUT = new object[0];
                pStError = "Sentencia no soportada: " + sql;
                return 1;
            }
        }
    }
}
