/*
 * Forwards each COM call to a WCF channel held in com that speaks IAppServerService. Along the way
 * it turns COM variant arguments (DBNull, single values) into the object[] parameters the contract
 * expects, and turns failures into COMException. Set_Appserver has to run first, since it creates
 * the channel and records host and port. ProgramLogin records its input so that InicializaServer
 * can build a new channel and replay the login. Several methods use that after a
 * CommunicationException or TimeoutException and then retry the call once, while others only
 * report the failure. Dispose closes the channel, or aborts it when it is faulted.
 */
namespace KGnPacdaBD
{
    using KGnPacdaBD.ServiceReference;
    using System;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using System.ServiceModel;

    /// <summary>
    /// AutoDual makes the runtime generate a dual class interface whose dispatch layout follows
    /// member order, so reordering or inserting public members changes what early-bound COM clients
    /// see.
    /// </summary>
    [ComVisible(true), Guid("167222F4-0E8E-4F1F-AC00-71ACEB08AF83"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KGnPacdaBD.KGnPacda")]
    public class KGnPacda : IKGnPacda, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so a call before that throws NullReferenceException
        /// inside the try and reaches the caller as a COMException carrying that type name.
        /// </summary>
        private KGnPacdaBD.ServiceReference.IAppServerService com;
        /// <summary>
        /// Login input kept by ProgramLogin so InicializaServer can replay it on a new channel;
        /// g_data_out and g_Txterror receive the replayed login's outputs.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;
        /// <summary>
        /// Fixed text appended to the exception type name when a call fails on the connection and
        /// no retry is made.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel; Set_Appserver supplies one.
        /// </summary>
        public KGnPacda()
        {
        }

        /// <summary>
        /// Retries once through InicializaServer on connection or timeout failures. An exception
        /// thrown by the retry inside a catch block is not caught by the sibling catch clauses, so
        /// it reaches the COM caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
                ret = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    // A null result is replaced by DBNull.Value, which COM interop passes as a
                    // null variant rather than an empty one.
                    return DBNull.Value;
                }
                else
                {
                    return ret;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first; a fault reported by the server is passed on as its message, with no
                // reconnect.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Builds a new channel and logs in again with the stored input before repeating
                // the same call with the same arguments.
                this.InicializaServer();
                ret = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ret;
                }
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                ret = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ret;
                }
            }
            catch (Exception ex)
            {
                // Anything else is wrapped with its type name glued to its message, with no
                // separator between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises Params into the object[] the contract requires, then discards whatever the
        /// service writes back into it.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes "" before wrapping, so the service gets [""] instead of a DBNull
            // element.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] argParams;
            // An object[] is passed through as it is, while any single value is wrapped. For
            // example, Params = 5 gives argParams = [5], and Params = DBNull gives [""].
            if (Params is object[] && !(Params is DBNull))
            {
                argParams = (object[])Params;
            }
            else
            {
                argParams = new object[1];
                argParams[0] = Params;
            }
            object ret;
            try
            {
                ret = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref argParams, ref OwnerData);
                // The caller's Params always comes back as "" after a successful call; the array
                // the service returns through argParams is not copied back.
                Params = "";
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                ret = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref argParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                ret = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref argParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] argData;
            // DBNull is sent as [""]. Any other value is cast to object[]; this cast runs outside
            // the try, so a value of another type throws InvalidCastException directly instead of
            // a COMException.
            if (!(Data is DBNull))
            {
                argData = (object[])(Data);
            }
            else
            {
                argData = new object[1];
                argData[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, argData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // A connection failure gets one reconnect and retry, while a timeout below gets
                // none.
                return this.com.AS_DataRequest(ProviderName, argData);
            }
            catch (TimeoutException ex)
            {
                // The timeout is reported as the exception type name followed by the fixed text in
                // Message.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // Same one-time reconnect as AS_DataRequest; the provider-name list is fetched
                // again on the new channel.
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // OwnerData is passed by reference to the retry as well, so whatever the failed
                // attempt left in it is what gets sent again.
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Makes no reconnect attempt on any failure; connection errors are reported with their own
        /// message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel with the stored endpoint values and replays the last login; a
        /// return value of 1 from ProgramLogin, also given when the call cannot reach the server, is
        /// treated as failure and raised with its error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_host, this.g_port);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Returns 1 with an error text for connection and timeout failures instead of
        /// reconnecting, because InicializaServer calls this method and would otherwise call itself
        /// again.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the stored input is updated even when the login then
                // fails.
                g_data_in = p_data_in;
                object[] pDataOut;
                // The cast sits inside the try, so a non-array input reaches the caller as a
                // COMException from the last catch.
                int ret = this.com.ProgramLogin((object[])p_data_in, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // On failure the caller receives 0 in p_data_out and the exception message in
                // p_txtError, along with the return value 1.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] argpDataIN;
            // DBNull is sent as [""]; any other value is cast outside the try, so a non-array
            // input throws InvalidCastException directly.
            if (pDataIN is DBNull)
            {
                argpDataIN = new object[1];
                argpDataIN[0] = "";
            }
            else
            {
                argpDataIN = (object[])(pDataIN);
            }
            try
            {
                object[] pDataOut;
                int ret = this.com.Generic(argpDataIN, out pDataOut);
                pDataOUT = pDataOut;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures are not retried here; the caller gets the type name and the
                // fixed text in Message.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The methods from here on join the type name and text with two spaces, unlike the
                // methods above.
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUTOut;
                // The out array is copied back only on success; every failure path throws, so
                // pDataOUT is never set when an exception occurs.
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTOut);
                pDataOUT = pDataOUTOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The object[] cast is inside the try, so a wrong input type is reported through
                // the last catch as a COMException.
                return this.com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUTOut;
                // The result code and pStError come from the service unchanged; this method does
                // not interpret them.
                int ret = this.com.EjecutarSQL((object[])pDataIN, out pDataOUTOut, out pStError);
                pDataOUT = pDataOUTOut;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a reconnect the query runs a second time with the same input, unlike
                // Generic, which gives up on the same failure.
                this.InicializaServer();
                object[] pDataOUTOut;
                int ret = this.com.EjecutarSQL((object[])pDataIN, out pDataOUTOut, out pStError);
                pDataOUT = pDataOUTOut;
                return ret;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object[] pDataOUTOut;
                int ret = this.com.EjecutarSQL((object[])pDataIN, out pDataOUTOut, out pStError);
                pDataOUT = pDataOUTOut;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            // Stored first, so InicializaServer can later rebuild the channel for the same
            // endpoint.
            this.g_host = host;
            this.g_port = port;
            // The previous channel is aborted, as a faulted one cannot be closed.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // The new channel replaces com for all later calls. It carries no login of its own, so
            // InicializaServer follows this call with ProgramLogin.
            this.com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // The field is left set in both branches.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                    return;
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
    }
}
