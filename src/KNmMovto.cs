/*
 * Exposes a COM class that forwards each COM call to a WCF session channel, com, of type
 * IKNmMovtoWCF. Along the way it turns COM variants such as DBNull or a single value into the
 * object[] arrays the contract needs. Set_Appserver must run first to create the channel, and
 * ProgramLogin then logs in; both store their inputs in fields so that InicializaServer can
 * rebuild the channel and log in again. Some methods retry once after that re-login on a channel
 * failure or a timeout, while others only report the error. Errors from the first attempt reach
 * COM callers as COMException, and FaultException messages are passed through unchanged.
 */
using Midas;
using KactusDiscovery;
using KNmMovtoBD.ServiceReference;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmMovtoBD
{
    [ProgId("KNmMovtoBD.KNmMovto"), ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9985FC62-FA67-4796-8342-971C4F376579")]
    public class KNmMovto : IKNmMovto, IAppServer, IDisposable
    {
        /// <summary>
        /// Spanish notice that the idle time has run out and the user must sign in again. Several
        /// timeout and channel-failure reports append it to the exception type name.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// WCF channel that every call goes through; it is null until Set_Appserver runs and is
        /// replaced on each re-login.
        /// </summary>
        IKNmMovtoWCF com;
        /// <summary>
        /// Input and results of the most recent ProgramLogin. InicializaServer sends g_data_in
        /// again on re-login and overwrites the other two.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Values from the most recent Set_Appserver, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Creates no channel, so Set_Appserver has to be called before any service method; until
        /// then com is null.
        /// </summary>
        public KNmMovto()
        {
            
        }

        #region OverridesAppServer
        /// <summary>
        /// Reconnects after a lost session: it aborts the current channel, builds a new one from
        /// the stored values, then logs in again with the stored login data. Only a login result of
        /// 1 throws; any other result is accepted, and the retrying caller goes on with its
        /// request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A CommunicationException or TimeoutException during this login comes back from
            // ProgramLogin as 1, so it surfaces here as a COMException carrying that message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #endregion

        #region IAppServer Members

        /// <summary>
        /// On a channel failure, or a timeout that comes before the operation timeout has run out,
        /// the update is sent once more on a fresh channel after a new login. A timeout after the
        /// whole operation timeout is not retried, since the server may still apply the update. A
        /// failure during that retry is not caught and reaches the caller as the raw exception.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            // Started before the first call so that the timeout branch can tell whether the full
            // OperationTimeout was used up.
            var sent = Stopwatch.StartNew();
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a DBNull
                // variant instead of null.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException fe)
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // a fault sent by the server is reported with its own message and not retried.
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the login replayed before the single retry, so the
                // failed session channel is not reused.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException te)
            {
                // Example with an OperationTimeout of 60 seconds: a timeout after 20 seconds leads
                // to re-login and a retry, while one after 60 seconds or more is reported without
                // retry.
                if (sent.Elapsed >= ((IContextChannel)com).OperationTimeout)
                    throw new COMException(te.GetType().FullName + Message);
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Normalizes the COM arguments to what the contract needs, then fetches the records.
        /// Unlike AS_ApplyUpdates, any TimeoutException is retried after a re-login, whatever the
        /// elapsed time.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] paramArray;
            object result;
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // DBNull becomes an empty string, which the next step wraps as a one-element array.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            // An object[] is passed as it is and any other value is wrapped, so a Params of 5
            // becomes {5} and DBNull becomes {""}.
            if (Params is System.Object[])
                paramArray = (object[])Params;
            else
            {
                paramArray = new object[1];
                paramArray[0] = Params;
            }

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                // Params is reset to an empty string for the caller, so whatever the server puts
                // in paramArray is not handed back.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Any timeout is retried here, with no elapsed-time check.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retries once after re-login on a channel failure; a timeout is reported without retry.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] parametros;

            // Any value other than DBNull is cast to object[]. The cast is outside the try, so a
            // failed cast reaches the caller as InvalidCastException rather than COMException.
            if (!(Data is System.DBNull)) parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one retry after re-login on a channel failure, and no
        /// retry on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same retry rules as AS_GetProviderNames; OwnerData is passed by reference on both
        /// attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same retry rules as AS_GetParams; Row is forwarded without conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Never retries. A channel failure is reported with its own message rather than the
        /// inactivity notice, and Params and OwnerData are passed straight through by reference.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Realiza el login del programa
        /// </summary>
        /// <param name="p_data_in">Arreglo en campos de entrada</param>
        /// <param name="p_data_out">Arreglo en campos de salida</param>
        /// <param name="p_txtError">txtError en el retorno de la función</param>
        /// <returns>0 fue exitoso, 1 error producido, 2 clave invalida, 3 clave de auditoria inválida</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] pDataIN;
            object[] pDataOUT;
            int result;
            try
            {
                // Saved before the call so that InicializaServer can replay this login later, even
                // when this attempt fails.
                g_data_in = p_data_in;
                
                // A non-array input throws InvalidCastException here, which the last catch reports
                // as a COMException.
                pDataIN = (object[])p_data_in;
                result=com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ie)
            {
                // Channel failures and timeouts are not thrown but returned as status 1 with the
                // error text; p_data_out then holds the integer 0, not an array.
                p_data_out = 0;
                p_txtError = ie.Message;

                return 1;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;

                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// Sends the request with no retry on any error; channel failures and timeouts are both
        /// reported with the inactivity notice.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIntIN;
            object[] pDataIntOUT;
            int result;
            // DBNull is sent as the one-element array {""}. Any other value is cast to object[]
            // before the try, so a wrong type is not turned into a COMException.
            if (pDataIN is System.DBNull)
            {
                pDataIntIN = new object[1];
                pDataIntIN[0] = "";
            }
            else
            {
                pDataIntIN = (object[])pDataIN;
            }

            try
            {

                result=com.Generic(pDataIntIN, out pDataIntOUT);
                pDataOUT = pDataIntOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the DateTime given by the service with no retry; the exception type name and
        /// message are joined by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// No retry; errors are reported in the same way as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// The program array is cast inside the try, so a wrong type is reported as a COMException;
        /// the array the service returns is passed back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
         

            object[] pArrProgramaInt;
            object[] pDataIntOUT;
         
            try
            {
                pArrProgramaInt = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(pArrProgramaInt, pStParams, pStTipUsua, pStCodUsua, out pDataIntOUT);
                pDataOUT = pDataIntOUT;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result; the cast and errors are handled as in
        /// BuscarPathProgramaArreglo, with no retry.
        /// </summary>
        public Int32 GenerarRMT(object pDataIN)
        {
            object[] pDataIntIN;

            try
            {
                pDataIntIN = (object[])pDataIN;


                return com.GenerarRMT(pDataIntIN);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same handling as GenerarRMT, but with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            object[] pDataIntIN;
            try 
	        {
                pDataIntIN = (object[])pDataIN;

                com.AsignaEmpresa(pDataIntIN);


	        }
	        catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, a channel failure or an early timeout triggers one new login and
        /// one retry, and a timeout after the whole operation timeout is not retried. The input is
        /// cast again for the retry, and an error during the retry is not caught.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            object[] pDataIntIN, pDataIntOUT;
            int result;
            // Measures time from the first call so that the timeout branch can compare it with the
            // channel's OperationTimeout.
            var sent = Stopwatch.StartNew();
            try
            {
                pDataIntIN = (object[])pDataIN;
                result=com.EjecutarSQL(pDataIntIN, out pDataIntOUT, out pStError);
                pDataOUT = pDataIntOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because, under C# rules, a variable assigned inside the try
                // is not definitely assigned in its catch blocks.
                pDataIntIN = (object[])pDataIN;
                result = com.EjecutarSQL(pDataIntIN, out pDataIntOUT, out pStError);
                pDataOUT = pDataIntOUT;
                return result;
            }
            catch (TimeoutException te)
            {
                // Same elapsed-time test as AS_ApplyUpdates: an early timeout is retried after
                // re-login, and a late one is reported.
                if (sent.Elapsed >= ((IContextChannel)com).OperationTimeout)
                    throw new COMException(te.GetType().FullName + "  " + Message);
                InicializaServer();
                pDataIntIN = (object[])pDataIN;
                result = com.EjecutarSQL(pDataIntIN, out pDataIntOUT, out pStError);
                pDataOUT = pDataIntOUT;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Builds a new channel from the two values and replaces com, after aborting the old one.
        /// The values are kept for automatic re-login.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // The values are stored before the channel is built, so if building it throws, the
            // fields already hold the new values while com keeps the old channel.
            g_valueA=valueA;
            g_valueB=valueB;
            var discovery = new ServiceWrapper<IKNmMovtoWCF>(valueA, valueB);
            // Abort closes the old channel at once, without the graceful close that a faulted
            // channel would not complete.
            if (com != null)
                ((IClientChannel)com).Abort();
            com  = discovery.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Closes the channel when the object is disposed; it does nothing if Set_Appserver never
        /// ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
