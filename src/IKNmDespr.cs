/*
 * Declares the COM-visible contract, with a fixed interface GUID, that lets COM clients set the
 * service host and port, log in, and call the remote operations. KNmDespr implements it by
 * forwarding each call to a WCF channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmDesprBD
{
    [ComVisible(true), Guid("B769DBEE-13F0-4B44-97C2-2631E31F4CC0")]
    public interface IKNmDespr
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
