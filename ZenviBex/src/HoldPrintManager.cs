/*
 * Stores lists of JobSettings in three binary queue files in the print job folder, and lets
 * callers append to, read and delete each file. Appending reads the whole list, adds the new jobs
 * and rewrites the file, all under one static lock, so threads in this process cannot interleave
 * these steps. A missing file reads as an empty list, so deleting a file empties that queue. The
 * files hold BinaryFormatter output, so JobSettings must be serializable and any reader needs the
 * same types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using PrintJobSettings;
using Utilities;

namespace ZenviBex
{
    /// <summary>
    /// Keeps the held, released and cancelled jobs in three queue files in the print job folder.
    /// HoldPrintUI watches the held queue, the agent the released and cancelled queues.
    /// </summary>
    class HoldPrintManager
    {
        /// <summary>
        /// These are bare file names; GetQueuePath joins them to the folder, and the
        /// Get...QueueFile methods hand out the same names.
        /// </summary>
        private const string m_sHELD_JOBS_QUEUE_FILE = "HeldJobs.queue";
        private const string m_sRELEASED_JOBS_QUEUE_FILE = "ReleasedJobs.queue";
        private const string m_sCANCELLED_JOBS_QUEUE_FILE = "CancelledJobs.queue";

        // Every instance in the process reads and writes the same files.
        private static object m_QueueLock = new object();

        private SafeDataManager m_oDataManager;

        public HoldPrintManager(SafeDataManager dataManager)
        {
            m_oDataManager = dataManager;
            // Creates the print job folder when the manager is built, so the queue files always
            // have a folder to go in. PrintJobPath must already be set.
            Directory.CreateDirectory(GetDirectoryToWatch());
        }

        public string GetHeldJobsQueueFile()
        {
            return m_sHELD_JOBS_QUEUE_FILE;
        }

        public string GetReleasedJobsQueueFile()
        {
            return m_sRELEASED_JOBS_QUEUE_FILE;
        }

        public string GetCancelledJobsQueueFile()
        {
            return m_sCANCELLED_JOBS_QUEUE_FILE;
        }

        public string GetDirectoryToWatch()
        {
            // GetFullPath gives Mono a path its watchers can watch; on Windows it is the same path.
            return Path.GetFullPath(m_oDataManager.PrintJobPath);
        }

        public void AddJobToHeldJobsFile(JobSettings oJob)
        {
            AddJobsToFile(m_sHELD_JOBS_QUEUE_FILE, new List<JobSettings> { oJob });
        }

        public void AddJobCollectionToReleasedJobsFile(List<JobSettings> oJobs)
        {
            AddJobsToFile(m_sRELEASED_JOBS_QUEUE_FILE, oJobs);
        }

        public void AddJobCollectionToCancelledJobsFile(List<JobSettings> oJobs)
        {
            AddJobsToFile(m_sCANCELLED_JOBS_QUEUE_FILE, oJobs);
        }

        public void LoadHeldJobsFromFile(ref List<JobSettings> oJobs)
        {
            // Replaces the caller's list with a new one read from the file instead of filling the
            // list that was passed in.
            oJobs = LoadJobsFromFile(m_sHELD_JOBS_QUEUE_FILE);
        }

        public void LoadReleasedJobsFromFile(ref List<JobSettings> oJobs)
        {
            oJobs = LoadJobsFromFile(m_sRELEASED_JOBS_QUEUE_FILE);
        }

        public void LoadCancelledJobsFromFile(ref List<JobSettings> oJobs)
        {
            oJobs = LoadJobsFromFile(m_sCANCELLED_JOBS_QUEUE_FILE);
        }

        public void DeleteHeldJobsFile()
        {
            DeleteFile(m_sHELD_JOBS_QUEUE_FILE);
        }

        public void DeleteReleasedJobsFile()
        {
            DeleteFile(m_sRELEASED_JOBS_QUEUE_FILE);
        }

        public void DeleteCancelledJobsFile()
        {
            DeleteFile(m_sCANCELLED_JOBS_QUEUE_FILE);
        }

        private string GetQueuePath(string sQueueFile)
        {
            // Joins with a backslash: "C:\Jobs" gives "C:\Jobs\HeldJobs.queue".
            return GetDirectoryToWatch() + "\\" + sQueueFile;
        }

        private void AddJobsToFile(string sQueueFile, List<JobSettings> oJobs)
        {
            // Reading and writing happen under one lock, so two appends cannot both read the old
            // list and lose one another's jobs. LoadJobsFromFile takes the same lock again on this
            // thread, which Monitor allows.
            lock (m_QueueLock)
            {
                List<JobSettings> oQueue = LoadJobsFromFile(sQueueFile);
                oQueue.AddRange(oJobs);
                // FileMode.Create truncates the old file, which then holds the whole list again,
                // old jobs first and the new ones after.
                using (FileStream oStream = new FileStream(GetQueuePath(sQueueFile), FileMode.Create))
                {
                    new BinaryFormatter().Serialize(oStream, oQueue);
                }
            }
        }

        /// <summary>
        /// A missing queue file is an empty queue.
        /// </summary>
        private List<JobSettings> LoadJobsFromFile(string sQueueFile)
        {
            lock (m_QueueLock)
            {
                if (!File.Exists(GetQueuePath(sQueueFile)))
                {
                    return new List<JobSettings>();
                }
                using (FileStream oStream = new FileStream(GetQueuePath(sQueueFile), FileMode.Open))
                {
                    // A file that is not a serialized List<JobSettings> throws here, and the
                    // exception reaches the caller.
                    return (List<JobSettings>)new BinaryFormatter().Deserialize(oStream);
                }
            }
        }

        private void DeleteFile(string sQueueFile)
        {
            lock (m_QueueLock)
            {
                // File.Delete does nothing when the file is missing, so deleting an empty queue
                // does no harm.
                File.Delete(GetQueuePath(sQueueFile));
            }
        }
    }
}
