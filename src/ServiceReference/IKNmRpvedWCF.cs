/*
 * Declares the WCF service contract behind the COM bridge, with one operation for each method the
 * bridge forwards. SessionMode.Required means the binding must support sessions, so each channel
 * carries its own session, and the bridge logs in again after it replaces the channel. Each
 * operation's Action and ReplyAction strings must match the service's, or the messages will not be
 * dispatched. ServiceKnownType(object[]) lets parameters typed as object carry arrays through
 * serialization.
 */
namespace KNmRpvedBD.ServiceReference {
    
    
    /// <summary>
    /// Clase proxy para poder usar el servicio desde el cliente.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRpvedWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmRpvedWCF {
        
        /// <summary>
        /// Delta and OwnerData are typed object, so declaring object[] as a known type is what
        /// allows arrays to travel as their values.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRpvedWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is object[] here even though the bridge receives an object, which is why the
        /// bridge wraps non-array values before making this call.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRpvedWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is object[] on the wire; the bridge turns a DBNull argument into a one-element
        /// array before calling.
        /// </summary>
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRpvedWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRpvedWCF/AS_GetProviderNamesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRpvedWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRpvedWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AS_Execute", ReplyAction="http://kactus/IKNmRpvedWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The out array comes back as object[]; the bridge hands it to COM as a plain object, and
        /// an Int32 there is the bridge's own lost-connection marker.
        /// </summary>
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRpvedWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/Generic", ReplyAction="http://kactus/IKNmRpvedWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Has no ServiceKnownType because it carries only a DateTime and no parameter typed as
        /// object.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRpvedWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        /// <summary>
        /// Like BuscarFechaServidor, this operation needs no known type because its only parameter
        /// is a string.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRpvedWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRpvedWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRpvedWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRpvedWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// The bridge repeats this operation once after a reconnect, so one caller request can
        /// reach the service twice if the first attempt ran before the failure.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpvedWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRpvedWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
