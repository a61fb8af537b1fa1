// Part of the stand-in application server: one instance per client session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRpvedBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmRpvedWCF
    {
        public static IDictionary<string, string> Users = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<object[]>> Tables = new Dictionary<string, List<object[]>>();
        private static readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        private string user;
        private object company;

        /// <summary>
        /// Prints the call and refuses it when the session has not logged in.
        /// </summary>
        private void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null) throw new FaultException("Sesión no iniciada");
        }

        private static string Show(object value)
        {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            if (value is object[]) return "{" + string.Join(", ", ((object[])value).Select(Show)) + "}";
            return value.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Show(pDataIN[0]) + ")");
            string password;
            if (Users.TryGetValue((string)pDataIN[0], out password) && password == (string)pDataIN[1])
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta);
            var errors = new List<object>();
            lock (Tables)
            {
                List<object[]> table;
                if (!Tables.TryGetValue(ProviderName, out table)) Tables[ProviderName] = table = new List<object[]>();
                foreach (var item in (object[])Delta)
                {
                    if (item is object[]) table.Add((object[])item);
                    else errors.Add(item);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, CommandText, Params);
            lock (Tables)
            {
                AppServerService.Params[ProviderName] = Params;
                List<object[]> table;
                if (!Tables.TryGetValue(ProviderName, out table)) throw new FaultException("Proveedor no encontrado: " + ProviderName);
                var rows = (Count == -1 ? table : table.Take(Count)).ToArray<object>();
                RecsOut = rows.Length;
                return rows;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Tables) return Tables.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            object value;
            lock (Tables) return Params.TryGetValue(ProviderName, out value) ? value : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row);
            List<object[]> table;
            lock (Tables)
                if (Tables.TryGetValue(ProviderName, out table))
                    return table.FirstOrDefault(r => Equals(r[0], ((object[])Row)[0]));
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
            lock (Tables) AppServerService.Params[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", user, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pStError = "";
            return 0;
        }
    }
}
