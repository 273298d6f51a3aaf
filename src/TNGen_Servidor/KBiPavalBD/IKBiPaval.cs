/*
 * Declares the COM-visible contract that KBiPaval implements, so COM clients can reach login,
 * generic data, server date, program path, SQL and company-assignment operations; array payloads
 * travel as untyped object parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiPavalBD
{
    [Guid("61E7CBEC-9973-4742-B0C1-6D08ACFF2F95")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IKBiPaval
    {
        /// <summary>
        /// Call this first: the implementation creates its service channel here, and no other
        /// operation works before it.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                            string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
