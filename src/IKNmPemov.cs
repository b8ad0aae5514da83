/*
 * Declares the COM-visible interface, under a fixed GUID, through which COM clients reach
 * KNmPemov's application operations besides its IAppServer calls. Arrays cross as object variants,
 * and results come back through return values and out parameters.
 */
using System.Runtime.InteropServices;
using System;

namespace KNmPemovBD
{
    [GuidAttribute("0554ACD3-491F-47FB-9643-CE4CF470DE10"), ComVisibleAttribute(true)]
    public interface IKNmPemov
    {
        void Set_Appserver(string valueA, string valueB);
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
