/*
 * Exposes a WCF session service to COM clients. KNmDespr implements the COM interface and
 * IAppServer by passing each call to the IBridgeServiceWcf channel held in com, and it converts
 * COM values such as DBNull and single values into the object[] arrays the contract expects.
 * Set_Appserver must run first to open the channel, and ProgramLogin stores the login data;
 * together they give InicializaServer what it needs to reopen the channel and log in again. Some
 * methods reconnect this way on a CommunicationException or TimeoutException and repeat the call
 * once, while others only rethrow. Exceptions caught by the catch clauses are rethrown as
 * COMException, which a COM caller receives as an error result.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KNmDesprBD.ServiceReference;
using KactusDiscovery;


namespace KNmDesprBD
{
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), Guid("5BBD935B-1021-4A71-A83B-67048932057E"), ProgId("KNmDesprBD.KNmDespr")]
    public class KNmDespr : IKNmDespr, IAppServer, IDisposable
    {
        /// <summary>
        /// The proxy channel every remote call goes through; it stays null until Set_Appserver
        /// runs, and each Set_Appserver call replaces it.
        /// </summary>
        IBridgeServiceWcf com;

        /// <summary>
        /// Login data from the last ProgramLogin call, sent again by InicializaServer when it logs
        /// in on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the automatic re-login; InicializaServer uses g_Txterror as the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, used to reopen the channel after a
        /// communication failure.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Fixed user-facing text telling the user the inactivity time was exceeded and to log in
        /// again; it replaces the exception's own message for timeouts and, in some methods, for
        /// communication failures.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Opens no channel. Until Set_Appserver runs, com is null, so a remote call made inside a
        /// try block fails with a NullReferenceException that the general catch turns into a
        /// COMException.
        /// </summary>
        public KNmDespr()
        {
        }

        /// <summary>
        /// Reconnects with the stored host, port and login data. A login result of 1 is raised with
        /// the server's error text. Any other result, including the 0 that ProgramLogin returns on
        /// a communication error or timeout, lets the caller go on and repeat its call on the new
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }


        /// <summary>
        /// Forwards a delta to the service. A null result becomes DBNull.Value, which COM interop
        /// marshals as a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null) return DBNull.Value;
                else return resultado;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // first; faults reported by the service are passed on without reconnecting.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so an exception it throws skips the later
                // catch clauses and reaches the caller without being turned into a COMException.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return DBNull.Value;
                else
                    return resultado;
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so timeouts need their own
                // clause; here they reconnect and retry once, like communication failures.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return DBNull.Value;
                else
                    return resultado;
            }
            catch (Exception e)
            {
                // Puts the exception's full type name directly in front of its message, with no
                // separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes COM input before the call. A null CommandText becomes an empty string, and
        /// Params is wrapped into a one-element array unless it already is one: Params = 5 gives
        /// {5}, and DBNull gives {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] object_params;
            if (Params is object[])
                object_params = (object[])Params;
            else
            {
                object_params = new object[1];
                object_params[0] = Params;
            }
            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref object_params, ref OwnerData);
                // On success Params is set to an empty string, so whatever the service writes back
                // into object_params is not returned to the caller.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and sends the same normalized CommandText and parameter array once
                // more.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref object_params, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref object_params, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast sits outside the try, so any other value
        /// raises an InvalidCastException that is not turned into a COMException. DBNull is sent as
        /// {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] object_params;
            if (Data is DBNull == false)
                object_params = (object[])Data;
            else
            {
                object_params = new object[1];
                object_params[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, object_params);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, object_params);
            }
            catch (TimeoutException ex)
            {
                // Timeouts are not retried here; the caller gets the exception's type name
                // followed by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Only a communication failure reconnects and retries; a timeout reports the inactivity
        /// text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Error handling matches AS_GetProviderNames; OwnerData is passed by reference, so the
        /// service's value for it reaches the caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-on-communication-failure handling as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ calls, a communication failure is not retried; the caller only gets
        /// its message as a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            // Stores host and port before replacing the channel, so a later InicializaServer
            // reconnect targets the same endpoint.
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Opens a fresh channel on every call. The previous one, which may be broken, is aborted first.
            if (com != null) ((IClientChannel)com).Abort();
            // The new channel becomes com and is used by every later call until the next
            // Set_Appserver.
            com = new ServiceWrapper<IBridgeServiceWcf>(pStServidor, pStPuerto).Channel;
        }

        /// <summary>
        /// Logs in through the current channel and keeps p_data_in so InicializaServer can log in
        /// again later. p_data_in must be an object[]; other values fail the cast and come back as
        /// a COMException. A communication error or timeout is not raised: the method returns 0,
        /// sets p_data_out to 0 and puts the exception's message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] locP_data_in = (object[])p_data_in;
                object[] locP_data_out;
                int locResult = com.ProgramLogin(locP_data_in, out locP_data_out, out p_txtError);
                p_data_out = locP_data_out;
                return locResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}. Any other value must be an object[], and that cast sits
        /// outside the try, so a value of the wrong type escapes as an InvalidCastException.
        /// Communication failures and timeouts are not retried and both report the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] locpDataIN;

            if (pDataIN is DBNull)
            {
                locpDataIN = new object[1];
                locpDataIN[0] = "";
            }
            else
                locpDataIN = (object[])pDataIN;
            object[] locpDataOUT;

            try
            {
                int locResult = com.Generic(locpDataIN, out locpDataOUT);
                pDataOUT = locpDataOUT;
                return locResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. No failure is retried, and the COMException text
        /// separates the type name from the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a program code to the service, with the same error handling as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try, so a value of the wrong
        /// type reaches the caller as a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] locpArrPrograma = (object[])pArrPrograma;
                object[] locpDataOUT;
                com.BuscarPathProgramaArreglo(locpArrPrograma, pStParams, pStTipUsua, pStCodUsua, out locpDataOUT);
                pDataOUT = locpDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts pDataIN to object[] inside the try and returns the service's integer result; no
        /// failure is retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] locpDataIN = (object[])pDataIN;
                return com.GenerarRMT(locpDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same handling as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] locpDataIN = (object[])pDataIN;
                com.AsignaEmpresa(locpDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a request on the service and returns its result, output array and error text.
        /// Communication failures and timeouts both reconnect and repeat the call once, and each
        /// retry path casts pDataIN again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] locpDataIN = (object[])pDataIN;
                object[] locpDataOUT;
                int locResult = com.EjecutarSQL(locpDataIN, out locpDataOUT, out pStError);
                pDataOUT = locpDataOUT;
                return locResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object[] locpDataIN = (object[])pDataIN;
                object[] locpDataOUT;
                int locResult = com.EjecutarSQL(locpDataIN, out locpDataOUT, out pStError);
                pDataOUT = locpDataOUT;
                return locResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] locpDataIN = (object[])pDataIN;
                object[] locpDataOUT;
                int locResult = com.EjecutarSQL(locpDataIN, out locpDataOUT, out pStError);
                pDataOUT = locpDataOUT;
                return locResult;
            }
            catch (Exception D_Ex)
            {
                throw new COMException(D_Ex.GetType().FullName + "  " + D_Ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the channel if one was opened. A faulted channel is aborted instead, because
        /// Close on a faulted WCF channel throws.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion
    }
}
