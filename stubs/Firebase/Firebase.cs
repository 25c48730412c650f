// Stand-in for Firebase (not the service): dependencies are available; a remote-config fetch
// answers on a later frame with the values of the JSON file named by the environment variable
// REMOTE_CONFIG_FILE (with none set there is no server, and the fetch fails); analytics events
// are printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            // Always gives Available at once in this stub. Firebase's own check looks for missing
            // or outdated dependencies on the device and can report them unavailable.
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            Debug.Log("Analytics event: " + name);
        }
    }
}

namespace Firebase.RemoteConfig
{
    public enum ValueSource
    {
        StaticValue,
        DefaultValue,
        RemoteValue
    }

    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending
    }

    public enum FetchFailureReason
    {
        Throttled,
        Error
    }

    public class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
        public FetchFailureReason LastFetchFailureReason { get; internal set; }
        public DateTime FetchTime { get; internal set; }
        public DateTime ThrottledEndTime { get; internal set; }
    }

    public struct ConfigValue
    {
        private readonly string _text;

        internal ConfigValue(string text, ValueSource source)
        {
            _text = text;
            Source = source;
        }

        public ValueSource Source { get; }

        /// <summary>
        /// Throws FormatException when the value is not a whole number.
        /// </summary>
        public long LongValue => long.Parse(_text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Throws FormatException when the value is not one of the boolean words.
        /// </summary>
        public bool BooleanValue
        {
            get
            {
                string text = _text.ToLowerInvariant();
                if (new[] { "1", "true", "t", "yes", "y", "on" }.Contains(text))
                {
                    return true;
                }
                if (new[] { "0", "false", "f", "no", "n", "off", "" }.Contains(text))
                {
                    return false;
                }
                throw new FormatException("Not a boolean: " + _text);
            }
        }
    }

    public static class FirebaseRemoteConfig
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, string> _defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> _fetched;
        private static Dictionary<string, string> _active = new Dictionary<string, string>();

        public static ConfigInfo Info { get; private set; } = new ConfigInfo();

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            lock (_lock)
            {
                _defaults = defaults.ToDictionary(d => d.Key, d => Convert.ToString(d.Value, CultureInfo.InvariantCulture));
                _active = new Dictionary<string, string>();
                Info = new ConfigInfo();
            }
        }

        /// <summary>
        /// The cacheExpiration argument is ignored here, so every call reads the file again.
        /// Firebase uses it to serve recently fetched values from its cache.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            var answer = new TaskCompletionSource<bool>();
            Engine.Later(() =>
            {
                string path = Environment.GetEnvironmentVariable("REMOTE_CONFIG_FILE");
                try
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        throw new IOException("No remote config server");
                    }
                    var values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
                    lock (_lock)
                    {
                        _fetched = values.ToDictionary(v => v.Key,
                            v => v.Value.ValueKind == JsonValueKind.String ? v.Value.GetString() : v.Value.GetRawText());
                        Info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Success, FetchTime = DateTime.Now };
                    }
                    answer.SetResult(true);
                }
                catch (Exception e)
                {
                    Info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Failure, LastFetchFailureReason = FetchFailureReason.Error };
                    answer.SetException(e);
                }
            });
            return answer.Task;
        }

        public static bool ActivateFetched()
        {
            lock (_lock)
            {
                if (_fetched == null)
                {
                    return false;
                }
                _active = _fetched;
                _fetched = null;
                return true;
            }
        }

        public static ConfigValue GetValue(string key)
        {
            lock (_lock)
            {
                if (_active.TryGetValue(key, out var remote))
                {
                    return new ConfigValue(remote, ValueSource.RemoteValue);
                }
                return _defaults.TryGetValue(key, out var value)
                    ? new ConfigValue(value, ValueSource.DefaultValue)
                    : new ConfigValue(string.Empty, ValueSource.StaticValue);
            }
        }
    }
}
