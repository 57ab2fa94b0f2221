namespace Midarel.A2A
{
    using System;
    using System.Collections.Generic;

    using CommonServiceLocator;
    using Unity;

    /// <summary>
    /// Service locator over the Unity container (ServiceLocator.Current answers from it).
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocator(IUnityContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return this.container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return this.container.ResolveAll(serviceType);
        }
    }
}
