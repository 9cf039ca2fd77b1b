/*
 * Collects run-time counters for cache lookups, commits and rollbacks, key-lookup timings, XML
 * export and MQTT publishing, and writes them to the log as a report. Callers update the counters
 * through the public properties and AddTotalStoreDuration. Print reads them, adds process and
 * system figures from Windows performance counters, and returns the number of commits plus
 * rollbacks. Reset zeroes most counters for the next period. The class itself takes no locks
 * around any update.
 */
using ZALLENIX.MelnoFen.Config;
using ZALLENIX.MelnoFen.Logging;
using ZALLENIX.MelnoFen.Threading;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ZALLENIX.MelnoFen.Caching
{
    [Serializable]
    public class CacheStats
    {
        /// <summary>
        /// Holds one counter object per cached lookup kind. The fields are readonly, so Reset
        /// clears each object in place instead of replacing it.
        /// </summary>
        readonly CacheStatEntry m_AdditionalInfo = new CacheStatEntry();
        readonly CacheStatEntry m_MesswertGesamtMax = new CacheStatEntry();
        readonly CacheStatEntry m_Messwerte = new CacheStatEntry();
        readonly CacheStatEntry m_MesswerteAltNeu = new CacheStatEntry();
        readonly CacheStatEntry m_Parameter = new CacheStatEntry();
        readonly CacheStatEntry m_ParameterHistory = new CacheStatEntry();
        readonly CacheStatEntry m_PgBezeichnungen = new CacheStatEntry();
        readonly CacheStatEntry m_SpindleValues = new CacheStatEntry();
        readonly CacheStatEntry m_ToolSerialNumber = new CacheStatEntry();
        readonly CacheStatEntry m_Workpieces = new CacheStatEntry();
        /// <summary>
        /// The sum of commits and rollbacks is the divisor for every per-entry average in Print.
        /// </summary>
        int m_CommitsCount;
        int m_RollbacksCount;
        /// <summary>
        /// Call counts and summed durations for the three key lookups. Print averages each pair
        /// over commits plus rollbacks.
        /// </summary>
        int m_GetMwKeyCounter;
        TimeSpan m_GetMwKeyZeit;
        int m_GetPsKeyCounter;
        TimeSpan m_GetPsKeyZeit;
        int m_GrafikNok;
        int m_GetPhKeyCounter;
        TimeSpan m_GetPhKeyZeit;
        /// <summary>
        /// Sum of every duration passed to AddTotalStoreDuration.
        /// </summary>
        TimeSpan m_TotalStoreDataDuration;
        /// <summary>
        /// Reset leaves this value as it is.
        /// </summary>
        byte m_CurrentDay;
        /// <summary>
        /// Unlike the readonly entries above, these three can be replaced through their setters.
        /// </summary>
        CacheStatValidationEntry m_XmlFilesValidation = new CacheStatValidationEntry();
        CacheStatMqttEntry m_MqttOverallCounter = new CacheStatMqttEntry();
        CacheStatDiagramEntry m_XmlDiagramsProcessed = new CacheStatDiagramEntry();

        /// <summary>
        /// Print reports only the number of channels, and Reset does not clear the list.
        /// </summary>
        public List<string> ChannelIds = new List<string>();

        /// <summary>
        /// TimeSpan is immutable, so Add returns a new value that has to be stored back.
        /// </summary>
        public void AddTotalStoreDuration(TimeSpan dataStoreDuration)
        {
            m_TotalStoreDataDuration = m_TotalStoreDataDuration.Add(dataStoreDuration);
        }

        /// <summary>
        /// Zeroes the counters for a new period. ParameterHistory, CurrentDay and ChannelIds keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            Messwerte.Reset();
            Parameter.Reset();
            PgBezeichnungen.Reset();
            SpindleValues.Reset();
            Workpieces.Reset();
            AdditionalInfo.Reset();
            RollbacksCount = 0;
            CommitsCount = 0;
            m_TotalStoreDataDuration = TimeSpan.FromSeconds(0);
            MesswerteAltNeu.Reset();
            MesswertGesamtMax.Reset();
            GrafikNOK = 0;
            ToolSerialNumber.Reset();
            GetMwKeyCounter = 0;
            GetMwKeyZeit = TimeSpan.FromSeconds(0);
            GetPsKeyCounter = 0;
            GetPsKeyZeit = TimeSpan.FromSeconds(0);
            GetPhKeyCounter = 0;
            GetPhKeyZeit = TimeSpan.FromSeconds(0);
            XmlFilesValidation.Reset();
            XmlDiagramsProcessed.Reset();
            MqttOverallCounter.Reset();
            MqttMessageCounter = 0;
            MqttMessagesQueued = 0;
            MqttMaxMessagesQueued = 0;
            MqttPublishTime = TimeSpan.FromSeconds(0);
            MqttProcessingDuration = TimeSpan.FromSeconds(0);
        }

        /// <summary>
        /// Writes the report through actionNotification and returns commits plus rollbacks. Clients
        /// is used only for its count and keys, and queue only for its count. numberOfCacheEntries
        /// is logged exactly as the caller passes it.
        /// </summary>
        public long Print<C, Q>(IActionNotification actionNotification, Dictionary<int, C> clients, Queue<Q> queue, int numberOfCacheEntries)
        {
            actionNotification.Log(@"==========================================================================", ELogLevels.Info);
            actionNotification.Log($@"Connected Controllers: {clients.Count}", ELogLevels.Info);
            var clientIds = "";
            // Builds "id, id, " and then cuts off the trailing separator. With no clients, the id
            // line is not logged.
            foreach (var client in clients)
            {
                clientIds += $@"{client.Key}, ";
            }
            if (clientIds.Length > 0)
            {
                actionNotification.Log(clientIds.Substring(0, clientIds.Length - 2), ELogLevels.Info);
            }
            actionNotification.Log($@"Number of Channels: {ChannelIds.Count}", ELogLevels.Info);
            actionNotification.Log($@"Commits: {CommitsCount}; Rollbacks: {RollbacksCount}", ELogLevels.Info);
            actionNotification.Log($@"Entries in Cache: {numberOfCacheEntries}; Entries in Queue: {queue.Count}", ELogLevels.Info);

            var totalExecutions = CommitsCount + RollbacksCount;
            // Every per-entry average divides by commits plus rollbacks, so they are all skipped
            // while that sum is zero. Example: 5 s of store time over 2000 executions logs 2.50
            // ms.
            var countStats = totalExecutions > 0;
            if (countStats)
            {
                actionNotification.Log($@"Average Time per Entry: {TotalStoreDataDuration.TotalSeconds / totalExecutions * 1000:F} ms", ELogLevels.Info);
            }
            if (countStats)
            {
                // Logs both the average time per execution and the average number of calls per
                // execution. For example, 3000 calls over 1000 executions shows 3.00.
                actionNotification.Log($@"Average Time GetMwKey: {GetMwKeyZeit.TotalSeconds / totalExecutions * 1000:F} ms ({(float)GetMwKeyCounter / totalExecutions:F} Executions per Rundown)", ELogLevels.Info);
            }
            if (countStats)
            {
                actionNotification.Log($@"Average Time GetPsKey: {GetPsKeyZeit.TotalSeconds / totalExecutions * 1000:F} ms ({(float)GetPsKeyCounter / totalExecutions:F} Executions per Rundown)", ELogLevels.Info);
            }
            if (countStats)
            {
                actionNotification.Log($@"Average Time GetPhKey: {GetPhKeyZeit.TotalSeconds / totalExecutions * 1000:F} ms ({(float)GetPhKeyCounter / totalExecutions:F} Executions per Rundown)", ELogLevels.Info);
            }
            actionNotification.Log($@"Cache-Statistics: (Hits / Misses / %)", ELogLevels.Info);
            actionNotification.Log($@"Application Names: {PgBezeichnungen.Hits} / {PgBezeichnungen.Misses} / {PgBezeichnungen.HitsRatioStr}", ELogLevels.Info);
            actionNotification.Log($@"Workpieces: {Workpieces.Hits} / {Workpieces.Misses} / {Workpieces.HitsRatioStr}", ELogLevels.Info);
            actionNotification.Log($@"Additional Informations: {AdditionalInfo.Hits} / {AdditionalInfo.Misses} / {AdditionalInfo.HitsRatioStr}", ELogLevels.Info);
            actionNotification.Log($@"Spindle Values: {SpindleValues.Hits} / {SpindleValues.Misses} / {SpindleValues.HitsRatioStr}", ELogLevels.Info);
            actionNotification.Log($@"Parameter Sets: {Parameter.Hits} / {Parameter.Misses} / {Parameter.HitsRatioStr}", ELogLevels.Info);
            actionNotification.Log($@"Results: {Messwerte.Hits} / {Messwerte.Misses} / {Messwerte.HitsRatioStr}", ELogLevels.Info);
            actionNotification.Log($@"Tool Serial#: {ToolSerialNumber.Hits} / {ToolSerialNumber.Misses} / {ToolSerialNumber.HitsRatioStr}", ELogLevels.Info);
            actionNotification.Log($@"Results existing / new: {MesswerteAltNeu.Hits} / {MesswerteAltNeu.Misses} / {MesswerteAltNeu.HitsRatioStr}", ELogLevels.Info);
            // The XML and MQTT section appears only when the XmlExportIsActive setting is true. It
            // is left out when the setting is missing.
            if (ConfigurationManager.Current.GetSettingBoolean("XmlExportIsActive", false))
            {
                actionNotification.Log($@"Xml documents validated: {XmlFilesValidation.Hits} / rejected: {XmlFilesValidation.Misses} / total: {XmlFilesValidation.Total} / validation ratio: {XmlFilesValidation.HitsRatioStr}", ELogLevels.Info);
                // Logs one line for each entry in XmlDiagramsProcessed.Diagrams, using its key and
                // hit count.
                foreach (var xmlEx in XmlDiagramsProcessed.Diagrams)
                {
                    actionNotification.Log($@"Xml sequence {xmlEx.Key} processed: {xmlEx.Value.Hits} ", ELogLevels.Info);
                }

                // Copies the commit count into the MQTT entry just before logging, so the Commits
                // figure in the report matches CommitsCount.
                MqttOverallCounter.Commits = CommitsCount;
                actionNotification.Log($@"Xml documents sent via MQTT: {MqttOverallCounter.Hits} / Commits: {MqttOverallCounter.Commits} / {MqttOverallCounter.HitsRatioStr}", ELogLevels.Info);
                actionNotification.Log($@"MQTT: Current messages queued and not published to broker: {MqttMessagesQueued}", ELogLevels.Info);
                actionNotification.Log($@"MQTT: Maximum messages queued (high water mark): {MqttMaxMessagesQueued}", ELogLevels.Info);
                // Both MQTT averages divide by the message count, so they are skipped while it is
                // zero.
                if (MqttMessageCounter > 0)
                {
                    actionNotification.Log($@"MQTT: Average time to publish a message: {MqttPublishTime.TotalSeconds / MqttMessageCounter * 1000:F} ms", ELogLevels.Info);
                    actionNotification.Log($@"MQTT: Average time spent in plugin: {MqttProcessingDuration.TotalSeconds / MqttMessageCounter * 1000:F} ms", ELogLevels.Info);
                }
            }

            // The guard keeps the average search length from dividing by zero.
            if (MesswerteAltNeu.Hits > 0)
            {
                // MesswertGesamtMax holds the summed search length in Hits and the maximum in
                // Misses. Both Hits values are int, so the sum is cast to float before dividing.
                actionNotification.Log($@"Result search length Avg. / Max: {(float)MesswertGesamtMax.Hits / MesswerteAltNeu.Hits:F} / {MesswertGesamtMax.Misses}", ELogLevels.Info);
            }
            actionNotification.Log($@"Trace NOK: {GrafikNOK}", ELogLevels.Info);
            // Two samples taken 100 ms apart give the system-wide CPU load for that interval. The
            // sleep blocks the calling thread for that time.
            var systemCpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            var systemCpu1 = systemCpuCounter.NextSample();
            Thread.Sleep(100);
            var systemCpu2 = systemCpuCounter.NextSample();
            var systemCpuLoad = CounterSample.Calculate(systemCpu1, systemCpu2);

            var memCounter = new PerformanceCounter("Memory", "Available MBytes");

            var statProc = Process.GetCurrentProcess();
            // Refresh makes the process figures current before they are read.
            statProc.Refresh();

            actionNotification.Log($@"Physical memory usage: {ConvertMemoryForDisplay(statProc.WorkingSet64)}, Available memory: {memCounter.NextValue():0.0} Mb", ELogLevels.Info);
            actionNotification.Log($@"User processor time: {statProc.UserProcessorTime}, Total processor time: {statProc.TotalProcessorTime}", ELogLevels.Info);

            // Process CPU load is the processor time used since start divided by the wall-clock
            // time since start. It is a lifetime average, not a current value.
            var elapsedTime = DateTime.Now - statProc.StartTime;

            actionNotification.Log($@"Process CPU load: {statProc.TotalProcessorTime.TotalMilliseconds / elapsedTime.TotalMilliseconds * 100:0.00}%, Total CPU load: {systemCpuLoad:0.00}%", ELogLevels.Info);
            actionNotification.Log("Peak physical memory usage of the process: " + ConvertMemoryForDisplay(statProc.PeakWorkingSet64), ELogLevels.Debug);
            actionNotification.Log("Peak paged memory usage of the process: " + ConvertMemoryForDisplay(statProc.PeakPagedMemorySize64), ELogLevels.Debug);
            actionNotification.Log("Peak virtual memory usage of the process: " + ConvertMemoryForDisplay(statProc.PeakVirtualMemorySize64), ELogLevels.Debug);

            // These per-process counters look up the instance by process name.
            var threadCounter = new PerformanceCounter("Process", "Thread Count", statProc.ProcessName);
            var handleCounter = new PerformanceCounter("Process", "Handle Count", statProc.ProcessName);
            actionNotification.Log($@"Thread Count {threadCounter.NextValue()}", ELogLevels.Debug);
            actionNotification.Log($@"Handle Count {handleCounter.NextValue()}", ELogLevels.Debug);
            // Each counter and the Process object are disposed once their values have been logged.
            threadCounter.Dispose();
            handleCounter.Dispose();
            systemCpuCounter.Dispose();
            memCounter.Dispose();
            statProc.Dispose();

            actionNotification.Log(@"==========================================================================", ELogLevels.Info);
            return totalExecutions;
        }

        /// <summary>
        /// Chooses the largest unit up to Gb and shows three decimals; 1024 bytes or fewer stay in
        /// bytes. Example: 3000000 bytes gives 2929.688 Kb, then 2.861 Mb.
        /// </summary>
        private string ConvertMemoryForDisplay(long bytes)
        {
            var byteStr = $@"{bytes} b";
            double memDouble = bytes;
            if (memDouble > 1024)
            {
                memDouble /= 1024;
                byteStr = $@"{memDouble:0.000} Kb";
                if (memDouble > 1024)
                {
                    memDouble /= 1024;
                    byteStr = $@"{memDouble:0.000} Mb";
                }

                // The Gb step runs after the Mb step and divides again only if the Mb value is
                // still above 1024.
                if (memDouble > 1024)
                {
                    memDouble /= 1024;
                    byteStr = $@"{memDouble:0.000} Gb";
                }
            }
            return byteStr;
        }

        #region public Properties

        /// <summary>
        /// The CacheStatEntry properties return the readonly objects, so callers change the
        /// counters through the objects they get back.
        /// </summary>
        public CacheStatEntry AdditionalInfo => m_AdditionalInfo;

        /// <summary>
        /// Nothing in this class reads CurrentDay, and Reset leaves it unchanged.
        /// </summary>
        public byte CurrentDay
        {
            get => m_CurrentDay;
            set => m_CurrentDay = value;
        }

        public int CommitsCount
        {
            get => m_CommitsCount;
            set => m_CommitsCount = value;
        }

        public int GetMwKeyCounter
        {
            get => m_GetMwKeyCounter;
            set => m_GetMwKeyCounter = value;
        }

        public TimeSpan GetPhKeyZeit
        {
            get => m_GetPhKeyZeit;
            set => m_GetPhKeyZeit = value;
        }

        public int GetPsKeyCounter
        {
            get => m_GetPsKeyCounter;
            set => m_GetPsKeyCounter = value;
        }

        public TimeSpan GetPsKeyZeit
        {
            get => m_GetPsKeyZeit;
            set => m_GetPsKeyZeit = value;
        }

        public TimeSpan GetMwKeyZeit
        {
            get => m_GetMwKeyZeit;
            set => m_GetMwKeyZeit = value;
        }

        public int GetPhKeyCounter
        {
            get => m_GetPhKeyCounter;
            set => m_GetPhKeyCounter = value;
        }

        /// <summary>
        /// Logged by Print as "Trace NOK" and set back to zero by Reset.
        /// </summary>
        public int GrafikNOK
        {
            get => m_GrafikNok;
            set => m_GrafikNok = value;
        }

        public CacheStatEntry MesswertGesamtMax => m_MesswertGesamtMax;

        public CacheStatEntry Messwerte => m_Messwerte;

        public CacheStatEntry MesswerteAltNeu => m_MesswerteAltNeu;

        public CacheStatEntry Parameter => m_Parameter;

        public CacheStatEntry ParameterHistory => m_ParameterHistory;

        public CacheStatEntry PgBezeichnungen => m_PgBezeichnungen;

        public int RollbacksCount
        {
            get => m_RollbacksCount;
            set => m_RollbacksCount = value;
        }

        public CacheStatEntry SpindleValues => m_SpindleValues;

        public CacheStatEntry ToolSerialNumber => m_ToolSerialNumber;

        /// <summary>
        /// Read-only here. It grows only through AddTotalStoreDuration and is cleared by Reset.
        /// </summary>
        public TimeSpan TotalStoreDataDuration => m_TotalStoreDataDuration;

        public CacheStatEntry Workpieces => m_Workpieces;

        public CacheStatValidationEntry XmlFilesValidation
        {
            get => m_XmlFilesValidation;
            set => m_XmlFilesValidation = value;
        }

        public CacheStatDiagramEntry XmlDiagramsProcessed
        {
            get => m_XmlDiagramsProcessed;
            set => m_XmlDiagramsProcessed = value;
        }

        public CacheStatMqttEntry MqttOverallCounter
        {
            get => m_MqttOverallCounter;
            set => m_MqttOverallCounter = value;
        }

        /// <summary>
        /// In Print, MqttMessageCounter is the divisor for MqttPublishTime and
        /// MqttProcessingDuration.
        /// </summary>
        public int MqttMessageCounter { get; set; }
        public int MqttMessagesQueued { get; set; }
        /// <summary>
        /// This class only stores and reports the high-water mark. It never compares it with
        /// MqttMessagesQueued.
        /// </summary>
        public int MqttMaxMessagesQueued { get; set; }
        public TimeSpan MqttPublishTime { get; set; }
        public TimeSpan MqttProcessingDuration { get; set; }


        #endregion public Properties
    }
}
