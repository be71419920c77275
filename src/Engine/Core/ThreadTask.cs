namespace Belvavio.Engine.Core
{
    /// <summary>
    /// Value type, so copying a task copies its delegate references and id.
    /// </summary>
    public struct ThreadTask
    {
        private ThreadTaskDelegate task;
        private TaskFinishedDelegate taskFinished;
        private int taskId;

        public ThreadTaskDelegate Task
        {
            get { return task; }
        }

        /// <summary>
        /// Null for tasks built with the one-argument constructor.
        /// </summary>
        public TaskFinishedDelegate TaskFinished
        {
            get { return taskFinished; }
        }

        /// <summary>
        /// -1 unless the three-argument constructor was used.
        /// </summary>
        public int TaskId
        {
            get { return taskId; }
        }

        /// <summary>
        /// Constructs a new ThreadTask given a ThreadTaskDelegate, a TaskFinishedDelegate, and a task identification number. 
        /// </summary>
        /// <param name="task">ThreadTaskDelegate method to execute.</param>
        /// <param name="taskFinished">TaskFinishedDelegate method to send result when finished with ThreadTaskDelegate method.</param>
        /// <param name="taskId">Task identification number to use for optional sorting.</param>
        public ThreadTask(ThreadTaskDelegate task, TaskFinishedDelegate taskFinished, int taskId)
        {
            // Delegates are stored as given, and null is not rejected here.
            this.task = task;
            this.taskFinished = taskFinished;
            this.taskId = taskId;
        }

        /// <summary>
        /// Constructs a new ThreadTask given a ThreadTaskDelegate, a TaskFinishedDelegate.
        /// </summary>
        /// <param name="task">ThreadTaskDelegate method to execute.</param>
        /// <param name="taskFinished">TaskFinishedDelegate method to send result when finished with ThreadTaskDelegate method.</param>
        public ThreadTask(ThreadTaskDelegate task, TaskFinishedDelegate taskFinished)
            : this(task, taskFinished, -1)
        {
        }

        /// <summary>
        /// Constructs a new ThreadTask given a ThreadTaskDelegate.
        /// </summary>
        /// <param name="task">ThreadTaskDelegate method to execute.</param>
        public ThreadTask(ThreadTaskDelegate task)
            : this(task, null, -1)
        {
        }
    }
}
