// Stand-in for the console engine server ("Titan"), the host that runs the show and that the CITP service (040's
// TitanSessionManager) connects to; it is not in the repo. It loads the project's own engine emulator (022's
// EmulatorHub) with its simple show, or a show file given on the command line, and serves the contracts the
// session manager registers as endpoints of one net.tcp host (under Mono a port takes one service host only):
// the emulator's hub, show, libraries, fixtures, programmer, groups and handles, and for the contracts nothing in
// the repo implements the plain stand-ins of StandIns.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.PhysicalInformation.Events;
using Weltezo.TitanEmulator;

namespace TitanEngineService
{
    /// <summary>
    /// One service host for every contract: each is an endpoint at its relative address, and its calls go to the
    /// object that serves it.
    /// </summary>
    public class TitanEngineHost : ServiceHostBase, IEndpointBehavior
    {
        readonly Dictionary<Type, object> services;

        public EmulatorHub Emulator { get; }

        public TitanEngineHost(string baseAddress, Stream show)
        {
            Emulator = new EmulatorHub();
            Emulator.Start();
            if (show == null)
                Emulator.LoadSimpleShow();
            else
                Emulator.LoadShow(show);

            var physical = new PhysicalInformationService();
            // the contracts and relative addresses 040's TitanSessionManager registers
            var endpoints = new (Type, object, string)[]
            {
                (typeof(ITitanHub), Emulator, "Hub"),
                (typeof(IShow), Emulator.Show, "Show"),
                (typeof(ICueLibrary), Emulator.CueLibrary, "CueLibrary"),
                (typeof(IPaletteLibrary), Emulator.PaletteLibrary, "PaletteLibrary"),
                (typeof(IFixtures), Emulator.Fixtures, "Fixtures"),
                (typeof(IFixtureEvents), Emulator.FixtureEventClient, "Fixtures/Events"),
                (typeof(IProgrammer), Emulator.Programmer, "Programmer"),
                (typeof(IGroups), Emulator.Groups, "Groups"),
                (typeof(IActiveFixture), new ActiveFixtureService(), "ActiveFixture"),
                (typeof(IDmx), new DmxService(Emulator.Fixtures), "Dmx"),
                (typeof(IIcons), new IconsService(), "Icons"),
                (typeof(IHandles), Emulator.Handles, "Handles"),
                (typeof(IEventLog), new EventLogService(), "EventLog"),
                (typeof(IPhysicalInformation), physical, "PhysicalInformation"),
                (typeof(IPhysicalInformationEvents), physical, "PhysicalInformation/Events"),
            };
            services = endpoints.ToDictionary(e => e.Item1, e => e.Item2);
            InitializeDescription(new UriSchemeKeyedCollection(new Uri(baseAddress)));

            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferPoolSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max };
            foreach (var (contract, _, address) in endpoints)
            {
                var endpoint = AddServiceEndpoint(contract.FullName, binding, address);
                endpoint.Behaviors.Add(this);
                KnownTypesSerializerBehavior.AddTo(endpoint);
            }
        }

        protected override ServiceDescription CreateDescription(out IDictionary<string, ContractDescription> implementedContracts)
        {
            implementedContracts = services.Keys.Select(contract => ContractDescription.GetContract(contract)).ToDictionary(contract => contract.ConfigurationName);
            var description = new ServiceDescription { Name = "Titan", ServiceType = typeof(TitanEngineHost) };
            description.Behaviors.Add(new ServiceBehaviorAttribute { ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true });
            return description;
        }

        void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher)
        {
            var service = services[endpoint.Contract.ContractType];
            dispatcher.DispatchRuntime.InstanceProvider = new Instance(service);
            // the callback contract is looked up on the service's type
            dispatcher.DispatchRuntime.Type = service.GetType();
            foreach (var operation in dispatcher.DispatchRuntime.Operations)
                operation.Invoker = new ContractResults(operation.Invoker);
        }

        void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection parameters) { }
        void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime runtime) { }
        void IEndpointBehavior.Validate(ServiceEndpoint endpoint) { }

        class Instance : IInstanceProvider
        {
            readonly object service;
            public Instance(object service) { this.service = service; }
            public object GetInstance(InstanceContext context) => service;
            public object GetInstance(InstanceContext context, Message message) => service;
            public void ReleaseInstance(InstanceContext context, object instance) { }
        }

        /// <summary>
        /// The emulator's own classes (its Fixture, Playback, Group...) go out as the contract class they derive from,
        /// with the values of that class's fields.
        /// </summary>
        class ContractResults : IOperationInvoker
        {
            readonly IOperationInvoker invoker;
            public ContractResults(IOperationInvoker invoker) { this.invoker = invoker; }

            static object AsContract(object value)
            {
                if (value is IList list && value.GetType().IsGenericType)
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        copy.Add(AsContract(item));
                    return copy;
                }
                var type = value?.GetType();
                if (type?.Namespace?.StartsWith("Weltezo.TitanEmulator") != true)
                    return value;
                while (type.Namespace.StartsWith("Weltezo.TitanEmulator"))
                    type = type.BaseType;
                var contract = FormatterServices.GetUninitializedObject(type);
                for (; type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(contract, field.GetValue(value));
                return contract;
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs) => AsContract(invoker.Invoke(instance, inputs, out outputs));
            public object[] AllocateInputs() => invoker.AllocateInputs();
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => invoker.InvokeBegin(instance, inputs, callback, state);
            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => AsContract(invoker.InvokeEnd(instance, out outputs, result));
            public bool IsSynchronous => invoker.IsSynchronous;
        }

        static void Main(string[] args)
        {
            string baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            var host = new TitanEngineHost(baseAddress, args.Length > 0 ? File.OpenRead(args[0]) : null);
            host.Open();
            Console.WriteLine("Titan engine stand-in ({0} fixtures) listening on {1}", host.Emulator.Fixtures.Fixtures.Count, baseAddress);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
