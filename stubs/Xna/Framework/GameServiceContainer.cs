// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GameServiceContainer: the game's service provider (the graphics
// device manager registers itself here, so that content and components find the device).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        internal void AddService(Type type, object provider)
        {
            lock (services)
            {
                services[type] = provider;
            }
        }

        public object GetService(Type serviceType)
        {
            lock (services)
            {
                object provider;
                return services.TryGetValue(serviceType, out provider) ? provider : null;
            }
        }
    }
}
