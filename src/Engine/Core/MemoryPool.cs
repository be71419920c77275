/*
 * Hands out reusable T instances from a stack that PreAllocate fills with PoolSize allocator
 * results. CreateInstance pops one and builds the pool on its first call, and FreeInstance pushes
 * one back. Set PoolSize and SetAllocator before either call.
 */
using System.Collections;
using System.Collections.Generic;

namespace Belvavio.Engine.Core
{
    public class MemoryPool<T>
    {
        public delegate T Allocator();

        private int? poolSize = null;

        public int PoolSize
        {
            // Reading this before a value is set throws, because the nullable is empty.
            get{return (int)poolSize;}
            set { poolSize = value; }
        }

        protected Allocator AllocatorFunc;
        private Stack<T> pool;

        public int FreeInstances
        {
            get { return pool.Count; }
        }

        public MemoryPool()
        {
            
        }

        public void SetAllocator(Allocator alloc)
        {
            AllocatorFunc = alloc;
        }

        public T CreateInstance()
        {
            if (pool == null)
            {
                PreAllocate();
            }
            return pool.Pop();
        }

        public void FreeInstance(T instance)
        {
            // Needs the stack to exist already, so call this only after CreateInstance or
            // PreAllocate.
            pool.Push(instance);
        }

        public void PreAllocate()
        {
            pool = new Stack<T>((int)poolSize);
            for (int i = 0; i < poolSize; i++)
            {
                pool.Push(AllocatorFunc());
            }
        }
    }
}
