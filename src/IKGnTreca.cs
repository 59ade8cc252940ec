/*
 * Declares, under a fixed GUID, the COM-visible interface that KGnTreca implements: choosing the
 * endpoint, logging in and the non-Midas calls, with every array argument typed as Object.
 */
using System;
using System.Runtime.InteropServices;

namespace KGnTrecaBD
{
    [Guid("5C694259-F741-4203-B682-254D3FE68E19"), ComVisible(true)]
    public interface IKGnTreca
    {
        /// <summary>
        /// Must run before the other members, since the implementing class has no channel until
        /// then.
        /// </summary>
        void Set_Appserver(string serverAddress, string serviceName);


        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);

    }
}
