/*
 * Exposes a WCF service to COM clients by forwarding each COM call to a session-bound channel,
 * turning variant arguments into object arrays and WCF exceptions into COMException. Set_Appserver
 * must run before any other call because it creates the channel held in com; until then a call
 * that reaches the channel fails on a null reference and surfaces as a COMException. ProgramLogin
 * saves its input so that the AS_ methods other than AS_Execute can rebuild the channel after a
 * CommunicationException, log in again and retry the call once. The remaining methods do not
 * reconnect, and Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;
using System.Runtime.InteropServices;
using KEd3pircBD.ServiceReference;

namespace KEd3pircBD
{
    /// <summary>
    /// The fixed GUID keeps this COM interface's identity the same across builds, so registered
    /// clients keep binding to it.
    /// </summary>
    [Guid("62F77560-F6DD-477B-A5E4-94DA4ABA3F37")]
    [ComVisible(true)]
    public interface IKEd3pirc {
        /// <summary>
        /// Stores host and port for later reconnects as well as creating the channel, so it must be
        /// called before login.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// p_data_in must be an object array. The return is the service's code, and
        /// InicializaServer treats zero as success. A timeout returns -1 instead of throwing.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual generates a class interface usable by both early- and late-bound COM clients, and
    /// the ProgId is the name COM callers use to create the object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("KEd3pircBD.KEd3pirc"), Guid("AA46FDFC-C179-4939-9E8B-F55712C1560D")]
	public class KEd3pirc : IKEd3pirc , Midas.IAppServer , IDisposable
	{

        /// <summary>
        /// Spanish notice that the inactivity time was exceeded and the user must sign in again. It
        /// replaces the server text in timeout errors, and in communication errors of the non-AS_
        /// methods, where it is appended to the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. The same object is cast to IClientChannel for Abort,
        /// Close and the state check, which works because WCF channel proxies implement both the
        /// contract and IClientChannel.
        /// </summary>
        private IKEd3pircWCF com;

        /// <summary>
        /// ProgramLogin keeps this login payload so InicializaServer can replay it on a fresh
        /// channel. The two fields below only receive the outputs of that replay, and g_Txterror
        /// becomes the COMException text when the replay is rejected.
        /// </summary>
        private object g_data_in=null;
        private object g_data_out=null;
        private string g_Txterror=null;

        /// <summary>
        /// Set_Appserver keeps the endpoint here so a reconnect targets the same server.
        /// </summary>
        private string g_host;
        private string g_port;

		/// <summary>
		/// COM activation uses this parameterless constructor, and it does no work, so the object
		/// has no channel until Set_Appserver runs.
		/// </summary>
		public KEd3pirc()
		{
		}

        /// <summary>
        /// Reconnects after a CommunicationException. It builds a fresh channel and logs in again
        /// with the saved payload, because the contract requires a session and a new channel starts
        /// without one. Set_Appserver and ProgramLogin must already have run, or this replays null
        /// values. A nonzero login result is raised as a COMException carrying the server's error
        /// text. The timeout path of ProgramLogin returns -1, so a timeout is raised with its text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);

            // ProgramLogin stores g_data_in again with the same value. Its fault, communication
            // and general failures throw COMException themselves and leave here before the nonzero
            // check.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror); 
            }
        }

        #region Midas.IAppServer Members

        /// <summary>
        /// Aborts any existing channel, then replaces the channel reference.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            this.g_host = host;
            this.g_port = port;

            // The new proxy is built before the old channel is aborted, so if construction throws,
            // com still refers to the previous channel while host and port are already
            // overwritten.
            ServiceWrapper<IKEd3pircWCF> proxy = new ServiceWrapper<IKEd3pircWCF>(host, port);

            if (com != null)
                ((IClientChannel)com).Abort();

            this.com = proxy.Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is mapped to DBNull.Value, so the COM caller receives a Null
                // variant rather than an empty reference.
                if (obRet == null)
                    return System.DBNull.Value;
                else
                    return obRet;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // first. Otherwise a server-side fault would take the reconnect-and-retry path
                // below.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only one retry is made. The reconnect and the second call run inside this catch
                // block, so any exception they throw leaves the method directly and is not handled
                // by the catch clauses that follow.
                InicializaServer();
                object obRet1 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obRet1 == null)
                    return System.DBNull.Value;
                else
                    return obRet1;
            }
            catch (System.TimeoutException e)
            {              
                // Timeouts report only the exception type and the inactivity notice, without the
                // server's detail.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                // Covers everything else, such as a NullReferenceException before Set_Appserver.
                // The type name is joined directly to the message with no separator.
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM inputs before the call: a null command becomes empty, and a DBNull
            // Params becomes an empty string that is wrapped below.
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] Parametros;
            // The contract needs object[], so a scalar is wrapped in a one-element array. For
            // example, DBNull becomes "" and then [""], "x" becomes ["x"], and an existing array
            // is passed through unchanged.
            if (Params is object[])
                Parametros = (object[])Params;
            else
            {
                Parametros = new object[1];
                Parametros[0] = Params;
            }

            try
            {
                object obRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);

                // The caller's Params is reset to an empty string after the call. Any array
                // returned through ref Parametros is not copied back into it.
                Params = "";

                return obRet;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once with the same normalised arguments. As in
                // AS_ApplyUpdates, a failure here propagates without passing through the handlers
                // below.
                InicializaServer();
                object obRet1 = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                    Options, CommandText, ref Parametros, ref OwnerData);

                Params = "";

                return obRet1;
            }
            catch (System.TimeoutException e)
            {               
                // In this method and the AS_ methods that follow, the type name and the inactivity
                // notice are joined with no separator.
                throw new COMException(e.GetType().FullName + Message);
            }     
            catch (Exception err)
            {   
                throw new COMException(err.GetType().FullName + err.Message);
            }           
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parametros;

            // This conversion runs before the try, so a Data value that is not an array throws
            // InvalidCastException straight to the caller instead of becoming a COMException. A
            // null Data is not DBNull and passes through as a null array.
            if (!(Data is System.DBNull))
                Parametros = (object[])Data;
            else
            {
                // A DBNull becomes a one-element array holding an empty string, so the contract
                // never receives DBNull.
                Parametros = new object[1];
                Parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Retries once with the same array after the session has been rebuilt.
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }     
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }           
        }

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
                // The call takes no arguments, so the retry simply repeats it on the new channel.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }     
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }           
        }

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
                // OwnerData is updated only by the attempt that succeeds, because a failed call
                // throws before the ref value is written back.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }     
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }           
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Unlike AS_DataRequest, Row is sent without any conversion, so DBNull or scalar
                // values reach the service as given.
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
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }     
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }           
        }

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
                // This method does not reconnect. A dropped session surfaces to the caller as a
                // COMException carrying the WCF message, and com keeps the broken channel until
                // Set_Appserver runs again.
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }     
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }           
        }

        #endregion
        #region Canales
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is saved before the cast and the call, so InicializaServer can
                // replay it even when this login attempt fails.
                g_data_in = p_data_in;
                // A payload that is not an array throws InvalidCastException, which the last
                // handler rethrows with only its message.
                object[] ArrayDatos = (object[])p_data_in;
                object[] ArrayDatosOut;

                int iRet = com.ProgramLogin(ArrayDatos, out ArrayDatosOut, out p_txtError);
                p_data_out = ArrayDatosOut;
                return iRet;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new COMException(ex.Message); }
            catch (System.TimeoutException ex) {
                // Out parameters must be assigned on this returning path, so p_data_out gets a
                // boxed zero rather than an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] P_Params;
            // Same DBNull handling as AS_DataRequest. It also runs outside the try, so a payload
            // that is not an array throws InvalidCastException unwrapped.
            if (!(pDataIN is System.DBNull))
                P_Params = (object[])pDataIN;
            else
            {
                P_Params = new object[1];
                P_Params[0] = "";
            }
            try
            {
                object[] P_Datos;
                int iRet = com.Generic(P_Params, out P_Datos);
                pDataOUT = P_Datos;
                return iRet;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic does not reconnect. A lost channel is reported with the inactivity
                // notice, and later calls keep using the same channel until Set_Appserver replaces
                // it.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }     
            catch (Exception ex)
            {   
                throw new COMException(ex.GetType().FullName + ex.Message);
            }            
        }
        #endregion

        #region Metodos Web No. 1
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Passes the DateTime from the service straight through. Each failure becomes a
                // COMException, and communication and timeout errors carry the inactivity notice
                // after a two-space separator.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                // Because this call has no result, success is known only from the absence of an
                // exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, 
                                                out object pDataOUT)
        {
            try
            {
                object[] P_Datos;
                // pArrPrograma must be an object array. The cast is inside the try, so any other
                // value reaches the general handler, and the three strings are sent as given.
                object[] P_Params = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(P_Params, pStParams, pStTipUsua, pStCodUsua, out P_Datos);
                // Receives the service's array unchanged. On any failure the method throws instead
                // of returning.
                pDataOUT = P_Datos;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                object[] P_Params = (object[])pDataIN;
                // The service's code is returned unchanged and is not interpreted here.
                return com.GenerarRMT(P_Params);
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                object[] P_Params = (object[])pDataIN;
                // The input is only cast, so a null pDataIN becomes a null array and is sent as
                // null.
                com.AsignaEmpresa(P_Params);
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }            
        }
        #endregion

        #region Metodos Web No.2

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] P_Params = (object[])pDataIN;
                object[] P_Datos;
                // pStError is written directly by the service call, so on a normal return the
                // error text comes only from the server.
                int iRet = com.EjecutarSQL(P_Params, out P_Datos, out pStError);
                pDataOUT = P_Datos;
                return iRet;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }            
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] ArrayDatos = (object[])pDataIn;

                object[] ArrayDatosOut;
                int iRet = com.Procesar(ArrayDatos, out ArrayDatosOut, out pStError);
                pDataOut = ArrayDatosOut;
                return iRet;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                // Like ProgramLogin, and unlike EjecutarSQL and Progreso, a timeout here returns
                // -1 with the exception message in pStError and a boxed zero in pDataOut. Callers
                // therefore must check the return code as well as catch COMException.
                pDataOut = 0;
                pStError = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }            
        }

        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] ArrayDatos = (object[])pDataIn;
                object[] ArrayDatosOut;
                // Unlike Procesar, Progreso raises timeouts as a COMException carrying the
                // inactivity notice.
                int iRet = com.Progreso(ArrayDatos, out ArrayDatosOut, out pStError);
                pDataOut = ArrayDatosOut;
                return iRet;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }            
        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            // Before Set_Appserver there is no channel, and Dispose does nothing.
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // com is not cleared afterwards.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();                
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
