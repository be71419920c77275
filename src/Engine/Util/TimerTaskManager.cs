/*
 * Holds a single static list of timer tasks. The Create methods wrap an instance and a callback in
 * a task, put it at the front of the list under a lock, and return it to the caller. Update is
 * called once per frame: it advances every task and removes those reporting Done.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Belvavio.Engine.Util
{
    class TimerTaskManager
    {
        /// <summary>
        /// The list itself is the lock object, shared by the create methods and Update.
        /// </summary>
        public static LinkedList<TimerTask> timerTaskList = new LinkedList<TimerTask>();
        /// <summary>
        /// Collects finished tasks during Update so they are removed only after iteration ends,
        /// never while the list is being walked.
        /// </summary>
        private static List<TimerTask> deletedTasks = new List<TimerTask>();

        public static TimerTask<Class> CreateParameterLess<Class>(Class instance, TimerTask<Class>.Callback callback) where Class : class
        {
            TimerTask<Class> task = new TimerTask<Class>(instance, callback);

            lock (timerTaskList)
            {
                // AddFirst puts the newest task at the head, so Update advances the most recently
                // created tasks first.
                timerTaskList.AddFirst(task);
            }
            return task;
        }

        public static TimerTask<ReturnValue, Class> CreateParameterLess<ReturnValue, Class>(Class instance, TimerTask<ReturnValue, Class>.Callback callback) where Class : class
        {
            TimerTask<ReturnValue, Class> task = new TimerTask<ReturnValue, Class>(instance, callback);

            lock (timerTaskList)
            {
                timerTaskList.AddFirst(task);
            }
            return task;
        }


        public static TimerTask1Param<Class, Param> CreateSingleParameter<Class, Param>(Class instance, TimerTask1Param<Class, Param>.Callback callback) where Class : class
        {
            TimerTask1Param<Class, Param> task = new TimerTask1Param<Class, Param>(instance, callback);

            lock (timerTaskList)
            {
                timerTaskList.AddFirst(task);
            }
            return task;
        }

        public static TimerTask1Param<ReturnValue, Class, Param> CreateSingleParameter<ReturnValue, Class, Param>(Class instance, TimerTask1Param<ReturnValue, Class, Param>.Callback callback) where Class : class
        {
            TimerTask1Param<ReturnValue, Class, Param> task = new TimerTask1Param<ReturnValue, Class, Param>(instance, callback);

            lock (timerTaskList)
            {
                timerTaskList.AddFirst(task);
            }
            return task;
        }


        public static TimerTask2Param<Class, Param1, Param2> CreateTwoParameters<Class, Param1, Param2>(Class instance, TimerTask2Param<Class, Param1, Param2>.Callback callback) where Class : class
        {
            TimerTask2Param<Class, Param1, Param2> task = new TimerTask2Param<Class, Param1, Param2>(instance, callback);

            lock (timerTaskList)
            {
                timerTaskList.AddFirst(task);
            }
            return task;
        }

        public static TimerTask2Param<ReturnValue, Class, Param1, Param2> CreateTwoParameters<ReturnValue, Class, Param1, Param2>(Class instance, TimerTask2Param<ReturnValue, Class, Param1, Param2>.Callback callback) where Class : class
        {
            TimerTask2Param<ReturnValue, Class, Param1, Param2> task = new TimerTask2Param<ReturnValue, Class, Param1, Param2>(instance, callback);

            lock (timerTaskList)
            {
                timerTaskList.AddFirst(task);
            }
            return task;
        }

        public static void Update(GameTime gameTime)
        {
            lock (timerTaskList)
            {
                // Iterating over a copy means a task callback can create new tasks without
                // breaking the loop. Those tasks are first updated on the next call. C# locks are
                // re-entrant on the same thread, so such a call does not block here.
                foreach (TimerTask task in new List<TimerTask>(timerTaskList))
                {
                    task.Update(gameTime);

                    if (task.Done)
                    {
                        deletedTasks.Add(task);
                    }
                }

                foreach (TimerTask delTask in deletedTasks)
                {
                    // LinkedList.Remove takes out the first matching node. A task added twice
                    // would lose only one entry per pass.
                    timerTaskList.Remove(delTask);
                }

            }
            // The scratch list is emptied so the next Update starts with no stale entries.
            deletedTasks.Clear();
        }
    }
}
