// Stand-in of the application server's KNmPemovWCF service: it computes each answer from what it
// receives, keeps provider rows in memory and runs no SQL. A data packet is a byte[] of UTF-8
// text, one row a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmPemovBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKNmPemov : IKNmPemovWCF
    {
        /// <summary>
        /// Rows of each provider, shared by all the sessions.
        /// </summary>
        private static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();
        private string usuario;
        private string empresa;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Exigir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (proveedores)
            {
                List<string> filas;
                if (!proveedores.TryGetValue(ProviderName, out filas))
                {
                    proveedores[ProviderName] = filas = new List<string>();
                }
                filas.AddRange(Texto(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Exigir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (proveedores)
            {
                List<string> filas = Filas(ProviderName);
                RecsOut = Count > 0 ? Math.Min(Count, filas.Count) : filas.Count;
                return Paquete(filas.Take(RecsOut));
            }
        }
        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Exigir("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }
        public object AS_GetProviderNames()
        {
            Exigir("AS_GetProviderNames");
            lock (proveedores)
            {
                return string.Join("\n", proveedores.Keys);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Exigir("AS_GetParams", ProviderName);
            lock (proveedores)
            {
                return Filas(ProviderName).Count;
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Exigir("AS_RowRequest", ProviderName, Row, RequestType);
            string inicio = Texto(Row);
            lock (proveedores)
            {
                return Paquete(Filas(ProviderName).Where(fila => fila.StartsWith(inicio)));
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Exigir("AS_Execute", ProviderName, CommandText, Params);
        }
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", (object)pDataIN);
            string nombre = pDataIN != null && pDataIN.Length > 0 ? Texto(pDataIN[0]) : "";
            if (nombre == "")
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar el usuario para ingresar al programa";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { nombre };
            pStError = "";
            return 0;
        }
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Exigir("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }
        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            Exigir("ActualizarSalidas", pStCodProg);
        }
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Exigir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (object)Path.Combine(Environment.CurrentDirectory, codigo + ".exe")).ToArray();
        }
        public int GenerarRMT(object[] pDataIN)
        {
            Exigir("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }
        public void AsignaEmpresa(object[] pDataIN)
        {
            Exigir("AsignaEmpresa", (object)pDataIN);
            empresa = Texto(pDataIN[0]);
        }
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Exigir("EjecutarSQL", (object)pDataIN);
            string sql = Texto(pDataIN[0]);
            if (sql == "")
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar la sentencia SQL";
                return 1;
            }
            pDataOUT = new object[] { sql, empresa };
            pStError = "";
            return 0;
        }

        /// <summary>
        /// Prints the call, then refuses it while the session has not logged in.
        /// </summary>
        private void Exigir(string operacion, params object[] argumentos)
        {
            Registrar(operacion, argumentos);
            if (usuario == null)
            {
                throw new FaultException("Debe ingresar al programa antes de llamar a " + operacion);
            }
        }
        private void Registrar(string operacion, params object[] argumentos)
        {
            Console.WriteLine("{0}({1}) usuario: {2}", operacion, string.Join(", ", argumentos.Select(Formato)), usuario ?? "(ninguno)");
        }
        private static string Formato(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
            {
                return "[" + string.Join(", ", arreglo.Select(Formato)) + "]";
            }
            return valor == null ? "null" : Texto(valor).Replace("\n", " | ");
        }
        private static string Texto(object valor)
        {
            return valor is byte[] ? Encoding.UTF8.GetString((byte[])valor) : Convert.ToString(valor);
        }
        private static byte[] Paquete(IEnumerable<string> filas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", filas));
        }
        private static List<string> Filas(string proveedor)
        {
            List<string> filas;
            if (!proveedores.TryGetValue(proveedor, out filas))
            {
                throw new FaultException("No existe el proveedor " + proveedor);
            }
            return filas;
        }
    }
}
