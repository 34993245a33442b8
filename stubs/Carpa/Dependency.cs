// Stand-in for the ERP host's Carpa.Dependency (IoC container and logger abstractions), which can't be had here.
using System;
using System.Collections.Concurrent;

namespace Carpa.Dependency
{
    public interface IIocResolver
    {
        T Resolve<T>();
    }

    public interface IIocManager : IIocResolver
    {
        bool IsRegistered<T>();

        void Register<TService, TImpl>() where TImpl : TService;
    }

    /// <summary>
    /// A small container: each registration maps a service type to an implementation type,
    /// created anew on each Resolve through its public parameterless constructor.
    /// </summary>
    public class IocManager : IIocManager
    {
        public static IocManager Instance { get; } = new IocManager();

        private readonly ConcurrentDictionary<Type, Type> _registrations = new ConcurrentDictionary<Type, Type>();

        public void Register<TService, TImpl>() where TImpl : TService
        {
            _registrations[typeof(TService)] = typeof(TImpl);
        }

        public bool IsRegistered<T>()
        {
            return _registrations.ContainsKey(typeof(T));
        }

        public T Resolve<T>()
        {
            Type implementation;
            if (!_registrations.TryGetValue(typeof(T), out implementation))
            {
                throw new InvalidOperationException("No component registered for " + typeof(T).FullName);
            }
            return (T)Activator.CreateInstance(implementation);
        }
    }

    public interface ILogger
    {
        void Error(string message);
    }

    /// <summary>
    /// Logger that discards everything.
    /// </summary>
    public class NullLogger : ILogger
    {
        public void Error(string message)
        {
        }
    }
}

namespace Carpa.Logger
{
    using Carpa.Dependency;

    public static class LoggerExtension
    {
        public static void Error(ILogger logger, string message)
        {
            logger?.Error(message);
        }
    }
}
