// Plays the desktop client's part: creates KNmPemov as COM would, logs in, writes two rows to a
// provider, reads them back and asks for the server's date.
// Arguments: host:port, service name, user, password.
using System;
using System.Text;
using KNmPemovBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmPemov servidor = new KNmPemov();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string mensaje;
            int codigo = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out mensaje);
            object[] usuario = datos as object[];
            Console.WriteLine("ProgramLogin: {0} {1}", codigo, codigo == 0 && usuario != null ? string.Join(", ", usuario) : mensaje);
            if (codigo == 0 && usuario != null)
            {
                object ownerData = null;
                object parametros = DBNull.Value;
                int errores, registros;
                servidor.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("1;Ana Perez\n2;Luis Gomez"), 0, out errores, ref ownerData);
                byte[] paquete = (byte[])servidor.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: {0} filas\n{1}", registros, Encoding.UTF8.GetString(paquete));
                Console.WriteLine("BuscarFechaServidor: {0}", servidor.BuscarFechaServidor());
            }
            servidor.Dispose();
        }
    }
}
