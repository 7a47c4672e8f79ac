using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping;
using Braroro.Elvovia.TC.ServiceRequestAdapter.Config;

namespace Braroro.Elvovia.TC.ServiceRequestAdapter
{
    /// <summary>
    /// Wires the adapter's configuration, the service-request mapper and the core service into the
    /// container.
    /// </summary>
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.UseRestOAuth2();

            this.RegisterConfig<IAdapterConfig, AdapterConfig>();

            RegisterType<IMapperConfig, ServiceRequestMapper>(typeof(ServiceRequestMapper).FullName);

            RegisterService<CoreService>();
        }
    }
}
