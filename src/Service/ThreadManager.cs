using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace BraneTro.Service
{
    /// <summary>
    /// General thread manager in our app, this is the general interface to fire and operate threads.
    /// </summary>
    public class ThreadManager
    {
        /// <summary>
        /// Both dictionaries are keyed by the same task name and are added to and removed from
        /// together.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task> _tasks;
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _cancellationTokens;
        private static readonly ThreadManager _instance = new ThreadManager();

        private ThreadManager()
        {
            _tasks = new ConcurrentDictionary<string, Task>();
            _cancellationTokens = new ConcurrentDictionary<string, CancellationTokenSource>();
        }
        /// <summary>
        /// The single thread manager instance; start a thread from here by calling <c>Run</c>.
        /// </summary>
        /// <value>The instance.</value>
        public static ThreadManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Checks whether a task with the given key is running.
        /// </summary>
        /// <returns><c>true</c>, if the task exists, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        public bool TaskExist(string key)
        {
            // True only while both the task and its token are registered, i.e. from Run until the
            // task ends or Stop is called.
            return _tasks.ContainsKey(key) && _cancellationTokens.ContainsKey(key);
        }

        /// <summary>
        /// Runs the child.
        /// A new thread child from the parent, please make sure that the parent thread exist before calling this
        /// you may do TaskExist <c>TaskExist</c> to check it
        /// </summary>
        /// <returns>The child.</returns>
        /// <param name="key">Key.</param>
        /// <param name="action">Action.</param>
        public Task RunChild(string key, Action action)
        {
            CancellationTokenSource cts;

            // A child only starts when the key is registered. Otherwise it returns null without
            // running the action.
            _cancellationTokens.TryGetValue(key, out cts);

            Task parent;
            _tasks.TryGetValue(key, out parent);

            if (parent != null && cts != null)
            {
                // Shares the parent's token, so stopping the parent also cancels children that
                // have not started yet.
                return Task.Factory.StartNew(action, cts.Token, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
            }
            return null;
        }

        /// <summary>
        /// Run the specified key and with the specific action.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="action">Action.</param>
        public Task Run(string key, Action action, CancellationTokenSource cts = null)
        {
            // Cancelling a token before the task starts prevents it from running. A task already
            // running has to check the token itself.
            if (cts == null)
            {
                cts = new CancellationTokenSource();
            }

            // Create new thread in action.
            var newTask = Task.Factory.StartNew(action, cts.Token, TaskCreationOptions.None, TaskScheduler.Default);

            // TryAdd does not replace an existing key. A second Run with the same name still
            // starts, but it is not tracked.
            _cancellationTokens.TryAdd(key, cts);
            _tasks.TryAdd(key, newTask);

            // Unregisters the key once the task finishes for any reason: completed, faulted or
            // cancelled; only while the key still holds this task's entries, not those of a
            // later Run with the same key.
            newTask.ContinueWith((t) =>
            {
                ((ICollection<KeyValuePair<string, CancellationTokenSource>>)_cancellationTokens).Remove(new KeyValuePair<string, CancellationTokenSource>(key, cts));
                ((ICollection<KeyValuePair<string, Task>>)_tasks).Remove(new KeyValuePair<string, Task>(key, t));
            });
            return newTask;
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <returns>The status.</returns>
        /// <param name="key">Key.</param>
        public TaskStatus GetStatus(string key)
        {
            Task t;
            if (!_tasks.TryGetValue(key, out t) || t == null)
                return TaskStatus.Faulted;
            return t.Status;
        }

        /// <summary>
        /// Stop the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        public void Stop(string key)
        {
            CancellationTokenSource cts;
            if (_cancellationTokens.TryRemove(key, out cts))
            {
                if (cts != null)
                {

                    // Cancel is called before Dispose, since a disposed source can no longer be
                    // cancelled. The task's entry is removed here too, not only by the
                    // continuation.
                    cts.Cancel();

                    cts.Dispose();

                    Task t;

                    _tasks.TryRemove(key, out t);
                }
            }
        }
    }
}
