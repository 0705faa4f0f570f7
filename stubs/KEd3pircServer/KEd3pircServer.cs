// Stand-in for the application server that KEd3pirc forwards to: not the real server, only enough
// of it for the library's calls to run. It holds each session's state in memory and computes its
// answers from what it receives; it runs no SQL and starts no real process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KEd3pircBD.ServiceReference;

namespace KEd3pircServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KEd3pircService : IKEd3pircWCF
    {
        private string usuario;
        private string empresa;
        private readonly Dictionary<string, object> datos = new Dictionary<string, object>();
        private readonly Dictionary<string, string> parametros = new Dictionary<string, string>();
        private readonly List<int[]> procesos = new List<int[]>();

        /// <summary>
        /// Every call but ProgramLogin needs a logged-in session. The refusal is an
        /// EndpointNotFoundException, which the error handler sends as DestinationUnreachable.
        /// </summary>
        private void Sesion(string operacion, params object[] argumentos)
        {
            Registrar(operacion, argumentos);
            if (usuario == null)
                throw new EndpointNotFoundException("La sesión no ha ingresado");
        }

        /// <summary>
        /// Prints each call with its arguments.
        /// </summary>
        private static void Registrar(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : Convert.ToString(valor);
        }

        private static void Requerido(string valor, string nombre)
        {
            if (string.IsNullOrEmpty(valor))
                throw new FaultException(nombre + " está vacío");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", (object)pDataIN);
            string usu = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            if (string.IsNullOrEmpty(usu))
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacío";
                return 1;
            }
            usuario = usu;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            parametros[ProviderName] = string.Join(",", Params);
            object dato;
            RecsOut = datos.TryGetValue(ProviderName, out dato) ? 1 : 0;
            return dato;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion("AS_DataRequest", ProviderName, Data);
            return ProviderName + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion("AS_GetProviderNames");
            return string.Join(",", datos.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion("AS_GetParams", ProviderName, OwnerData);
            string texto;
            return parametros.TryGetValue(ProviderName, out texto) ? texto : "";
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            OwnerData = RequestType;
            return ProviderName + ":" + Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Requerido(CommandText, "CommandText");
            parametros[ProviderName] = Convert.ToString(Params);
            OwnerData = ProviderName + ": " + CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion("ActualizarSalidas", pStCodProg);
            Requerido(pStCodProg, "El código de programa");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(empresa + "/" + pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion("AsignaEmpresa", (object)pDataIN);
            string emp = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            Requerido(emp, "La empresa");
            empresa = emp;
        }

        /// <summary>
        /// The first value is a statement whose ? marks take the other values in order. The
        /// answer is the statement with its values in place; nothing is run.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion("EjecutarSQL", (object)pDataIN);
            string sentencia = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            Requerido(sentencia, "La sentencia");
            string[] partes = sentencia.Split('?');
            pDataOUT = new object[0];
            if (partes.Length != pDataIN.Length)
            {
                pStError = "La sentencia espera " + (partes.Length - 1) + " valores y recibió " + (pDataIN.Length - 1);
                return 1;
            }
            string texto = partes[0];
            for (int i = 1; i < partes.Length; i++)
                texto += pDataIN[i] + partes[i];
            pDataOUT = new object[] { texto };
            pStError = "";
            return 0;
        }

        /// <summary>
        /// Starts a process with one step for each input value and answers its number.
        /// </summary>
        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion("Procesar", (object)pDataIn);
            procesos.Add(new int[] { 0, pDataIn.Length });
            pDataOut = new object[] { procesos.Count };
            pStError = "";
            return 0;
        }

        /// <summary>
        /// Each call moves the numbered process one step on and answers the steps done and the total.
        /// </summary>
        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion("Progreso", (object)pDataIn);
            int numero = pDataIn.Length > 0 ? Convert.ToInt32(pDataIn[0]) : 0;
            pDataOut = new object[0];
            if (numero < 1 || numero > procesos.Count)
            {
                pStError = "No existe el proceso " + numero;
                return 1;
            }
            int[] proceso = procesos[numero - 1];
            proceso[0] = Math.Min(proceso[0] + 1, proceso[1]);
            pDataOut = new object[] { proceso[0], proceso[1] };
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Hosts the service on net.tcp://127.0.0.1:port/IKEd3pircWCF and sends a refused session as a
    /// DestinationUnreachable fault.
    /// </summary>
    public class Servidor : IServiceBehavior, IErrorHandler
    {
        private readonly ServiceHost host;

        public Servidor(int port)
        {
            host = new ServiceHost(typeof(KEd3pircService));
            host.AddServiceEndpoint(typeof(IKEd3pircWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/IKEd3pircWCF");
            host.Description.Behaviors.Add(this);
            host.Open();
        }

        public void Close()
        {
            host.Close();
        }

        public static void Main(string[] args)
        {
            new Servidor(int.Parse(args[0]));
            Console.WriteLine("Escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher canal in serviceHostBase.ChannelDispatchers)
                canal.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is EndpointNotFoundException)
                FaultConverter.GetDefaultFaultConverter(version).TryCreateFaultMessage(error, out fault);
        }
    }
}
