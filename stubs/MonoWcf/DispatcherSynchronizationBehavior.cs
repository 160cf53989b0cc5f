// Stand-in for System.ServiceModel.Description.DispatcherSynchronizationBehavior of .NET 4.x, which
// Mono 6.8's System.ServiceModel.dll lacks at run time. Compiled into the host (006), which adds
// one to its client ChannelFactory endpoint. It keeps the two settings; on the client side the
// .NET class does nothing either, and Mono's dispatcher has no such knobs.
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace System.ServiceModel.Description
{
    public class DispatcherSynchronizationBehavior : IEndpointBehavior
    {
        public DispatcherSynchronizationBehavior() : this(false, 1) { }

        public DispatcherSynchronizationBehavior(bool asynchronousSendEnabled, int maxPendingReceives)
        {
            AsynchronousSendEnabled = asynchronousSendEnabled;
            MaxPendingReceives = maxPendingReceives;
        }

        public bool AsynchronousSendEnabled { get; set; }
        public int MaxPendingReceives { get; set; }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
