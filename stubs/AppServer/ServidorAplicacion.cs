// Stand-in for the application server behind IAppServerWcf: it hosts the contract on
// net.tcp://localhost:{port}/KNmUlppaWCF and answers each call from its arguments and its session,
// so that every call of KNmUlppa runs here. It is not the product's server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using KNmUlppaBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IAppServerWcf
    {
        string usuario;
        List<string> proveedores = new List<string>();

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8010;
            Abrir(puerto);
            Console.WriteLine("Escuchando en net.tcp://localhost:" + puerto + "/KNmUlppaWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service over the binding that ServiceWrapper builds on the client side.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            host.AddServiceEndpoint(typeof(IAppServerWcf), binding, "net.tcp://localhost:" + puerto + "/KNmUlppaWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// Joins the arguments into one text, arrays flattened and null shown as "null", since an
        /// object[] can't travel as object under Mono.
        /// </summary>
        static string Texto(params object[] valores)
        {
            return string.Join(",", valores.Select(v => v == null ? "null" : v is object[] ? Texto((object[])v) : Convert.ToString(v)));
        }

        void Sesion(string proveedor = null)
        {
            if (usuario == null)
                throw new FaultException("No ha iniciado sesión en el servidor de aplicaciones");
            if (proveedor != null && !proveedores.Contains(proveedor))
                proveedores.Add(proveedor);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            string usu = Convert.ToString(pDataIN[0]);
            if (usu == "")
            {
                pStError = "Usuario no válido";
                return 1;
            }
            usuario = usu;
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion(ProviderName);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion(ProviderName);
            RecsOut = Count;
            return Texto(ProviderName, CommandText, Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion(ProviderName);
            return Texto(Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Texto(proveedores.ToArray());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion(ProviderName);
            return Texto(ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion(ProviderName);
            return Texto(ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion(ProviderName);
            Params = Texto(ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " por " + usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine("AsignaEmpresa " + Texto(pDataIN) + " por " + usuario);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
