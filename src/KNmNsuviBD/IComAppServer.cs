/*
 * Declares the COM-visible interface, under a fixed Guid, for the operations ComAppServer adds
 * beyond Midas.IAppServer: endpoint setup, login, generic calls, server date and SQL execution.
 * Set_Appserver must be called first, since it creates the channel the others use.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmNsuviBD
{
    [Guid("23C22A7D-A981-483B-A959-90EE50A5CC1C")]
    [ComVisible(true)]
    public interface IComAppServer
    {
        void Set_Appserver(string host, string port);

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
