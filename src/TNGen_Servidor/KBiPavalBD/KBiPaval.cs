/*
 * Exposes a remote service to COM clients by forwarding each call over a WCF channel that
 * Set_Appserver creates and Dispose closes. Before forwarding, methods turn COM-style arguments
 * (DBNull, scalars, boxed arrays) into the object[] shapes the service contract expects. WCF
 * exceptions come back as COMException. The channel, the endpoint values and the last login
 * payload are shared state: ProgramLogin stores its input so InicializaServer can rebuild the
 * channel and log in again when a call fails in transit. The expected order is Set_Appserver, then
 * ProgramLogin, then the other operations, since every retry replays that login.
 */
using System;

using KBiPavalBD.ServiceReference;
using KactusDiscovery;

namespace KBiPavalBD
{
    /// <summary>
    /// AutoDual exposes the class's own public members, including the IAppServer methods, as a dual
    /// interface to COM clients alongside IKBiPaval.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C791B4F0-3F3C-43BE-8AE3-AF772D8B1F83")]
    [System.Runtime.InteropServices.ProgIdAttribute("KBiPavalBD.KBiPaval")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class KBiPaval : IKBiPaval, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service; null until Set_Appserver runs, and replaced each time it runs or
        /// a retry reconnects.
        /// </summary>
        IKBiPavalWCF com;
        /// <summary>
        /// Login payload from the last ProgramLogin call, replayed by InicializaServer when it
        /// reconnects.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; InicializaServer reports
        /// g_Txterror when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused to rebuild the channel after a
        /// failure.
        /// </summary>
        string g_Servidor;
        string g_Servicio;
        /// <summary>
        /// Appended after the exception type name when a timeout, and in some methods a
        /// communication failure, is reported to the caller.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the channel unset; a service call made before Set_Appserver hits a null channel
        /// and is reported as a COMException by the general catch block.
        /// </summary>
        public KBiPaval()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and repeats the last login with its
        /// stored payload; catch blocks run it before they repeat their call once.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            // Only a result of 1 counts as failure here; ProgramLogin returns 0 when the login
            // itself hits a communication or timeout error, so that case does not throw and the
            // retried call proceeds.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Keeps both values for reconnection and opens a new channel through ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_Servidor = valueA;
            g_Servicio = valueB;
            com = new ServiceWrapper<IKBiPavalWCF>(valueA, valueB).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, which COM interop hands to
        /// the caller as a variant null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object res;
            try
            {
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return System.DBNull.Value;
                else
                    return res;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                // Service faults keep only their message; unexpected exceptions further down get
                // the type name prepended.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect, log in again, then repeat the call once; an exception from this
                // repeat is not caught by the sibling catch blocks and reaches the caller
                // unwrapped.
                InicializaServer();
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return System.DBNull.Value;
                else
                    return res;
            }
            catch (System.TimeoutException)
            {
                // A timeout takes the same reconnect-and-retry path as a communication failure
                // here.
                InicializaServer();
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return System.DBNull.Value;
                else
                    return res;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call: the service needs a non-null command text
        /// and an object[] of parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull params become an empty string, which the next step then wraps in a
            // one-element array.
            if (Params is System.DBNull)
                Params = "";

            object[] params_aux;

            // An existing object[] passes through; any other value is wrapped, e.g. a scalar 5
            // becomes { 5 }, the empty string from above becomes { "" } and null becomes { null }.
            if (Params is object[] && !Params.Equals(System.DBNull.Value))
                params_aux = (object[])Params;
            else
            {
                params_aux = new object[1];
                params_aux[0] = Params;
            }

            try
            {
                object res;
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_aux, ref OwnerData);
                // The caller's Params is reset to an empty string instead of receiving the
                // params_aux the service returned by ref.
                Params = "";
                return res;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Both communication failures and timeouts lead to one reconnect and retry with
                // the same normalized arguments.
                InicializaServer();
                object res;
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_aux, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object res;
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_aux, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull data is sent as { "" }; any other value must already be an object[], and a failed
        /// cast happens outside the try block, so its InvalidCastException reaches the caller
        /// unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;
            if (!(Data is System.DBNull))
                arr = (object[])Data;
            else
            {
                arr = new object[1];
                arr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a communication failure triggers reconnect and retry here; a timeout is
                // reported with the inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same policy as AS_DataRequest: one retry after reconnecting on a communication
        /// failure, and the inactivity message on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by ref, so the caller sees whatever value the service
        /// writes back into it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given, without the array normalization the other AS_ methods apply.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication failure is not retried; it is reported as
        /// a COMException carrying the WCF message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        #endregion

        /// <summary>
        /// Returns the service's result code; InicializaServer treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so the payload is kept for later replays
                // even if this login fails.
                g_data_in = p_data_in;
                // A non-array payload throws InvalidCastException, reported through the last catch
                // block with only its message.
                object[] arr = (object[])p_data_in;
                object[] output;
                int iRes = com.ProgramLogin(arr, out output, out p_txtError);
                p_data_out = output;
                return iRes;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout failures do not throw: they return 0, set the output
                // to the boxed integer 0 and put the exception message in p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes { "" } and any other input must be an object[]; communication and
        /// timeout failures are reported with the inactivity message and are not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arr;
            if (pDataIN is System.DBNull)
            {
                arr = new object[1];
                arr[0] = "";
            }
            else
                arr = (object[])pDataIN;

            try
            {
                object[] output;
                int iRes = com.Generic(arr, out output);
                pDataOUT = output;
                return iRes;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Not retried on any failure; this group of methods joins the type name and the text with
        /// two spaces in their messages.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the code unchanged; the caller learns of failures only through the COMException
        /// raised below.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A non-array pArrPrograma fails the cast inside the try block and is reported with its
        /// type name and message; the service's object[] output is handed back to COM as a plain
        /// object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
                                        string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrPrograma = (object[])pArrPrograma;
                object[] output;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out output);
                pDataOUT = output;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The payload must be an object[]; the service's integer result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                return com.GenerarRMT(arrDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns nothing, so a COMException from the catch blocks is the only sign of failure.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arrDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting on both communication failures and timeouts; each retry
        /// casts pDataIN again because arrDataIN is scoped to the try block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                object[] output;
                int iRes = com.EjecutarSQL(arrDataIN, out output, out pStError);
                pDataOUT = output;
                return iRes;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] arrDataIN = (object[])pDataIN;
                object[] output;
                int iRes = com.EjecutarSQL(arrDataIN, out output, out pStError);
                pDataOUT = output;
                return iRes;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] arrDataIN = (object[])pDataIN;
                object[] output;
                int iRes = com.EjecutarSQL(arrDataIN, out output, out pStError);
                pDataOUT = output;
                return iRes;
            }
            catch (System.Exception ex)
            {
                // Only errors other than faults, communication failures and timeouts reach this
                // block, including a failed cast of pDataIN.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Does nothing if Set_Appserver never ran; otherwise it closes the channel, or aborts it
        /// when faulted.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel is aborted rather than closed, because Close on a faulted
                // channel throws CommunicationObjectFaultedException.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                    return;
                }
                ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
    }
}
