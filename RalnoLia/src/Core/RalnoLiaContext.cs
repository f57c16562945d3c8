using System;
using System.Collections.Generic;
using System.Configuration;
using RalnoLia.Core.CompanyDomain;
using RalnoLia.Core.Configuration;
using RalnoLia.Data;
using RalnoLia.Services;

namespace RalnoLia.Core.Infrastructure
{
    /// <summary>
    /// Knows how to build each service for a company.
    /// </summary>
    public class RalnoLiaEngine
    {
        private readonly Dictionary<Type, Func<CompanyData, object>> factories = new Dictionary<Type, Func<CompanyData, object>>
        {
            [typeof(IProcessingQueueService)] = company => new ProcessingQueueService(YearDatabase.Of(company)),
            [typeof(IProductService)] = company => new ProductService(YearDatabase.Of(company)),
        };

        public RalnoLiaEngine(BusinessConfig config)
        {
            Config = config;
        }

        public BusinessConfig Config { get; }

        public object Resolve(Type serviceType, CompanyData company)
        {
            if (company == null) throw new InvalidOperationException("No company is selected.");
            if (!factories.TryGetValue(serviceType, out var factory)) throw new InvalidOperationException(serviceType.FullName + " is not a service of this engine.");
            return factory(company);
        }
    }

    /// <summary>
    /// Holds the one engine of the program.
    /// </summary>
    public static class RalnoLiaContext
    {
        private static readonly object sync = new object();

        public static RalnoLiaEngine Current { get; private set; }

        /// <summary>
        /// Builds the engine from the BusinessConfig section unless one exists and forceRecreate is false.
        /// </summary>
        public static RalnoLiaEngine Initialize(bool forceRecreate)
        {
            lock (sync)
            {
                if (Current == null || forceRecreate)
                {
                    Current = CreateEngineInstance(ConfigurationManager.GetSection("BusinessConfig") as BusinessConfig);
                }
                return Current;
            }
        }

        public static RalnoLiaEngine CreateEngineInstance(BusinessConfig config)
        {
            return new RalnoLiaEngine(config);
        }

        public static void Replace(RalnoLiaEngine engine)
        {
            lock (sync)
            {
                Current = engine;
            }
        }
    }

    /// <summary>
    /// Gives the services of Global.CurrentCompany; one instance each until the company changes.
    /// </summary>
    public class DependencyResolver
    {
        private static readonly Dictionary<Type, object> scope = new Dictionary<Type, object>();

        /// <summary>
        /// Drops the service instances bound to the previous company.
        /// </summary>
        public static void RefreshLifeTimeScopeOnComapanyChange()
        {
            lock (scope)
            {
                scope.Clear();
            }
        }

        public T Resolve<T>() where T : class
        {
            lock (scope)
            {
                if (!scope.TryGetValue(typeof(T), out var service))
                {
                    scope[typeof(T)] = service = RalnoLiaContext.Initialize(false).Resolve(typeof(T), Global.CurrentCompany);
                }
                return (T)service;
            }
        }
    }
}
