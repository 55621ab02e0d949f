/*
 * Registers the buckets business logic, its data access object, mapper and support services in an
 * Autofac container built once per controller instance. The business logic is then exposed through
 * a property that resolves it from that container.
 */
using Autofac;
using Autofac.Builder;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Mappers;
using Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.DataAccessLayer.Daos;
using Bralavia.Buckets.Application.DataAccessLayer.Interfaces;
using Bralavia.Buckets.Application.DataAccessLayer.Services;
using Bralavia.Buckets.Application.Services;
using Bralavia.Buckets.Application.Services.Interfaces;
using Bralavia.Logger;

namespace Bralavia.Buckets.Application.Controllers
{
    public class BucketsController : IBucketsController
    {
        private readonly IContainer _container;

        public BucketsController(ILogger logger)
        {
            var builder = new ContainerBuilder();

            // The logger passed in is registered as an existing instance, so every resolved
            // component that asks for ILogger receives this same object.
            builder.RegisterInstance(logger).As<ILogger>();
            builder.RegisterType<CommonExtended.ExtendedLogger>().As<IExtendedLogger>();
            builder.RegisterType<DataSetConverter>().As<IDataSetConverter>();
            builder.RegisterType<ResponseManager>().As<IResponseManager>();

            builder.RegisterType<BucketsDao>().As<IBucketsDao>();
            builder.RegisterType<BusinessLayer.Buckets.BucketsBusinessLogic>().As<IBucketsBusinessLogic>();

            builder.RegisterType<BucketsMapper>().As<IBucketsMapper>();

            // Build is run once here; all later resolutions use this container.
            _container = builder.Build();
        }

        public IBucketsBusinessLogic BucketsBusinessLogic
        {
            get
            {
                // The types are registered with no lifetime, which Autofac treats as instance per
                // dependency, so each read yields a new business-logic object with new
                // dependencies; only the logger is shared.
                return _container.Resolve<IBucketsBusinessLogic>();
            }
        }
    }
}
