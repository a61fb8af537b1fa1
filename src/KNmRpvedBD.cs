/*
 * Each public method here, except the constructor and Dispose, passes its call to a WCF channel
 * and reports channel failures to COM callers as COMException. Set_Appserver must run first to
 * create the channel, and ProgramLogin should run next, because both save the values that
 * InicializaServer reuses to rebuild the channel and log in again. AS_ApplyUpdates, AS_GetRecords
 * and EjecutarSQL reconnect and repeat the call once after a communication or timeout failure.
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest repeat the call only after a
 * communication failure, and the rest convert every failure directly. DBNull or scalar arguments
 * are reshaped into object[] where the contract expects arrays, and Dispose closes or aborts the
 * channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KNmRpvedBD.ServiceReference;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace KNmRpvedBD
{
    /// <summary>
    /// COM-visible contract for the operations beyond IAppServer; COM clients bind to it by its
    /// fixed Guid, so changing the Guid breaks clients built against the old one.
    /// </summary>
    [ComVisible(true)]
    [Guid("E369F30F-759C-4985-BF60-AD5DAD9AB5C6")]
    public interface IAppServerBridge
    {                
        /// <summary>
        /// Must be called before any other member, because it creates the channel every call goes
        /// through.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);    
	    /// <summary>
	    /// Returns the service's result code; a lost connection or timeout returns 0 with the message
	    /// in p_txtError. The reconnect path treats both 1 and a lost connection as a failed login.
	    /// </summary>
	    Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);    
	    Int32 Generic(Object pDataIN, out Object pDataOUT);        
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// The AutoDual class interface and the ProgId let COM clients create this class by name and
    /// call it either late-bound or early-bound.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B667404D-86C1-4219-8143-B9E2AD226752")]
    [ProgId("KNmRpvedBD.KNmRpved")]
    public class KNmRpved : IAppServerBridge, IAppServer, IDisposable
    {
       /// <summary>
       /// WCF channel created by Set_Appserver; it is null until then and is replaced on each
       /// reconnect.
       /// </summary>
       private IKNmRpvedWCF com = null;
       /// <summary>
       /// Login payload saved by ProgramLogin so that InicializaServer can repeat the same login
       /// after rebuilding the channel.
       /// </summary>
       private object g_data_in = null;
       /// <summary>
       /// Receives the outputs of the repeated login in InicializaServer; an Int32 here means
       /// ProgramLogin hit a lost connection.
       /// </summary>
       private object g_data_out = null;
       private string g_Txterror = null;

       /// <summary>
       /// Address values saved by Set_Appserver and passed back to it when the channel is rebuilt.
       /// </summary>
       private string g_valueA = null;
       private string g_valueB = null;
       /// <summary>
       /// Text appended after the exception type name when a communication or timeout failure is
       /// reported instead of retried.
       /// </summary>
       private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation needs this public parameterless constructor; the channel stays null until
        /// Set_Appserver.
        /// </summary>
        public KNmRpved()
        {
            
        }

        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a VARIANT null
        /// rather than an empty variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Object vReturn = null;
            try
            {
            vReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            if (vReturn == null) return System.DBNull.Value;
	        else return vReturn;
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and logged in again, then the call is repeated once;
                // ErrorCount and OwnerData then come from that second call.
                InicializaServer();
                vReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vReturn == null) return System.DBNull.Value;
                else return vReturn;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vReturn == null) return System.DBNull.Value;
                else return vReturn;
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            Object[] vParams = null;
            // A null CommandText becomes empty and a DBNull Params becomes an empty string, so
            // neither reaches the service as null or DBNull.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";           

            // Only an object[] is passed through as it is; any other value is wrapped in a
            // one-element array. Example: Params = 5 is sent as { 5 }, and a DBNull is sent as {
            // "" }.
            if (Params is Object[] && (!(Params is System.DBNull)))
                vParams = (Object[])Params;
            else
            {
                vParams = new Object[1];
                vParams[0] = Params;
            }           
            Object Result=null;
            try
            {
            Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
            // Params is reset to an empty string after the call, so the caller never receives the
            // array the service may have returned through vParams.
            Params = "";                   
            return Result;
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] vData = null;

            // Data must be DBNull or an object[]; DBNull is sent as a one-element array holding an
            // empty string.
            if (!(Data is System.DBNull))
                vData = (Object[])Data;
            else
            {
                vData = new Object[1];
                vData[0] = "";
            }  

            try
            {
            return com.AS_DataRequest(ProviderName, vData);                
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vData);                
            }
            catch (TimeoutException Error3)
            {
                // A timeout is not retried here; the caller gets the exception type name followed
                // directly by the inactivity text.
                throw new COMException(Error3.GetType().FullName + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Retried once after a reconnect on a communication failure, but a timeout is
                // reported without a retry.
                return com.AS_GetProviderNames();
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames(); 
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message);
            }

        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // Same retry rule as AS_GetProviderNames; OwnerData is passed by reference so the
                // service's changes reach the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);      
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }  
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData); 
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Same retry rule as AS_GetProviderNames; Row is sent as it is, without the array
                // reshaping used by AS_GetRecords.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);      
            }   
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            } 
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); 
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AS_ calls, a communication failure is not retried here and is
                // reported with its own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }            
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {
                throw new COMException(Error2.Message);           
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved address values and logs in again with the saved
        /// payload. A result code of 1, or a lost connection (ProgramLogin then leaves the integer
        /// 0 in g_data_out), throws the error text; any other code counts as success. This relies
        /// on Set_Appserver and ProgramLogin having succeeded once before.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is Int32)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Saves both values for reconnects and replaces the channel; the old one is aborted.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA; g_valueB = valueB;
            // Abort is used instead of Close because the old channel may already be faulted, and
            // Close on a faulted channel throws.
            if (com != null) ((IClientChannel)com).Abort();

            // Nuevo descubrimiento
            var discover = new ServiceWrapper<IKNmRpvedWCF>(valueA, valueB);
            // Every later call uses this channel until the next Set_Appserver or reconnect.
            com = discover.Channel;
        }

	    public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {                
            try
            {
                // Saved before the cast, so InicializaServer replays exactly what the caller
                // passed.
                g_data_in = p_data_in;
                // The payload must be an object[]; any other value fails the cast and is reported
                // as a COMException by the last handler.
                Object[] vpData_in = (Object[])p_data_in;
                Object[] vpData_out;
                int result = com.ProgramLogin(vpData_in, out vpData_out, out p_txtError);
                p_data_out = vpData_out;
                return result;
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {               
                // A lost connection is returned as code 0 instead of being thrown, and the Int32 0
                // in p_data_out lets InicializaServer tell it apart from a real login result.
                p_data_out = 0; p_txtError = Error2.Message;
                return 0;
            }
            catch (TimeoutException Error3)
            {           
                p_data_out = 0; p_txtError = Error3.Message;
                return 0;
            }
            catch (Exception Error4)
            {           
                throw new COMException(Error4.Message);  
            }
        }
       
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] vpDataIN;
            // A DBNull argument is sent as a one-element array holding an empty string; any other
            // value must already be an object[].
            if (pDataIN is System.DBNull) { vpDataIN = new Object[1]; vpDataIN[0] = ""; }
            else vpDataIN = (Object[])pDataIN;       
            
            try
            {
                Object[] vpDataOUT;
                int result = com.Generic(vpDataIN, out vpDataOUT);
                pDataOUT = vpDataOUT;
                return result;
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {
                // Communication failures are not retried here, and the reported text is the type
                // name followed directly by the inactivity message.
                throw new COMException(Error2.GetType().FullName + Message);
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + Error4.Message); 
            }
        }
	   
	    public DateTime BuscarFechaServidor()
	    {
            try
            {
		        // Returns the server's DateTime unchanged; every failure, including a lost
		        // connection, becomes a COMException with no reconnect.
		        return com.BuscarFechaServidor();
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {
                // This method and the ones below separate the type name from the text with two
                // spaces.
                throw new COMException(Error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + "  " + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + "  " + Error4.Message); 
            }  
	    }

	    public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No reconnect is attempted, so after a dropped channel this call fails until
                // another method reconnects or Set_Appserver runs again.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {
                throw new COMException(Error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + "  " + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + "  " + Error4.Message); 
            }
	    }	
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so an argument that is not an array is reported as a
                // COMException carrying the InvalidCastException type name.
                Object[] vpArrPrograma = (Object[])pArrPrograma;
                Object[] vpDataOUT;
                com.BuscarPathProgramaArreglo(vpArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vpDataOUT);
                pDataOUT = vpDataOUT;
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {
                throw new COMException(Error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + "  " + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + "  " + Error4.Message); 
            }
        }

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                // The count returned by the service is passed back unchanged; a non-array argument
                // is reported like in BuscarPathProgramaArreglo.
                Object[] vpDataIN = (Object[])pDataIN;
                return com.GenerarRMT(vpDataIN);
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {
                throw new COMException(Error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + "  " + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + "  " + Error4.Message); 
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Fire-and-forget from the caller's view: it returns nothing, and only a thrown
                // COMException signals failure.
                Object[] vpDataIN = (Object[])pDataIN;
                com.AsignaEmpresa(vpDataIN);
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException Error2)
            {
                throw new COMException(Error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Error3)
            {
                throw new COMException(Error3.GetType().FullName + "  " + Message);
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + "  " + Error4.Message); 
            }
        }

        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                // The result code and pStError come from the service; only transport failures are
                // turned into retries or exceptions.
                Object[] vpDataIN = (Object[])pDataIN;
                Object[] vpDataOUT;
                int result = com.EjecutarSQL(vpDataIN, out vpDataOUT, out pStError);
                pDataOUT = vpDataOUT;
                return result;
            }
            catch (FaultException Error)
            {
                throw new COMException(Error.Message);
            }
            catch (CommunicationException)
            {
                // The cast is repeated because vpDataIN from the try block is out of scope in this
                // handler.
                InicializaServer();
                Object[] vpDataIN = (Object[])pDataIN;
                Object[] vpDataOUT;
                int result = com.EjecutarSQL(vpDataIN, out vpDataOUT, out pStError);
                pDataOUT = vpDataOUT;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] vpDataIN = (Object[])pDataIN;
                Object[] vpDataOUT;
                int result = com.EjecutarSQL(vpDataIN, out vpDataOUT, out pStError);
                pDataOUT = vpDataOUT;
                return result;
            }
            catch (Exception Error4)
            {
                throw new COMException(Error4.GetType().FullName + "  " + Error4.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close would throw on it; any other channel is
        /// closed, which ends its session gracefully.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

    }
}
