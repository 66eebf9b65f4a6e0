/*
 * Declares the logging, settings and broker contracts that the connectors and the windows share.
 * It also holds a shared exchange clock, a stopwatch that logs durations and a property-change
 * base for view models.
 */
using System;

namespace Shared.Interfaces
{
    public enum LogPriority
    {
        Error,
        Warn,
        Info,
        Debug,
        SYSTEM
    }

    public interface ILogger
    {
        void Log(LogPriority priority, string message, string source);

        void Log(LogPriority priority, Exception exception, string source, string description);
    }

    /// <summary>
    /// Clock of the exchanges: UTC now moved by the offset that a connector measured against its
    /// exchange's server time.
    /// </summary>
    public static class TimeManager
    {
        /// <summary>
        /// One offset for the whole process, set by each connector's StartAsync, so the last
        /// connector started decides it; a server 1500 ms ahead gives +1.5 s.
        /// </summary>
        public static TimeSpan Offset { get; set; }

        public static DateTime GetAdjustedUtcTime() => DateTime.UtcNow + Offset;

        /// <summary>
        /// UtcNow plus the offset keeps a UTC kind, so the DateTimeOffset has a zero offset and the
        /// milliseconds are true Unix time.
        /// </summary>
        public static long GetAdjustedUnixMs() => new DateTimeOffset(GetAdjustedUtcTime()).ToUnixTimeMilliseconds();
    }
}

namespace Shared.interfaces
{
    public interface ISettingStorage
    {
        string Get(string key);

        bool Set(string key, string value);
    }
}

namespace Shared.Services
{
    using System.Diagnostics;
    using Shared.Interfaces;

    /// <summary>
    /// Times what runs between Start and Stop and logs it at Debug under its name.
    /// </summary>
    public class SwIntegrateWrapper
    {
        private readonly ILogger _logger;
        private readonly string _name;
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public SwIntegrateWrapper(ILogger logger, string name)
        {
            _logger = logger;
            _name = name;
        }

        /// <summary>
        /// Restart resets the elapsed time, so each Start begins at zero.
        /// </summary>
        public void Start() => _stopwatch.Restart();

        public void Stop()
        {
            _stopwatch.Stop();
            // With a null logger, Stop only stops the stopwatch.
            _logger?.Log(LogPriority.Debug, $"{_name} took {_stopwatch.Elapsed.TotalMilliseconds} ms", _name);
        }
    }
}

namespace Shared.Common
{
    using System.ComponentModel;
    using System.Linq.Expressions;

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The lambda's body must be a member access, so () => LastPrice gives "LastPrice"; any
            // other form throws InvalidCastException.
            var name = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

namespace Shared.Broker
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Shared.interfaces;
    using Shared.Models;

    public enum BrokerEvent
    {
        Started,
        Stopped,
        Logon,
        Logout,
        Error
    }

    public interface IBrokerClient
    {
        string Name { get; }

        /// <summary>
        /// Carries the client's name, the event and a text.
        /// </summary>
        event Action<string, BrokerEvent, string> BrokerEventHandler;

        Task StartAsync();

        Task RestartAsync(ISettingStorage settings);

        Task<List<Instrument>> GetInstruments();

        Task<DepthSnapshot> GetDepthSnapshot(string symbol, int depth);
    }
}
