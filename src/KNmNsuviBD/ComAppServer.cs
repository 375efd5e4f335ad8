/*
 * Exposes a remote WCF application service to COM clients. Each public method turns COM-style
 * arguments (DBNull, boxed object[] variants) into the typed arrays the IAppServerWcf contract
 * expects. It then forwards the call over one shared channel and turns service errors into
 * COMException. Set_Appserver must run first to build the channel, and ProgramLogin records its
 * input so a later reconnect can log in again. On CommunicationException several operations call
 * InicializaServer, which rebuilds the channel from the saved host and port, replays the login and
 * repeats the call once; other operations, and most timeouts, only report the failure.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmNsuviBD
{
    /// <summary>
    /// AutoDual generates a class interface covering every public member, so COM clients reach the
    /// Midas.IAppServer operations, the IComAppServer operations and Dispose through both IDispatch
    /// and vtable binding; the Guid and ProgId fix the registration identity clients bind to.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4C996221-7A56-457F-86FB-209B43E6E8BE")]
    [ProgId("KNmNsuviBD.KNmNsuvi")]
    public class ComAppServer : IComAppServer, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Client channel for the service contract; null until Set_Appserver runs and replaced on
        /// every reconnect. Every call on it sits inside a try block, so using an operation before
        /// Set_Appserver surfaces as a COMException from the general handler.
        /// </summary>
        private ServiceReference.IAppServerWcf com;
                
        /// <summary>
        /// Appended to the exception type name when a timeout or, in some methods, a communication
        /// failure is reported; e.g. a timeout in AS_DataRequest yields "System.TimeoutException"
        /// directly followed by this text, with no separator.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        

        /// <summary>
        /// Delta goes to the service unchanged; ErrorCount and OwnerData come back through the same
        /// out and ref parameters.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado;
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value so the COM caller receives a null variant
                // rather than an empty one.
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the CommunicationException one or it could never be reached; only the
                // service's own message is passed on.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and repeats the call once; an exception from
                // this second attempt is not caught by the sibling handlers and reaches the caller
                // as it is.
                InicializaServer();
                object resultado;
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (TimeoutException e)
            {
                // A timeout also reconnects, but the update is not resent; the caller gets a
                // COMException and must decide whether to repeat it.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Saves host and port so InicializaServer can rebuild the channel later, then builds a new
        /// channel through ServiceWrapper and stores it in com.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<ServiceReference.IAppServerWcf>(host, port).Channel;
        }

        
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // COM callers may pass a null string; the contract receives "" instead.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Normalizes Params into the object[] the contract takes: DBNull becomes "" and is
            // then wrapped as {""}, an existing object[] is passed as is, and any other value is
            // wrapped as a one-element array, e.g. 5 becomes {5}.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] mParams;
            if (Params is object[] && Params is DBNull == false)
            {
                mParams = (object[])Params;
            }
            else
            {
                mParams = new object[] { Params };
            }
            
            try
            {
                object resultado;
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                // The caller's Params is reset to "" after the call; values the service returns
                // through mParams are not copied back to it.
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resultado;
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // Unlike most methods, a timeout here also reconnects and repeats the read instead
                // of only reporting it.
                InicializaServer();
                object resultado;
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] mData;
            
            // Data must be DBNull or an object[]: the cast sits before the try, so any other type
            // raises InvalidCastException directly rather than a COMException. DBNull becomes
            // {""}.
            if (Data is DBNull == false)
            {
                mData = (object[])Data;
            }
            else
            {
                mData = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, mData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-repeat path as AS_ApplyUpdates; timeouts here are only
                // reported, without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, mData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        
        
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Reconnects and repeats once; OwnerData from the failed attempt is passed again
                // as it stood.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // AS_Execute does not reconnect on a communication failure; it reports only that
                // exception's own message.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Login input and the most recent login outputs, kept so InicializaServer can replay
        /// ProgramLogin after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver for reconnects.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Reconnect sequence shared by the retrying handlers: recreate the channel from the saved
        /// endpoint, then replay the last login input. A result of 1, which ProgramLogin also
        /// returns for its own communication or timeout failures, aborts with the returned error
        /// text; any other value counts as success. It reuses arguments saved by Set_Appserver and
        /// ProgramLogin, so both must have run before.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        
        /// <summary>
        /// Sets the login that later reconnects replay. p_data_in is saved before the cast, so even
        /// an input that fails the cast becomes the one InicializaServer sends.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] p_datain = (object[])p_data_in;
                object[] p_dataOUT;
                int resultado = com.ProgramLogin(p_datain, out p_dataOUT, out p_txtError);
                p_data_out = p_dataOUT;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures come back as status 1 with the error text
                // instead of being thrown, which lets InicializaServer report them as a
                // COMException carrying that text; p_data_out receives a boxed 0.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }        
        }

        
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] predataIN;

            // DBNull input becomes {""}; any other value must be an object[], since the cast sits
            // before the try and otherwise throws InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                predataIN = new object[1];
                predataIN[0] = "";
            }
            else
            {
                predataIN = (object[])pDataIN;
            }
            try
            {
                object[] dataOUT;
                int resultado = com.Generic(predataIN, out dataOUT);
                pDataOUT = dataOUT;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic neither reconnects nor retries; communication failures and timeouts both
                // report the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }        
        }

        
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, messages put two spaces between the exception type name and the
                // text, e.g. "System.TimeoutException" then two spaces then the inactivity
                // message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException whose message starts with System.InvalidCastException.
                object[] p_pArrPrograma = (object[])pArrPrograma;
                object[] p_pDataOUT;
                com.BuscarPathProgramaArreglo(p_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out p_pDataOUT);
                pDataOUT = p_pDataOUT;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(p_pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // AsignaEmpresa forwards the array and returns nothing; like GenerarRMT it has no
                // reconnect path.
                object[] p_pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(p_pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_pDataOUT;
                int resultado;
                object[] p_pDataIN = (object[])pDataIN;
                resultado = com.EjecutarSQL(p_pDataIN, out p_pDataOUT, out pStError);
                pDataOUT = p_pDataOUT;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and reruns the statement once on a communication failure; the input
                // is cast again because the first cast's local is scoped to the try block.
                InicializaServer();
                object[] p_pDataIN = (object[])pDataIN;
                int resultado;
                object[] p_pDataOUT;
                resultado = com.EjecutarSQL(p_pDataIN, out p_pDataOUT, out pStError);
                pDataOUT = p_pDataOUT;
                return resultado;
            }
            catch (TimeoutException e)
            {
                // A timeout reconnects without rerunning the statement, so the caller decides
                // whether to repeat it.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Closes the current channel gracefully unless it is faulted; Close on a faulted WCF
        /// channel throws, so that state is aborted instead. Nothing happens when no channel was
        /// ever created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
    }

}
