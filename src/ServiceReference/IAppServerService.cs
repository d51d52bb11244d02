namespace KGnPacdaBD.ServiceReference
{
    using System;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKGnPacdaWCF", SessionMode=SessionMode.Required)]
    public interface IAppServerService
    {
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnPacdaWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKGnPacdaWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/AS_GetRecords", ReplyAction="http://kactus/IKGnPacdaWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnPacdaWCF/AS_DataRequest", ReplyAction="http://kactus/IKGnPacdaWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKGnPacdaWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnPacdaWCF/AS_GetParams", ReplyAction="http://kactus/IKGnPacdaWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/AS_RowRequest", ReplyAction="http://kactus/IKGnPacdaWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/AS_Execute", ReplyAction="http://kactus/IKGnPacdaWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnPacdaWCF/ProgramLogin", ReplyAction="http://kactus/IKGnPacdaWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/Generic", ReplyAction="http://kactus/IKGnPacdaWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKGnPacdaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKGnPacdaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKGnPacdaWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnPacdaWCF/GenerarRMT", ReplyAction="http://kactus/IKGnPacdaWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKGnPacdaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKGnPacdaWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnPacdaWCF/EjecutarSQL", ReplyAction="http://kactus/IKGnPacdaWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
