namespace UtilsStandard
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Counter class for jobs that may run forever and need time.
    /// E.g. threads or other asynchronous jobs.
    /// In this context, a job is correlated to a thread.
    /// </summary>
    public class TRunningJobCounter : INotifyPropertyChanged
    {
        /// <summary>
        /// Event args for counter status
        /// </summary>
        public class StatusChangedEventArgs : EventArgs
        {
            /// <summary>
            /// StatusChanged is raised on every add, remove and clear, not only when the counter
            /// turns busy or free. Both counts are taken under one lock, so a handler can read the
            /// transition: 0 to 1 means busy, 1 to 0 means free.
            /// </summary>
            public StatusChangedEventArgs(int countNew, int countOld)
            {
                this.CountNew = countNew;
                this.CountOld = countOld;
            }

            public int CountNew
            {
                get;
                private set;
            }

            public int CountOld
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Synchronization object
        /// </summary>
        private object syncObj;
        /// <summary>
        /// List for still existing jobs
        /// </summary>
        private List<string> RunningJobs;

        /// <summary>
        /// Event, which is triggered when the job status change.
        /// E.g. when the job counter goes from free to busy or vice versa.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Event from INotifyPropertyChanged implementation for updating data bindings,
        /// when some specific variable changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Basic constructor
        /// </summary>
        public TRunningJobCounter()
        {
            this.syncObj = new object();
            this.RunningJobs = new List<string>();
        }

        /// <summary>
        /// Implements the INotifyPropertyChanged event raising and can be used
        /// when some INotifyPropertyChanged's value  changes.
        /// </summary>
        /// <param name="propertyName"></param>
        private void Changed(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clears the current list of still running jobs. This indicates, that all jobs
        /// have finished. A running job is indicated to the counter as short as it is started.
        /// When a task is finished, it must be removed by its identification name.
        /// </summary>
        public void JobsClearAll()
        {
            int countOld;
            int countNew;
            // Counts are captured inside the lock and events are raised after it is released, so
            // handlers never run while it is held. The event is raised even when the list was
            // already empty, as (0, 0).
            lock (syncObj)
            {
                countOld = this.RunningJobs.Count;
                this.RunningJobs.Clear();
                countNew = this.RunningJobs.Count;
            }
            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(countNew, countOld));
            Changed("IsNoJobRunning");
            Changed("RunningJobNames");
        }

        /// <summary>
        /// A running job is indicated to the counter as short as it is started.
        /// When a task is finished, it must be removed by its identification name using "JobRemove()".
        /// </summary>
        /// <param name="name">Name of the job as unique identifier.</param>
        public string JobAdd(string name)
        {
            // Null or empty names are rejected. Duplicates are not, so a name added twice stays
            // listed until it is removed twice.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("NullOrEmpty not allowed!", "name");

            int countOld;
            int countNew;

            lock (syncObj)
            {
                countOld = this.RunningJobs.Count;
                this.RunningJobs.Add(name);
                countNew = this.RunningJobs.Count;
            }

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(countNew, countOld));
            Changed("IsNoJobRunning");
            Changed("RunningJobNames");
            // The name is returned so a caller can hand it straight to JobRemove.
            return name;
        }

        /// <summary>
        /// Removes a job from the job counter list based on its unique identifier.
        /// </summary>
        /// <param name="name"></param>
        public void JobRemove(string name)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("NullOrEmpty not allowed!", "name");

            int countOld;
            int countNew;

            lock (syncObj)
            {
                countOld = this.RunningJobs.Count;
                // List.Remove drops only the first matching entry. An unknown name throws before
                // any event is raised, and the lock statement releases the lock.
                if (!this.RunningJobs.Remove(name))
                {
                    throw new InvalidOperationException("Job not found!");

                }
                countNew = this.RunningJobs.Count;
            }

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(countNew, countOld));
            Changed("IsNoJobRunning");
            Changed("RunningJobNames");
        }

        /// <summary>
        /// Returns the amount of jobs, that are still left to finish.
        /// </summary>
        /// <returns></returns>
        public int JobsGetCount()
        {
            lock (syncObj)
            {
                return this.RunningJobs.Count;
            }
        }

        /// <summary>
        /// Job counter and status indicator, where true if no job is running.
        /// </summary>
        public bool IsNoJobRunning
        {
            get
            {
                bool state;
                lock (syncObj)
                {
                    state = RunningJobs.Count == 0;
                }
                return state;
            }
        }

        /// <summary>
        /// Returns the names of the jobs in the list of running jobs.
        /// </summary>
        public string[] RunningJobNames
        {
            get
            {
                string[] name;
                lock (syncObj)
                {
                    // Returns null rather than an empty array when no job runs. Otherwise it
                    // returns a copy, so callers can enumerate it without the lock.
                    if (RunningJobs.Count == 0)
                        return null;
                    name = RunningJobs.ToArray();
                }
                return name;
            }
        }
    }
}
