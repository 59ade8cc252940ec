// Stand-in for the application server, a whole host program that cannot be had here. It serves the
// library's own WCF contract (IKGnTrecaWCF.cs) over net.tcp, all in memory, so that the library's
// calls can run. Run under Mono: mono KGnTrecaServer.exe PORT USER:PASSWORD [USER:PASSWORD...]
// It prints one line once it listens, then one line a call: user@company, operation, arguments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KGnTrecaBD.ServiceReference;

namespace KGnTrecaServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Service : IKGnTrecaWCF
    {
        internal static HashSet<string> Logins;
        /// <summary>Providers by name, shared by all sessions; a row is an object[].</summary>
        static readonly Dictionary<string, List<object[]>> Providers = new Dictionary<string, List<object[]>>();

        string user;
        string company;

        static string Show(object value)
        {
            object[] array = value as object[];
            if (array != null)
                return "[" + string.Join(", ", array.Select(Show)) + "]";
            return value == null ? "null" : value.ToString();
        }

        /// <summary>Logs the call; every operation but ProgramLogin needs a logged-in session.</summary>
        void Call(string operation, params object[] arguments)
        {
            Console.WriteLine((user ?? "-") + "@" + (company ?? "-") + " " + operation + " " + string.Join(" ", arguments.Select(Show)));
            if (user == null && operation != "ProgramLogin")
                throw new FaultException("The session is not logged in");
        }

        static List<object[]> Rows(string providerName)
        {
            lock (Providers)
            {
                List<object[]> rows;
                return Providers.TryGetValue(providerName, out rows) ? new List<object[]>(rows) : new List<object[]>();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            List<object> errors = new List<object>();
            lock (Providers)
            {
                List<object[]> rows;
                if (!Providers.TryGetValue(ProviderName, out rows))
                    Providers[ProviderName] = rows = new List<object[]>();
                foreach (object item in (object[])Delta)
                {
                    if (item is object[])
                        rows.Add((object[])item);
                    else
                        errors.Add(item);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            object[] rows = Rows(ProviderName).Take(Count < 0 ? int.MaxValue : Count).ToArray<object>();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            return Rows(ProviderName).FirstOrDefault(row => row.Length > 0 && Equals(row[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", (object)pDataIN);
            if (Logins.Contains(pDataIN[0] + ":" + pDataIN[1]))
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Wrong user or password";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            if (string.IsNullOrWhiteSpace(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "The SQL statement is blank";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Mono ignores operation-level [ServiceKnownType] for synchronous operations; this passes the
    /// operation's known types to its serializer.
    /// </summary>
    class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(operation.KnownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(operation.KnownTypes));
        }
    }

    /// <summary>
    /// Mono's fault replies carry no RelatesTo and an empty fault code, which the .NET client takes
    /// for a broken session; this sends a Receiver fault with the error's message that relates to
    /// the request.
    /// </summary>
    class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            Service.Logins = new HashSet<string>(args.Skip(1));
            ServiceHost host = new ServiceHost(typeof(Service));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKGnTrecaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KGnTreca");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            // Also answers messages addressed to another host or port, as a relay in front of it sends.
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                foreach (EndpointDispatcher endpointDispatcher in dispatcher.Endpoints)
                    endpointDispatcher.AddressFilter = new MatchAllMessageFilter();
            Console.WriteLine("Listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
