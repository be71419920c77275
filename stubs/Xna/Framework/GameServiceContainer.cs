// Stands in for XNA 3.1's GameServiceContainer: the IServiceProvider behind Game.Services.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            // Unlike XNA, which throws ArgumentNullException for a null provider, this stub stores
            // the null.
            this.services.Add(type, provider);
        }

        public object GetService(Type type)
        {
            object provider;
            this.services.TryGetValue(type, out provider);
            return provider;
        }
    }
}
