// Stand-in for MvvmCross 3 (Cirrious.CrossCore): the static Mvx IoC front and its simple container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.IoC;

namespace Cirrious.CrossCore
{
    public static class Mvx
    {
        /// <summary>
        /// The container exists as soon as Mvx is first used, so resolving works without any setup.
        /// In MvvmCross the container comes from MvxSimpleIoCContainer.Initialize, and Mvx calls
        /// made before that fail.
        /// </summary>
        private static readonly MvxSimpleIoCContainer Container = new MvxSimpleIoCContainer();

        public static T Resolve<T>() where T : class => (T)Container.Resolve(typeof(T));
        public static bool CanResolve<T>() where T : class => Container.CanResolve(typeof(T));

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            resolved = Container.CanResolve(typeof(T)) ? (T)Container.Resolve(typeof(T)) : null;
            return resolved != null;
        }

        public static T IocConstruct<T>() where T : class => (T)Container.IocConstruct(typeof(T));
        public static object IocConstruct(Type type) => Container.IocConstruct(type);

        public static void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => Container.RegisterType(typeof(TFrom), typeof(TTo));
        public static void RegisterType(Type from, Type to) => Container.RegisterType(from, to);

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => Container.Register(typeof(TInterface), () => instance, true);
        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
            => Container.Register(typeof(TInterface), () => constructor(), true);

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton<TInterface>(() => IocConstruct<TType>());

        /// <summary>Forgets every registration (a fresh start for a new app run or a test); plugins load again.</summary>
        public static void ClearAll()
        {
            Container.Clear();
            Generation++;
        }

        internal static int Generation { get; private set; }
    }
}

namespace Cirrious.CrossCore.IoC
{
    public class MvxSimpleIoCContainer
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, Type> _openGenerics = new Dictionary<Type, Type>();

        public void Register(Type type, Func<object> factory, bool singleton)
        {
            if (singleton)
            {
                var inner = factory;
                var made = false;
                object instance = null;
                factory = () =>
                {
                    lock (_lock)
                    {
                        if (!made) { instance = inner(); made = true; }
                        return instance;
                    }
                };
            }
            lock (_lock) _factories[type] = factory;
        }

        public void RegisterType(Type from, Type to)
        {
            if (from.IsGenericTypeDefinition)
                lock (_lock) _openGenerics[from] = to;
            else
                Register(from, () => IocConstruct(to), false);
        }

        public bool CanResolve(Type type) => FindFactory(type) != null;

        public object Resolve(Type type)
        {
            var factory = FindFactory(type);
            if (factory == null)
                throw new MvxIoCResolveException("Failed to resolve type {0}", type.FullName);
            return factory();
        }

        public object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors()
                .Where(c => c.GetCustomAttribute<ObsoleteAttribute>()?.IsError != true)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new MvxIoCResolveException("Failed to find a public constructor for {0}", type.FullName);

            var arguments = constructor.GetParameters().Select(p =>
            {
                if (CanResolve(p.ParameterType))
                    return Resolve(p.ParameterType);
                if (p.HasDefaultValue)
                    return p.DefaultValue;
                throw new MvxIoCResolveException("Failed to resolve parameter {0} of type {1} when creating {2}", p.Name, p.ParameterType.Name, type.FullName);
            }).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new MvxIoCResolveException(e.InnerException, "Failed to construct {0}", type.FullName);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _factories.Clear();
                _openGenerics.Clear();
            }
        }

        private Func<object> FindFactory(Type type)
        {
            lock (_lock)
            {
                if (_factories.TryGetValue(type, out var factory))
                    return factory;
                if (type.IsGenericType && _openGenerics.TryGetValue(type.GetGenericTypeDefinition(), out var open))
                {
                    var closed = open.MakeGenericType(type.GetGenericArguments());
                    return () => IocConstruct(closed);
                }
                return null;
            }
        }
    }
}
