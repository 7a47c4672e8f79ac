using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping;
using Braroro.Elvovia.TC.ServiceRequestFaultAdapter.Config;

namespace Braroro.Elvovia.TC.ServiceRequestFaultAdapter
{
    /// <summary>
    /// Wires the adapter's configuration, the OAuth2 settings, the service-request mapper and the
    /// core service into the container.
    /// </summary>
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.UseRestOAuth2();

            this.RegisterConfig<IAdapterConfig, AdapterConfig>();
            this.RegisterConfig<IOAuth2Config, OAuth2Config>();

            RegisterType<IMapperConfig, ServiceRequestMapper>(typeof(ServiceRequestMapper).FullName);

            RegisterService<CoreService>();
        }
    }
}
