/*
 * Exposes an application server to COM clients by forwarding every call to a WCF channel
 * (IAppServerWcf) and turning WCF errors into COMException. Set_Appserver must run first, because
 * it builds the channel that every other member uses. ProgramLogin keeps its input so that
 * InicializaServer can rebuild the channel and replay the login after a communication failure.
 * Because the service contract requires a session, that replay is needed before a new channel can
 * carry calls. Each method handles lost connections in its own way: it either reconnects and
 * retries once, reports the inactivity text, or (in ProgramLogin) returns 0 with the error text.
 */
using System;
using System.Runtime.InteropServices;
using KNmUlppaBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmUlppaBD
{
    /// <summary>
    /// COM-facing contract implemented by KNmUlppa; the object parameters carry VARIANT arrays,
    /// which the methods cast to object[] before sending them over WCF.
    /// </summary>
    [ComVisible(true)]
    [Guid("9BE2A9AB-2C68-49CC-BB86-198236554569")]
    public interface IKNmUlppa
    {
        /// <summary>
        /// Must be called before any other member, since the channel field stays null until then; a
        /// call made earlier fails inside its try and reaches the caller as a COMException whose
        /// text begins with System.NullReferenceException.
        /// </summary>
        void Set_Appserver(string direccion, string servicio);
        /// <summary>
        /// Returns the server's login result; InicializaServer treats a result of 1 as a failed
        /// login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes both the explicit members and a dual class interface, and the ProgId lets
    /// late-bound clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [Guid("B503A424-3D72-41EF-8C15-F01F7CC7B671")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmUlppaBD.KNmUlppa")]
    public class KNmUlppa : IKNmUlppa, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a timeout or lost connection is reported
        /// as inactivity.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";        
        /// <summary>
        /// Current WCF proxy; it is replaced by each Set_Appserver call and closed or aborted by
        /// Dispose.
        /// </summary>
        private IAppServerWcf com;
        /// <summary>
        /// Last login payload given to ProgramLogin, replayed by InicializaServer when the channel
        /// is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Address and service kept so InicializaServer can rebuild a channel to the same endpoint.
        /// </summary>
        string g_direccion;
        string g_servicio;
        public KNmUlppa()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored payload, giving the new session
        /// the state the lost one had.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_direccion, g_servicio);
            // ProgramLogin turns communication and timeout errors into a return of 0, so a
            // reconnect that still cannot reach the server does not throw here; the retried call
            // that follows fails instead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            { 
                throw new COMException(g_Txterror);                     
            }        
        }
        public void Set_Appserver(string direccion, string servicio)
        {
            g_direccion = direccion;
            g_servicio = servicio;
            // The old proxy is kept until the new one exists, so com is never left null between
            // the two steps.
            IAppServerWcf anterior = com;
            // Each call creates a fresh channel even when the address and service are unchanged.
            com = new ServiceWrapper<IAppServerWcf>(direccion, servicio).Channel;
            // The replaced channel, often a dropped one, is aborted so that its session and
            // connection are released; Close could wait on a connection that is gone.
            if (anterior != null)
                ((IClientChannel)anterior).Abort();
        }
        /// <summary>
        /// A lost connection or a timeout triggers one reconnect and one retry. The retry runs
        /// inside the catch block, so an exception it throws reaches the caller as is, not as
        /// COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first;
            // otherwise server faults would be treated as lost connections and retried.
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is sent back as DBNull.Value, which COM receives as a Null variant
                // rather than an empty object.
                return res != null ? res : DBNull.Value;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res != null ? res : DBNull.Value;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res != null ? res : DBNull.Value;
            }
            catch (Exception ex)
            {       
                // Type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments into the shapes the WCF contract needs, then calls the
        /// server with one reconnect-and-retry on a lost connection or timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {            
            // A null command is sent as an empty string.
            if (CommandText == null) 
                CommandText = "";
            // A Null variant becomes "" and is then wrapped below, so Params = DBNull sends { ""
            // }, Params = 5 sends { 5 }, and an object[] is passed unchanged.
            if (Params is DBNull) 
                Params = "";
            object[] ParamsArray;
            if (Params is object[] && !(Params is DBNull))
            {   
                ParamsArray = ((object[])Params);
            }
            else
            {
                ParamsArray = new object[1];
                ParamsArray[0] = Params;
            }

            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
                // The caller's Params is reset to "" after the call; the array the server hands
                // back through ParamsArray is not returned.
                Params = "";
                return res;                
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {               
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be an object[] or DBNull; DBNull is sent as { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] PData;
            if (!(Data is DBNull))
            {
                // The cast runs before the try, so a non-array Data reaches the caller as
                // InvalidCastException without COMException wrapping.
                PData = (object[])Data;
            }
            else
            {
                PData = new object[1];
                PData[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, PData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                // Only a lost connection is retried here; a timeout is reported with the
                // inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, PData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                    
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same handling as AS_DataRequest: one retry after a lost connection, inactivity text on
        /// timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                    
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on a lost connection; a timeout is reported without retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same pattern as AS_GetParams; Row and RequestType are passed through unchanged.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Never reconnects: a lost connection is reported with its own message and a timeout with
        /// the inactivity text, so the caller has to recover, for example by calling Set_Appserver
        /// and ProgramLogin again.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, so it is aborted; a healthy one is
        /// closed so the server session ends cleanly.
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
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
            
        /// <summary>
        /// The payload is stored before the call, so InicializaServer can replay it even if this
        /// login fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // This cast is inside the try, so a non-array input becomes a COMException
                // carrying only the message.
                object[] PData = (object[])p_data_in;
                object[] res;
                int iRes = com.ProgramLogin(PData, out res, out p_txtError);
                p_data_out = res;
                return iRes;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection or timeout does not throw; the caller gets 0, a boxed 0 as
                // data and the exception message in p_txtError.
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
            catch (Exception ex)
            {                   
                // Unlike most members, only the message is used here, without the type name.
                throw new COMException(ex.Message);
            }
        }
            

        /// <summary>
        /// A DBNull input is sent as { "" }; a non-array input throws InvalidCastException before
        /// the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] PData;
            if (pDataIN is DBNull)
            {
                PData = new object[1];
                PData[0] = "";
            }
            else
            {
                PData = (object[])pDataIN;
            }
            
            try
            {
                object[] res;
                // No reconnect is attempted; a lost connection and a timeout both produce the
                // inactivity text.
                int iRes = com.Generic(PData, out res);
                pDataOUT = res;
                return iRes;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's clock, with no retry; from here on, messages put two spaces between
        /// the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {                    
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
            
        /// <summary>
        /// Sends the code to the server with no reply data; failures are reported without retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {                  
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
            
        /// <summary>
        /// The program argument must be an object[]; the server's array is returned through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Cast inside the try, so a wrong type becomes a COMException naming
                // InvalidCastException.
                object[] pPrograma = (object[])pArrPrograma;
                object[] res;
                com.BuscarPathProgramaArreglo(pPrograma, pStParams, pStTipUsua, pStCodUsua, out res);
                pDataOUT = res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
            
        /// <summary>
        /// Returns the server's integer result for the given parameter array, with no retry on
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] PParamsRMT = (object[])pDataIN;
                return com.GenerarRMT(PParamsRMT);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
            
        /// <summary>
        /// Forwards the array to the server; a lost connection or timeout is reported, not retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
            
        /// <summary>
        /// Reconnects and retries once on a lost connection or timeout, the same way
        /// AS_ApplyUpdates does.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pParams = (object[])pDataIN;
                object[] res;
                int iRes = com.EjecutarSQL(pParams, out res, out pStError);
                pDataOUT = res;
                return iRes;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // The input is cast again because the variables from the try block are not in
                // scope here.
                object[] pParams = (object[])pDataIN;
                object[] res;
                int iRes = com.EjecutarSQL(pParams, out res, out pStError);
                pDataOUT = res;
                return iRes;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object[] pParams = (object[])pDataIN;
                object[] res;
                int iRes = com.EjecutarSQL(pParams, out res, out pStError);
                pDataOUT = res;
                return iRes;
            }
            catch (Exception ex)
            {                   
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
