/*
 * Declares the COM-visible interface, with a fixed GUID, that COM clients call on the proxy. It
 * covers setting the server host and port, login, a generic call, the server date, and data
 * operations whose arguments travel as untyped objects.
 */
namespace KGnPacdaBD
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("D95CDEA7-40EA-462D-BD68-B9EC1D8F13E1")]
    public interface IKGnPacda
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        Int32 GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
