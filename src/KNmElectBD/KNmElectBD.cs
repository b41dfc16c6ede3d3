/*
 * Bridges COM clients to a WCF service. KNmElect implements the COM interface and Midas.IAppServer
 * by forwarding each call to one channel, turning COM values such as DBNull or a bare object into
 * the object[] the service expects. Set_Appserver must run first to build the channel.
 * ProgramLogin saves its input so that InicializaServer can rebuild the channel and log in again.
 * A few methods retry once after a communication error or timeout; otherwise failures reach COM
 * callers as COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceModel;


namespace KNmElectBD
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("7021033E-D80D-4BFD-A0EE-F6BAFA479070")]
    [ProgId("KNmElectBD.KNmElect")]
    public class KNmElect : IKNmElect, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so any call before that fails with a
        /// NullReferenceException, which the catch-all blocks wrap in a COMException.
        /// </summary>
        private ServiceReference.IKNmElectWCF com;
        /// <summary>
        /// Inactivity text appended to the exception type name when a timeout or communication
        /// error is reported without a retry.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Saved login input and server address that InicializaServer replays to reconnect;
        /// g_data_out and g_Txterror only receive the replayed login's outputs.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// A null result becomes DBNull.Value for the COM caller. FaultException derives from
        /// CommunicationException, so it must be caught first; the server's fault text passes
        /// through unchanged. On a communication error or timeout the channel is rebuilt and the
        /// call repeated once, outside any try, so a second failure reaches the caller as the raw
        /// exception.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (result == null)return DBNull.Value; return result; }
            catch (TimeoutException) { InicializaServer(); var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (result == null)return DBNull.Value; return result; }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// A null CommandText becomes "" and Params is always sent as an object[]. For example,
        /// DBNull becomes "" and then the one-element array [""]; a scalar 5 becomes [5]; an
        /// object[] is passed as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] objArray;
            if (Params is object[] && !(Params is DBNull))
                objArray = (object[])Params;
            else
            {
                objArray = new object[1];
                objArray[0] = Params;
            }
            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                // Params is reset to "", so values the service writes back into objArray are not
                // returned; OwnerData and RecsOut are.
                Params = "";
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData); Params = ""; return result; }
            catch (TimeoutException) { InicializaServer(); var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData); Params = ""; return result; }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// DBNull Data becomes [""]; anything else is cast before the try, so a non-array Data
        /// throws InvalidCastException unwrapped. Only a communication error leads to reconnect and
        /// retry; a timeout is reported with the inactivity text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArray;
            if (!(Data is DBNull))
                objArray = (object[])Data;
            else
            {
                objArray = new object[1];
                objArray[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objArray);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_DataRequest(ProviderName, objArray); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// Unlike the other AS_ methods, no error leads to a reconnect; a communication error is
        /// reported with its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
    /// <summary>
    /// COM activation needs a public parameterless constructor; the channel is built later, in
    /// Set_Appserver.
    /// </summary>
    public KNmElect()
    { }

    /// <summary>
    /// Rebuilds the channel from the saved server and port, then replays the last ProgramLogin
    /// input, so Set_Appserver and ProgramLogin must both have run before. A login result of 1
    /// throws a COMException with the returned error text; any other result lets the caller go on
    /// to its retry. ProgramLogin turns communication errors and timeouts into a 0 result, so an
    /// unreachable server does not throw here and the failure shows up in the retry.
    /// </summary>
    private void InicializaServer()
    {
      this.Set_Appserver(this.g_servidor, this.g_puerto);
      if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) != 1)
        return;
      throw new COMException(this.g_Txterror);
    }

    public void Set_Appserver(string servidor, string puerto)
    {
      this.g_servidor = servidor;
      this.g_puerto = puerto;
      // Each call replaces com with a channel for this server and port, which later calls and
      // reconnects use.
      this.com = new ValreviaDiscovery.ServiceWrapper<ServiceReference.IKNmElectWCF>(servidor, puerto).Channel;
    }

    void OnChannelFaulted(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// A faulted WCF channel cannot be closed gracefully, so it is aborted instead. Nothing happens
    /// if Set_Appserver never ran.
    /// </summary>
    public void Dispose()
    {
      if (this.com == null)
        return;
      if (((IClientChannel) this.com).State == CommunicationState.Faulted)
        ((IClientChannel) this.com).Abort();
      else
        ((IClientChannel) this.com).Close();
    }

    /// <summary>
    /// The input is saved before the call so InicializaServer can replay this login later, even if
    /// this attempt fails. A communication error or timeout does not throw: it returns 0, with
    /// p_data_out set to a boxed 0 and p_txtError set to the exception message. A p_data_in that is
    /// not an object[] fails the cast and reaches the caller as a COMException.
    /// </summary>
    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
      try
            {
                g_data_in = p_data_in;
                object[] p_dataIN = (object[])p_data_in;
                object[] dataOUT;
                var band = com.ProgramLogin(p_dataIN, out dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return band;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

    /// <summary>
    /// DBNull input is sent as [""]. No retry is made: communication errors and timeouts become a
    /// COMException made of the exception type name followed directly by the inactivity text.
    /// </summary>
    public int Generic(object pDataIN, out object pDataOUT)
    {

      object[] p_dataIN;
      if (pDataIN is DBNull)
      {
        p_dataIN = new object[1];
        p_dataIN[0] = "";
      }
      else
        p_dataIN = (object[]) pDataIN;
      try
      {
        object[] dataOUT;
        int num = this.com.Generic(p_dataIN, out dataOUT);
        pDataOUT = dataOUT;
        return num;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + this.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + this.Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// This and the methods below share one pattern: no retry, and two spaces between the exception
    /// type name and the message.
    /// </summary>
    public DateTime BuscarFechaServidor()
    {
      try
      {
        return this.com.BuscarFechaServidor();
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      try
      {
        this.com.ActualizarSalidas(pStCodProg);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    /// <summary>
    /// The cast is inside the try, so a non-array pArrPrograma surfaces as a COMException from the
    /// catch-all block.
    /// </summary>
    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
    {
      try
      {
        object[] dataOUT;
        this.com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
        pDataOUT = dataOUT;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public int GenerarRMT(object pDataIN)
    {
      try
      {
        return this.com.GenerarRMT((object[]) pDataIN);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void AsignaEmpresa(object pDataIN)
    {
      try
      {
        this.com.AsignaEmpresa((object[]) pDataIN);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + this.Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    /// <summary>
    /// As in AS_ApplyUpdates, a communication error or timeout rebuilds the channel, logs in again
    /// and repeats the call once. Each handler redoes the cast because p_dataIN is scoped to the
    /// try block. A failure during the retry is not wrapped in a COMException.
    /// </summary>
    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {
        try
            {
                var p_dataIN = (object[])pDataIN;
                var res = com.EjecutarSQL(p_dataIN, out object[] dataOUT, out pStError);
                pDataOUT = dataOUT;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var p_dataIN = (object[])pDataIN;
                var res = com.EjecutarSQL(p_dataIN, out object[] dataOUT, out pStError);
                pDataOUT = dataOUT;
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var p_dataIN = (object[])pDataIN;
                var res = com.EjecutarSQL(p_dataIN, out object[] dataOUT, out pStError);
                pDataOUT = dataOUT;
                return res;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
