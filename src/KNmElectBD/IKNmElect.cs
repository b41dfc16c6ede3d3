/*
 * Declares the COM-visible contract for the KNmElect class: setting the server address, logging
 * in, and forwarding generic, SQL, date and program-path requests, with arrays passed as untyped
 * object values.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmElectBD
{
    [ComVisible(true)]
    [Guid("516AC7D0-C29B-4C89-B9D9-FFD4A0E0F5E9")]
    public interface IKNmElect
    {
        void Set_Appserver(string servidor, string puerto);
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
