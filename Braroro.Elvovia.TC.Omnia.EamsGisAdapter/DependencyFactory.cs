/*
 * Registers the adapter's configuration sections, shared singletons, a named mapper and three
 * hosted services with the dependency container, all within OnInitialize. IBusinessLogic,
 * IAdapterClient and the service request cache are singletons, so every service that takes one of
 * them gets the same instance. As a result, GISProxy's web host and ServiceRequestTask work on
 * shared business logic and cache state.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Logic;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Tasks;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels.ComparerModel;
using Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Rest;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.UseRestOAuth2();

            this.RegisterConfig<IEamsGisAdapterConfiguration, EamsGisAdapterConfiguration>();
            this.RegisterConfig<IKestrelConfig, KestrelConfig>();
            this.RegisterConfig<IServiceRequestConfig, ServiceRequestConfig>();

            RegisterTypeAsSingleton<IRestClientConfiguration, RestClientConfiguration>();
            RegisterTypeAsSingleton<IBusinessLogic, BusinessLogic>();
            RegisterTypeAsSingleton<IServiceRequestCache, ServiceRequestCache>();
            RegisterTypeAsSingleton<EAMSComparersFactory, EAMSComparersFactory>();
            RegisterTypeAsSingleton<IAdapterClient, AdapterClient>();

            // The mapper is keyed by its full type name, so it can be resolved by that name apart
            // from other IMapperConfig registrations.
            RegisterType<IMapperConfig, ServiceRequestMapper>(typeof(ServiceRequestMapper).FullName);

            // Each RegisterService entry becomes a hosted service: GISProxy serves HTTP, and
            // ServiceRequestTask flushes the request cache on a timer.
            RegisterService<CoreService>();
            RegisterService<GISProxy>();
            RegisterService<ServiceRequestTask>();
        }
    }
}
