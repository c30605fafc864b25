using System;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// How much the failure of a task weighs.
    /// </summary>
    public enum TaskSeverity
    {
        Minor,
        Moderate,
        Critical
    }

    /// <summary>
    /// One step of a workflow: Begin starts it, and it ends by raising Completed or Canceled with
    /// its Result.
    /// </summary>
    public interface IWorkflowTask
    {
        event EventHandler Completed;
        event EventHandler Canceled;
        void Begin();
    }

    public interface IWorkflowExecuter
    {
        event EventHandler Completed;
        void StartTasks(List<IWorkflowTask> tasks);
    }

    public abstract class BasicWorkflowTask : IWorkflowTask
    {
        public event EventHandler Completed;
        public event EventHandler Canceled;

        protected BasicWorkflowTask(TaskSeverity severity)
        {
            Severity = severity;
        }

        public TaskSeverity Severity { get; private set; }
        public string Message { get; protected set; }

        /// <summary>
        /// The completed task's result, or the payload it was cancelled with.
        /// </summary>
        public object Result { get; private set; }

        public abstract void Begin();

        protected void NotifyTaskCompleted(object result)
        {
            Result = result;
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        protected void NotifyTaskCanceled(object result)
        {
            Result = result;
            if (Canceled != null)
            {
                Canceled(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Begins each task when the one before it has completed. A cancelled task ends the
    /// workflow, since the tasks after it read its result. Completed is raised once, when the
    /// workflow ends either way.
    /// </summary>
    public class BasicSequentialWorkflowExecuter : IWorkflowExecuter
    {
        public event EventHandler Completed;

        private List<IWorkflowTask> _tasks;
        private int _current;

        public void StartTasks(List<IWorkflowTask> tasks)
        {
            _tasks = tasks;
            _current = -1;
            BeginNext();
        }

        private void BeginNext()
        {
            _current++;
            if (_current >= _tasks.Count)
            {
                End();
                return;
            }

            IWorkflowTask task = _tasks[_current];
            task.Completed += OnTaskCompleted;
            task.Canceled += OnTaskCanceled;
            task.Begin();
        }

        private void OnTaskCompleted(object sender, EventArgs e)
        {
            Detach(sender as IWorkflowTask);
            BeginNext();
        }

        private void OnTaskCanceled(object sender, EventArgs e)
        {
            Detach(sender as IWorkflowTask);
            End();
        }

        private void Detach(IWorkflowTask task)
        {
            task.Completed -= OnTaskCompleted;
            task.Canceled -= OnTaskCanceled;
        }

        private void End()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }
}
