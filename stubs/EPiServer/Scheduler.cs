// Stands in for the CMS host's scheduler and logging API (EPiServer.PlugIn, .Scheduler, .DataAbstraction jobs, .Logging).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using StructureMap;

namespace EPiServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string GUID { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
    }
}

namespace EPiServer.Scheduler
{
    public abstract class ScheduledJobBase
    {
        public bool IsStoppable { get; protected set; }
        public abstract string Execute();
        public virtual void Stop() { }
        /// <summary>Shows the job's progress: one line on the console.</summary>
        protected void OnStatusChanged(string statusMessage) => Console.WriteLine($"[{GetType().Name}] {statusMessage}");
    }

    /// <summary>Runs jobs by type, each resolved from the root container (a nested one would hand the same handler and pipe
    /// objects to every chain a job builds).</summary>
    public class ScheduledJobRunner(IContainer container)
    {
        private readonly ConcurrentDictionary<Type, ScheduledJobBase> _running = new();
        private readonly ConcurrentDictionary<Type, string> _lastMessages = new();

        public bool IsRunning(Type jobType) => _running.ContainsKey(jobType);
        public string LastMessage(Type jobType) => _lastMessages.GetValueOrDefault(jobType);

        public string Run<TJob>() where TJob : ScheduledJobBase => Run(typeof(TJob));

        /// <summary>Runs Execute and returns its message; a job already running is not started twice.</summary>
        public string Run(Type jobType)
        {
            var job = (ScheduledJobBase)container.GetInstance(jobType);
            if (!_running.TryAdd(jobType, job)) return $"{jobType.Name} is already running.";
            try
            {
                return _lastMessages[jobType] = job.Execute();
            }
            finally
            {
                _running.TryRemove(jobType, out _);
            }
        }

        /// <summary>Asks the running job of this type to stop; false when none runs or it is not stoppable.</summary>
        public bool Stop(Type jobType)
        {
            if (!_running.TryGetValue(jobType, out var job) || !job.IsStoppable) return false;
            job.Stop();
            return true;
        }
    }
}

namespace EPiServer.DataAbstraction
{
    public class ScheduledJob
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public bool IsRunning { get; set; }
        public string LastExecutionMessage { get; set; }
    }

    public interface IScheduledJobRepository
    {
        IEnumerable<ScheduledJob> List();
    }

    /// <summary>The [ScheduledPlugIn] jobs of the engine's assemblies, with their state from the runner.</summary>
    public class ScheduledJobRepository(ScheduledJobRunner runner, IEnumerable<Type> jobTypes) : IScheduledJobRepository
    {
        public IEnumerable<ScheduledJob> List() => jobTypes.Select(t =>
        {
            var plugIn = t.GetCustomAttribute<ScheduledPlugInAttribute>();
            return new ScheduledJob
            {
                ID = Guid.TryParse(plugIn?.GUID, out var id) ? id : Guid.Empty,
                Name = plugIn?.DisplayName ?? t.Name,
                TypeName = t.FullName,
                IsRunning = runner.IsRunning(t),
                LastExecutionMessage = runner.LastMessage(t),
            };
        }).ToList();
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Information(string message);
        void Warning(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>Every logger writes to the console's error stream.</summary>
    public static class LogManager
    {
        private static readonly ILogger Logger = new ConsoleLogger();
        public static ILogger GetLogger() => Logger;

        private class ConsoleLogger : ILogger
        {
            public void Information(string message) => Write("INFO", message, null);
            public void Warning(string message) => Write("WARN", message, null);
            public void Error(string message) => Write("ERROR", message, null);
            public void Error(string message, Exception exception) => Write("ERROR", message, exception);
            private static void Write(string level, string message, Exception e) =>
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss} {level} {message}{(e == null ? "" : Environment.NewLine + e)}");
        }
    }
}
