// Each job of KNmPemov, called as the desktop client calls it, against the application server's
// stand-in hosted in-process on a free loopback port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using KNmPemovBD;
using Xunit;

namespace Tests
{
    public class KNmPemovTests : IDisposable
    {
        /// <summary>
        /// Text that KNmPemov's errors contain once its session on the server is gone, as after the
        /// host closes or restarts. The tests match it with Contains, so it may be part of a longer
        /// message.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Collects all console output in the process, including the line the AppServer service
        /// prints for each call, so tests check what the server received by searching it. It is
        /// static, so it keeps the lines of every earlier test; that is why checks look for one
        /// line instead of comparing the whole text.
        /// </summary>
        private static readonly StringWriter salida = new StringWriter();
        private readonly int puerto;
        private ServiceHost host;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own KNmPemov, port and
        /// host.
        /// </summary>
        private readonly KNmPemov servidor = new KNmPemov();
        /// <summary>
        /// Passed by ref to the provider calls and never set by the tests themselves, so it starts
        /// and stays as null unless a call changes it.
        /// </summary>
        private object ownerData;

        static KNmPemovTests()
        {
            // Runs once, before any instance exists, so the server's log lines from every test
            // land in salida.
            Console.SetOut(salida);
        }

        public KNmPemovTests()
        {
            // Port 0 lets the system pick a free loopback port. Stopping the listener frees the
            // port so the host can bind to it, and every restart in a test reuses the same number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // The host is open before the client is pointed at it, and the host:port and service
            // name given here match the address CrearHost listens on.
            IniciarServidor();
            servidor.Set_Appserver("localhost:" + puerto, "KNmPemovWCF");
        }

        public void Dispose()
        {
            // Abort ends the host without waiting on open sessions. Tests that already closed the
            // host still reach this, and there Abort does nothing.
            host.Abort();
        }

        /// <summary>
        /// Starts the stand-in; the operations named in cortadas lose their answers.
        /// </summary>
        private void IniciarServidor(params string[] cortadas)
        {
            // Each start builds a new host on the same port, so the address the client holds stays
            // valid across restarts.
            host = AppServer.Program.CrearHost(puerto);
            foreach (string operacion in cortadas)
            {
                // Behaviors must be added before Open, because the dispatcher calls
                // ApplyDispatchBehavior while opening. Find looks the operation up by its contract
                // name.
                host.Description.Endpoints[0].Contract.Operations.Find(operacion).Behaviors.Add(new CortarRespuesta());
            }
            host.Open();
        }

        private void Ingresar()
        {
            object datos;
            string mensaje;
            // The service refuses every call except ProgramLogin and BuscarFechaServidor until its
            // session has a user, so tests that use other operations log in first.
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "juan", "clave" }, out datos, out mensaje));
        }

        private void Escribir(string proveedor, string filas)
        {
            int errores;
            // Rows go out as UTF-8 text, one per line, which the service splits on '\n' and
            // appends to the provider.
            servidor.AS_ApplyUpdates(proveedor, Encoding.UTF8.GetBytes(filas), 0, out errores, ref ownerData);
        }

        private static string Texto(object paquete)
        {
            // Packets come back as a byte[] of UTF-8 text.
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        [Fact]
        public void SetAppserverConectaYDisposeCierraElCanal()
        {
            servidor.BuscarFechaServidor();
            servidor.Dispose();
            // After Dispose the client's channel is closed, so the same call that worked before
            // now ends in a COMException.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginDevuelveLosDatosOElMensaje()
        {
            object datos;
            string mensaje;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "juan", "clave" }, out datos, out mensaje));
            Assert.Equal(new object[] { "juan" }, datos);
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "", "clave" }, out datos, out mensaje));
            Assert.Equal("Debe indicar el usuario para ingresar al programa", mensaje);
            host.Close();
            // With the host closed, ProgramLogin reports the failure by returning 1 and does not
            // throw, unlike Generic in LosErroresLleganComoCOMException.
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "juan", "clave" }, out datos, out mensaje));
        }

        [Fact]
        public void LeeLosDatosDeUnProveedor()
        {
            Ingresar();
            Escribir("Clientes", "1;Ana\n2;Luis\n3;Ana Maria");
            Assert.Contains("Clientes", ((string)servidor.AS_GetProviderNames()).Split('\n'));
            // The service answers AS_GetParams with the provider's row count, 3 here.
            Assert.Equal(3, servidor.AS_GetParams("Clientes", ref ownerData));
            object parametros = DBNull.Value;
            int registros;
            // Count 2 takes the first two of the three rows, in the order they were written, and
            // RecsOut is 2.
            Assert.Equal("1;Ana\n2;Luis", Texto(servidor.AS_GetRecords("Clientes", 2, out registros, 0, null, ref parametros, ref ownerData)));
            Assert.Equal(2, registros);
            // The log shows what reached the server: the null CommandText arrived as an empty
            // string, and the DBNull Params arrived as an empty array, printed as [].
            Assert.Contains("AS_GetRecords(Clientes, 2, 0, , []) usuario: juan", salida.ToString());
            // AS_RowRequest keeps the rows that start with the given text, and "2" matches only
            // "2;Luis".
            Assert.Equal("2;Luis", Texto(servidor.AS_RowRequest("Clientes", "2", 0, ref ownerData)));
            Assert.Equal("a,1", servidor.AS_DataRequest("Clientes", new object[] { "a", 1 }));
            // DBNull sent as Data reaches the server as data that joins to an empty string.
            Assert.Equal("", servidor.AS_DataRequest("Clientes", DBNull.Value));
        }

        [Fact]
        public void EscribeLosDatosDeUnProveedor()
        {
            Ingresar();
            int errores;
            // The service returns null here, yet the client gives back the DBNull.Value instance
            // itself, which is why Assert.Same is used.
            Assert.Same(DBNull.Value, servidor.AS_ApplyUpdates("Pedidos", Encoding.UTF8.GetBytes("7;Mesa"), 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            Assert.Equal(1, servidor.AS_GetParams("Pedidos", ref ownerData));
            object parametros = "x";
            servidor.AS_Execute("Pedidos", "borrar", ref parametros, ref ownerData);
            // AS_Execute returns nothing, so only the log line shows that the command and params
            // arrived.
            Assert.Contains("AS_Execute(Pedidos, borrar, x) usuario: juan", salida.ToString());
        }

        [Fact]
        public void GenericEnviaLosDatosYDBNullComoVacio()
        {
            Ingresar();
            object datos;
            Assert.Equal(2, servidor.Generic(new object[] { "a", 5 }, out datos));
            Assert.Equal(new object[] { "a", 5 }, datos);
            // The service returns the array's length and echoes the array back, which shows DBNull
            // went out as a one-element array holding an empty string.
            Assert.Equal(1, servidor.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaDelServidor()
        {
            // Client and host run on the same machine, so the server date must fall within a
            // minute of the test's clock.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscaRutasDeProgramasYActualizaSalidas()
        {
            Ingresar();
            object rutas;
            servidor.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "A", "juan", out rutas);
            // The service builds each path from its current directory, which is the same one the
            // test runs in.
            Assert.Equal(new object[] { Path.Combine(Environment.CurrentDirectory, "NOM001.exe") }, rutas);
            servidor.ActualizarSalidas("NOM001");
            Assert.Contains("ActualizarSalidas(NOM001) usuario: juan", salida.ToString());
        }

        [Fact]
        public void GenerarRMTEnviaLosDatos()
        {
            Ingresar();
            // The result is the element count of what the server received.
            Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresaDeLaSesion()
        {
            Ingresar();
            servidor.AsignaEmpresa(new object[] { "EMP01" });
            object datos;
            string mensaje;
            servidor.EjecutarSQL(new object[] { "select 1" }, out datos, out mensaje);
            // The company is kept per session, because the service is PerSession, and EjecutarSQL
            // echoes it as the second element.
            Assert.Equal(new object[] { "select 1", "EMP01" }, datos);
        }

        [Fact]
        public void EjecutarSQLDevuelveElResultadoOElMensaje()
        {
            Ingresar();
            object datos;
            string mensaje;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select 1" }, out datos, out mensaje));
            Assert.Equal("select 1", ((object[])datos)[0]);
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out datos, out mensaje));
            Assert.Equal("Debe indicar la sentencia SQL", mensaje);
        }

        [Fact]
        public void ReconectaYRepiteElIngresoTrasReiniciarElServidor()
        {
            Ingresar();
            object parametros = DBNull.Value, datos;
            int registros;
            string mensaje;
            // Under Mono a restarted server shows up as a timeout: AS_GetRecords sends the call
            // again, while AS_ApplyUpdates and EjecutarSQL reconnect and report it.
            Action[] llamadas =
            {
                () => Escribir("Facturas", "1;F1"),
                () => Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select 1" }, out datos, out mensaje)),
            };
            foreach (Action llamada in llamadas)
            {
                // Closing and reopening drops the server session, so the next call fails with the
                // inactivity text. The repeated call then succeeds only because the client
                // connected and logged in again; the new session would otherwise refuse it.
                host.Close();
                IniciarServidor();
                Assert.Contains(Inactividad, Assert.Throws<COMException>(llamada).Message);
                llamada();
            }
            host.Close();
            IniciarServidor();
            // Rows survive restarts because the service keeps them in a static dictionary. Count 0
            // is not above zero, so every row comes back.
            Assert.Equal("1;F1", Texto(servidor.AS_GetRecords("Facturas", 0, out registros, 0, "", ref parametros, ref ownerData)));
            // The server carries out the update and the SQL but their answers are lost: neither is
            // sent again.
            host.Close();
            // This host cuts off the answers of the two named operations after they have run.
            IniciarServidor("AS_ApplyUpdates", "EjecutarSQL");
            // A new channel and a new login on the new host make sure the failures below come from
            // the cut answers, not from the restart.
            servidor.Set_Appserver("localhost:" + puerto, "KNmPemovWCF");
            Ingresar();
            Assert.Throws<COMException>(() => Escribir("Cobros", "1;C1"));
            // The failed write still stored its one row, which shows the server carried it out.
            Assert.Equal(1, servidor.AS_GetParams("Cobros", ref ownerData));
            Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "update cuentas" }, out datos, out mensaje));
            // A single log line for the SQL means the client did not send it a second time. The
            // text appears only in this test, so earlier output cannot match.
            Assert.Single(salida.ToString().Split('\n'), linea => linea.StartsWith("EjecutarSQL([update cuentas])"));
        }

        [Fact]
        public void LosErroresLleganComoCOMException()
        {
            Ingresar();
            COMException error = Assert.Throws<COMException>(() => servidor.AS_GetParams("NoExiste", ref ownerData));
            // The message of the server's FaultException arrives unchanged in the COMException.
            Assert.Equal("No existe el proveedor NoExiste", error.Message);
            host.Close();
            object datos;
            error = Assert.Throws<COMException>(() => servidor.Generic(new object[] { "a" }, out datos));
            Assert.Contains(Inactividad, error.Message);
            // Dispose after the host has closed must return without throwing for the test to pass.
            servidor.Dispose();
        }

        /// <summary>
        /// Drops the session once the server has carried out the call, so its answer never arrives
        /// (Mono's service side runs the operation's invoker but no parameter inspector).
        /// </summary>
        private class CortarRespuesta : IOperationBehavior, IOperationInvoker
        {
            /// <summary>
            /// The dispatcher's own invoker, captured when the host opens; it still runs the
            /// operation.
            /// </summary>
            private IOperationInvoker original;

            public void ApplyDispatchBehavior(OperationDescription operacion, DispatchOperation despacho)
            {
                original = despacho.Invoker;
                // From here on the dispatcher calls this class for the operation.
                despacho.Invoker = this;
            }
            public object Invoke(object instancia, object[] entradas, out object[] salidas)
            {
                // The operation runs first, so its effects on the service remain. Only then is the
                // channel aborted, and the reply is lost.
                object respuesta = original.Invoke(instancia, entradas, out salidas);
                OperationContext.Current.Channel.Abort();
                return respuesta;
            }
            public object[] AllocateInputs() { return original.AllocateInputs(); }
            /// <summary>
            /// Returning true makes the dispatcher use Invoke, so the Begin and End methods, which
            /// throw, are never reached.
            /// </summary>
            public bool IsSynchronous { get { return true; } }
            public IAsyncResult InvokeBegin(object instancia, object[] entradas, AsyncCallback llamada, object estado) { throw new NotSupportedException(); }
            public object InvokeEnd(object instancia, out object[] salidas, IAsyncResult resultado) { throw new NotSupportedException(); }
            /// <summary>
            /// Nothing is needed on the client side or at validation; only the dispatch side is
            /// changed.
            /// </summary>
            public void AddBindingParameters(OperationDescription operacion, BindingParameterCollection parametros) { }
            public void ApplyClientBehavior(OperationDescription operacion, ClientOperation cliente) { }
            public void Validate(OperationDescription operacion) { }
        }
    }
}
