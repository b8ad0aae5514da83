/*
 * Forwards the IAppServer provider calls and the application operations of COM clients to a
 * session-based WCF service through the channel held in com. Set_Appserver must run before any
 * call, since it stores its two values and builds the channel; ProgramLogin then keeps its input
 * in g_data_in. InicializaServer replays both steps, so several methods can rebuild the channel,
 * log in again with the same data and repeat their call once after a lost connection. Exceptions
 * from the first call on the channel become COMException or, for ProgramLogin, a return code;
 * Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;

namespace KNmPemovBD
{
    /// <summary>
    /// AutoDual exposes the public members on a dual interface registered under this ProgId,
    /// alongside IKNmPemov; IAppServer lets Midas clients use the class as a provider server.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), Guid("EAF46695-FA22-4612-BA90-F218CBD6FE59"), ProgId("KNmPemovBD.KNmPemov")]
	public class KNmPemov : IKNmPemov, IAppServer, IDisposable // your class must define  Midas.IAppserver
    {
        #region  atributos
        /// <summary>
        /// Null until Set_Appserver runs, so a call before that throws a NullReferenceException,
        /// which the general handlers report as a COMException.
        /// </summary>
        private ServiceReference.IKNmPemovWCF com;
        /// <summary>
        /// Login input from the last ProgramLogin, which InicializaServer sends again after
        /// rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the login that InicializaServer replays; only the error text is
        /// read, to build the COMException when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values last given to Set_Appserver, kept so InicializaServer can build the same
        /// channel again.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        #endregion
        /// <summary>
        /// Appended to the exception type name when a timeout or lost connection is reported; it
        /// asks the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		/// <summary>
		/// Sends a change set to a provider. FaultException is caught before
		/// CommunicationException, from which it derives, so a service-side error is reported
		/// without reconnecting, while a lost connection reconnects and sends the delta once more.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes as a Null variant
                // rather than an Empty one.
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the reconnect or the repeated call fails, that exception leaves as thrown,
                // because the catch clauses below cover only the try block.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (System.TimeoutException ex)
            {
                // The server may have applied the delta before the answer timed out, so it is not
                // sent again: the channel is rebuilt and the timeout is reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // For example a NullReferenceException arrives as its full type name followed
                // directly by its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		/// <summary>
		/// Reads records from a provider after normalizing COM inputs: a null CommandText becomes
		/// an empty string and Params always reaches the service as an array. Timeouts and lost
		/// connections both reconnect and repeat the call once.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Example: a DBNull Params becomes "" here and then the array {""} below; a Params of
            // 5 becomes {5}; an object[] is sent unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] arreglo;
            // A single non-array value is wrapped as a one-element array.
            if (Params is object[])
            {
                arreglo = (object[])Params;
            }
            else
            {
                arreglo = new object[1];
                arreglo[0] = Params;
            }
            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                // Params is reset to "" after every successful call, so any values the service
                // writes back into arreglo never reach the caller.
                Params = "";
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here is retried after
                // reconnecting.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
        /// <summary>
        /// Sends a data packet to a provider as an object array: DBNull becomes {""}, a null Data
        /// passes the cast as a null array, and an object[] is sent as is. A lost connection
        /// reconnects and retries once.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arreglo; 
            // Anything that is neither DBNull nor object[] fails this cast, and the
            // InvalidCastException reaches the caller as it is, since the cast sits outside the try.
            if (!(Data is DBNull))
            {
                arreglo = (object[])Data;
            }
            else
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (System.TimeoutException ex)
            {
                // Unlike AS_GetRecords, a timeout here is reported instead of retried.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// A lost connection reconnects and retries once, while a timeout is only reported with
        /// Message.
        /// </summary>
        public object AS_GetProviderNames() 
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed by reference, so the value the service sets comes back to the
        /// caller; failures are handled as in AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Row and RequestType are sent unchanged; failures are handled as in AS_GetProviderNames.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Has no reconnect: a lost connection is reported with the WCF message alone, without the
        /// type name or Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Logs in on the current channel and returns the service's code, which InicializaServer
        /// reads as failed when it is 1. The input is stored before the cast, so it is replayed
        /// later even if this login failed.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // Inside the try, so a non-array input becomes a COMException carrying only the
                // cast's message.
                object[] arreglo = ((object[])(p_data_in));
                object[] arreglo1;
                int respuesta = com.ProgramLogin(arreglo, out arreglo1, out p_txtError);
                p_data_out = arreglo1;
                return respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection problems during login come back as a failed login, a return code of 1
                // with the message in p_txtError, and p_data_out holds 0 instead of an array.
                p_data_out = 0; p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0; p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// Sends an object array and returns the service's code and output array; a DBNull input
        /// becomes {""}.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arreglo;
            if ((pDataIN is DBNull))
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            else
            {
                // Outside the try, so a non-array input reaches the caller as an
                // InvalidCastException, not a COMException.
                arreglo = ((object[])(pDataIN));
            }
            try
            {
                object[] arreglo1;
                int respuesta = com.Generic(arreglo, out arreglo1);
                pDataOUT = arreglo1;
                return respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection is not retried here; the caller gets the type name and
                // Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's date and time; any failure becomes a COMException whose type name
        /// and text are joined by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Errors are reported as in BuscarFechaServidor and never retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-array input becomes a COMException; the service's
        /// array comes back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _arrPrograma = (object[])pArrPrograma;

                object[] _pDataOut;

                com.BuscarPathProgramaArreglo(_arrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOut);
                pDataOUT = _pDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer code; a null input passes the cast as a null array.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                return com.GenerarRMT(arreglo);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Failures are reported, never retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                com.AsignaEmpresa(arreglo);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's code, output array and error text. A lost connection reconnects
        /// and repeats the call once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                object[] arreglo1;
                int resultado = com.EjecutarSQL(arreglo, out arreglo1, out pStError);
                pDataOUT = arreglo1;
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Cast again because the variables of the try block are out of scope in this
                // handler.
                object[] arreglo = (object[])pDataIN;
                object[] arreglo1;
                int resultado = com.EjecutarSQL(arreglo, out arreglo1, out pStError);
                pDataOUT = arreglo1;
                return resultado;
            }
            catch (System.TimeoutException ex)
            {
                // As in AS_ApplyUpdates, the server may have run the statement already.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #region Conectar Servidores
        /// <summary>
        /// Rebuilds the channel from the stored values and logs in again with g_data_in. A return
        /// of 1, which includes a login whose own connection was lost, is thrown as a COMException
        /// carrying the login's error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Stores the two values and replaces the channel with one built by ServiceWrapper from
        /// them; InicializaServer calls it to drop the old channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel, often faulted after a lost connection, is aborted before it is
            // replaced.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // Later code casts this proxy to IClientChannel, so the Channel from ServiceWrapper
            // must implement it.
            com = new ServiceWrapper<ServiceReference.IKNmPemovWCF>(valueA, valueB).Channel;
        }
        #endregion
        #region EventHandlers
        private void OnChannelFaulted(object sender, System.EventArgs e)
        {

        }
        #endregion
        #region destructor

        /// <summary>
        /// Aborts a faulted channel because Close on a faulted channel throws; otherwise closes it.
        /// The com reference is kept.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
