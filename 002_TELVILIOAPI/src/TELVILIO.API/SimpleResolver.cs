/*
 * Resolves only UjianController itself. Every other type yields null, which lets Web API fall back
 * to its default controller activation. Scopes reuse this same instance, and disposal does
 * nothing.
 */
using TELVILIO.API.Controllers;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http.Dependencies;

namespace TELVILIO.API
{
    public class SimpleResolver : IDependencyResolver, IDependencyScope, IDisposable
    {
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(UjianController))
            {
                return new UjianController();
            }

            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return new List<object>();
        }

        public IDependencyScope BeginScope()
        {
            return this;
        }

        public void Dispose()
        {
        }
    }


}
