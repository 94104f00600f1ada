// Stand-in for the remote application server, which is a whole host program and is not rebuilt
// here: a plain WCF host of IBridgeServiceWcf that lets KNmDespr's calls run. It keeps no database;
// every answer is computed from what the call sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KNmDesprBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServicioBridge : IBridgeServiceWcf
    {
        // One provider list and one data store for the whole server, set by Abrir.
        static string[] g_proveedores = new string[0];
        static Dictionary<string, object> g_datos = new Dictionary<string, object>();

        // Per session: who logged in and the company assigned to it.
        string g_usuario;
        string g_empresa = "";

        /// <summary>
        /// Opens a host at net.tcp://localhost:pPuerto/KNmDesprWCF with the binding that
        /// ServiceWrapper uses; fault texts reach the client as they are thrown.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto, params string[] pProveedores)
        {
            g_proveedores = pProveedores;
            g_datos = new Dictionary<string, object>();
            ServiceHost locHost = new ServiceHost(typeof(ServicioBridge));
            locHost.AddServiceEndpoint(typeof(IBridgeServiceWcf), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + pPuerto + "/KNmDesprWCF");
            // ServiceHost adds a ServiceDebugBehavior of its own.
            locHost.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            locHost.Open();
            return locHost;
        }

        void ValidarSesion()
        {
            if (g_usuario == null) throw new FaultException("Sesion no iniciada");
        }

        void ValidarProveedor(string pProveedor)
        {
            ValidarSesion();
            if (!g_proveedores.Contains(pProveedor)) throw new FaultException("Proveedor desconocido: " + pProveedor);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario o clave no validos";
                return 1;
            }
            g_usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { g_usuario };
            return 0;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return string.Join(",", g_proveedores);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarProveedor(ProviderName);
            lock (g_datos) g_datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarProveedor(ProviderName);
            lock (g_datos) g_datos[ProviderName] = CommandText;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarProveedor(ProviderName);
            RecsOut = Params.Length;
            OwnerData = CommandText;
            object locDatos;
            lock (g_datos) g_datos.TryGetValue(ProviderName, out locDatos);
            return locDatos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarProveedor(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarProveedor(ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarProveedor(ProviderName);
            return Row;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            if (string.IsNullOrEmpty(pStCodProg)) throw new FaultException("Programa vacio");
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(g_empresa + "/" + p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            string locSql = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            pStError = "";
            if (locSql == "")
            {
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pDataOUT = new object[] { locSql };
            return 0;
        }
    }
}
