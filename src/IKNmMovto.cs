/*
 * Declares the COM-visible contract that COM clients use to set up the service channel, log in and
 * send the remaining service requests.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmMovtoBD
{
    [Guid("595A1F19-AC5A-4223-9244-9571407343C5"),ComVisible(true)]
    public interface IKNmMovto
    {
        /// <summary>
        /// In KNmMovto this must run before any other member, since it creates the channel.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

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
