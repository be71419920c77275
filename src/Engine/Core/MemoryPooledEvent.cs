/*
 * Keeps a separate stack of reusable events for each concrete type T, since a generic class's
 * static fields exist once per T. PoolSize and AllocatorFunc must be set before the first
 * CreateInstance, which fills the stack on demand; Dispose gives the header back to Event's shared
 * pool and pushes the event back for reuse.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Net;

namespace Belvavio.Engine.Core
{
    public abstract class MemoryPooledEvent<T> : Event
        where T : MemoryPooledEvent<T>
    {
        private static Stack<MemoryPooledEvent<T>> pool = null;
        private static int? poolSize = null;
        public static int PoolSize
        {
            get { return poolSize.Value; }
            set { poolSize = value; }
        }
        protected delegate T Allocator();
        protected static Allocator AllocatorFunc;

        protected static T CreateInstance()
        {
            if (pool == null) PreAllocate();
            T instance = (T)pool.Pop();
            instance.header = Event.CreateHeader(instance);
            instance.isDisposed = false;
            return instance;
        }

        public static void PreAllocate()
        {
            pool = new Stack<MemoryPooledEvent<T>>(poolSize.Value);
            for (int i = 0; i < poolSize.Value; i++)
            {
                T instance = AllocatorFunc();
                // The constructor took a header from Event's pool; returning it means idle events
                // hold no header, and CreateInstance gives each one a fresh header.
                Event.FreeHeader(instance.header);
                pool.Push(instance);
            }
        }

        private static void FreeInstance(MemoryPooledEvent<T> instance)
        {
            pool.Push(instance);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (pool != null)
                FreeInstance(this);
        }
    }
}
