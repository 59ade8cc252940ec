/*
 * Exposes a COM object that forwards the IKGnTreca and Midas.IAppServer calls to a WCF channel of
 * IKGnTrecaWCF, turning Object arguments into object[] and exceptions into COMException.
 * Set_Appserver must run first, as it builds the channel and remembers the endpoint, and
 * ProgramLogin remembers its input. With both stored, InicializaServer can rebuild the channel and
 * log in again. Every Midas method except AS_Execute, and also EjecutarSQL, does this once on
 * CommunicationException and then retries the call. The other methods only report failures, and
 * Dispose closes or aborts the current channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KGnTrecaBD
{
    [Guid("339AD097-2859-480A-B26D-ED761310AB17"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KGnTrecaBD.KGnTreca")]
    public class KGnTreca : IKGnTreca, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a timeout or connection loss is reported;
        /// the Midas methods and Generic join the two with no separator, the other methods with two
        /// spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Current channel: null until the first Set_Appserver, then replaced on each later call to
        /// it, including the one InicializaServer makes.
        /// </summary>
        private ServiceReference.IKGnTrecaWCF com;
        /// <summary>
        /// Last login input, stored by ProgramLogin before it calls the server, so InicializaServer
        /// can replay it on a new channel.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;

        /// <summary>
        /// Endpoint from the last Set_Appserver, reused by InicializaServer to build the
        /// replacement channel.
        /// </summary>
        private string g_serverAddress;
        private string g_serviceName;

        /// <summary>
        /// The object is unusable until Set_Appserver runs, since every forwarding member
        /// dereferences com.
        /// </summary>
        public KGnTreca()
        {

        }

        /// <summary>
        /// Reconnects to the remembered endpoint and replays the stored login. Only a login result
        /// of 1 throws. If the replayed login itself hits a connection loss or timeout,
        /// ProgramLogin returns 0, so nothing is thrown here and the caller goes on to retry its
        /// request on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            // The contract uses SessionMode.Required, so the new channel carries a new session and
            // the earlier login is sent again on it.
            int result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (result == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Must be called before any other member; until then com is null. The old channel is
        /// aborted and replaced.
        /// </summary>
        public void Set_Appserver(string serverAddress, string serviceName)
        {
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;

            // Abort tears the old channel down at once and, unlike Close, does not throw on a
            // faulted channel, which it may be when InicializaServer calls this after a connection
            // loss.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKGnTrecaWCF>(serverAddress, serviceName).Channel;
        }

        #region MIDAS
        /// <summary>
        /// Retries once after reconnecting on connection loss. A timeout is reported, not retried,
        /// as the server may already have applied the delta. The retry sits inside a catch clause,
        /// so a failure during it escapes as a raw WCF exception rather than a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null result goes back to COM as DBNull, which marshals as a Null variant
                    // rather than an empty one.
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }

            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // above the CommunicationException one; otherwise server-side errors would trigger
                // a reconnect and a repeated call. The same order holds in every method below.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                object retryResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retryResult == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return retryResult;
                }
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, e.g.
                // System.InvalidCastException directly followed by its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

     
        /// <summary>
        /// Converts CommandText and Params to the forms the WCF contract takes and forwards the
        /// request. On success Params is always handed back as an empty string. Unlike the other
        /// Midas methods, it reconnects and retries once on a timeout as well as on a connection
        /// loss. A failure during either retry escapes the catch clause as a raw exception.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Params must become an object[]: DBNull turns into "" and is wrapped as {""}, a
            // scalar such as 5 is wrapped as {5}, and an existing object array passes unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] tmpArray;
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                tmpArray = (object[])Params;
            }
            else
            {
                tmpArray = new object[1];
                tmpArray[0] = Params;
            }

            try
            {
                object records = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpArray, ref OwnerData);
                // The array the server wrote back into tmpArray is dropped, and the caller's
                // Params is overwritten.
                Params = "";
                return records;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object records = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpArray, ref OwnerData);
                Params = "";
                return records;
            }
            catch (TimeoutException)
            {
                // A timeout is retried too, so the request reaches the server a second time even
                // if the first attempt finished there.
                InicializaServer();
                object records = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpArray, ref OwnerData);
                Params = "";
                return records;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Data must be DBNull or an object array: the cast sits outside the try block, so any
        /// other type escapes as an InvalidCastException rather than a COMException.
        /// </summary>
        public  object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tmpArray;
            if (!(Data is System.DBNull))
            {
                tmpArray = (object[])Data;
            }
            else
            {
                tmpArray = new object[1];
                tmpArray[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, tmpArray);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, logs in again and sends the same array once more; a failure here is
                // not wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, tmpArray);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// On connection loss it reconnects and asks once more, while a timeout is only reported.
        /// </summary>
        public  object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref, so whatever the server writes there reaches the COM caller,
        /// also after the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }


        /// <summary>
        /// Row goes to the server as received, without the object[] conversion AS_DataRequest
        /// applies; a connection loss triggers one reconnect and retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        /// <summary>
        /// The only Midas method that never reconnects: a connection loss is reported as a
        /// COMException carrying just the exception's message, so the caller decides whether to run
        /// the command again.
        /// </summary>
        public  void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns the server's result code. A connection loss or timeout does not throw: the
        /// method returns 0, sets p_data_out to the integer 0 rather than an array and puts the
        /// exception message in p_txtError. It never reconnects, since InicializaServer calls it
        /// and reconnecting here would loop back through that method.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login leaves this input
                // for the next InicializaServer.
                g_data_in = p_data_in;         //Guarda Automaticamente los Datos Para Re-Login                
                // A non-array input throws InvalidCastException, which the last catch clause turns
                // into a COMException.
                object[] vParametersIn = (object[])p_data_in;
                object[] dataOut;
                int result = com.ProgramLogin(vParametersIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;

            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception exc)
            {

                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }

        }

        /// <summary>
        /// DBNull input is sent as {""}, and anything else must be an object array, since that cast
        /// runs before the try and a wrong type escapes unwrapped. A connection loss or timeout is
        /// reported, not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] param;
            if (pDataIN is System.DBNull)
            {
                param = new object[1];
                param[0] = "";
            }
            else
            {
                param = (object[])pDataIN;
            }

            try
            {
                object[] dataOut;
                int result = com.Generic(param, out dataOut);
                pDataOUT = dataOut;
                return result;

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);

            }
        }

        /// <summary>
        /// Returns the value of com.BuscarFechaServidor unchanged; every failure is reported as a
        /// COMException, with no reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }


        }

        /// <summary>
        /// Failures are reported and never retried, with the type name and text separated by two
        /// spaces.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }

            catch (FaultException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }

        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array pArrPrograma is reported as a
                // COMException beginning with System.InvalidCastException.
                object[] pArr = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(pArr, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);

            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);

            }
        }

        /// <summary>
        /// A non-array pDataIN is reported as a COMException, and a connection loss is not retried.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;
                return com.GenerarRMT(param);
            }

            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Same conversion and error handling as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;
                com.AsignaEmpresa(param);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the server's result with its output array and error text. On a connection loss
        /// it reconnects, logs in again and repeats the call once; a timeout is only reported.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIN;
                object[] dataOut;
                int result = com.EjecutarSQL(param, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Variables declared in the try block are out of scope here, so the cast and the
                // locals are repeated for the retry.
                object[] param = (object[])pDataIN;
                object[] dataOut;
                int result = com.EjecutarSQL(param, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);

            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A faulted channel is aborted because Close would throw on it, and a channel in any other
        /// state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {

                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();

                }
                else
                {

                    ((IClientChannel)com).Close();

                }
            }
        }
    }
}
