// ManagedThread: worker thread running queued ThreadTasks.
using System.Collections.Generic;
using System.Threading;

namespace Belvavio.Engine.Core
{
    /// <summary>
    /// A worker thread with a queue of ThreadTasks. Tasks run one at a time in the order they were
    /// added; after each, its TaskFinished (if any) is called with its TaskId on the worker thread.
    /// </summary>
    public class ManagedThread
    {
        private Thread thread;
        private Queue<ThreadTask> tasks = new Queue<ThreadTask>();
        private bool running;
        /// <summary>
        /// Hardware thread on the Xbox 360; a PC has no such setting, so it is only kept.
        /// </summary>
        private int processor;

        public ManagedThread(int processor)
        {
            this.processor = processor;
        }

        /// <summary>
        /// Starts the worker. Tasks added before this wait in the queue.
        /// </summary>
        public void Start()
        {
            running = true;
            thread = new Thread(Run);
            // A background thread does not keep the process alive if Kill is never called.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Queues a task; safe to call from any thread, before or after Start.
        /// </summary>
        public void AddTask(ThreadTask task)
        {
            lock (tasks)
            {
                tasks.Enqueue(task);
                Monitor.Pulse(tasks);
            }
        }

        /// <summary>
        /// Stops the worker after the task it is running, drops the tasks still queued and waits
        /// for it to end. Must not be called from a task on this thread.
        /// </summary>
        public void Kill()
        {
            lock (tasks)
            {
                running = false;
                tasks.Clear();
                Monitor.Pulse(tasks);
            }
            if (thread != null)
            {
                thread.Join();
            }
        }

        private void Run()
        {
            while (true)
            {
                ThreadTask task;
                lock (tasks)
                {
                    while (running && tasks.Count == 0)
                    {
                        Monitor.Wait(tasks);
                    }
                    if (!running)
                    {
                        return;
                    }
                    task = tasks.Dequeue();
                }

                task.Task();
                if (task.TaskFinished != null)
                {
                    task.TaskFinished(task.TaskId);
                }
            }
        }
    }
}
