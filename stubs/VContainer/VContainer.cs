// Stand-in for VContainer: no registry serves it. A LifetimeScope builds its container in Awake from
// Configure, injects its registered components and the hierarchies in autoInjectGameObjects
// (constructor and [Inject] method injection), runs IInitializable at once and IStartable before the
// first Update, and disposes what it created when it is destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace VContainer
{
    /// <summary>
    /// Only Singleton is defined here; VContainer's Lifetime also has Transient and Scoped.
    /// </summary>
    public enum Lifetime { Singleton }

    /// <summary>
    /// Only constructors and methods can carry the attribute here, and Inject calls only methods;
    /// VContainer also injects [Inject] fields and properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute { }

    public interface IObjectResolver
    {
        object Resolve(Type type);
        void Inject(object instance);
    }

    public sealed class RegistrationBuilder
    {
        internal readonly Type implementation;
        internal readonly object instance;
        internal readonly List<Type> serviceTypes = new();

        internal RegistrationBuilder(Type implementation, object instance) =>
            (this.implementation, this.instance) = (implementation, instance);

        public RegistrationBuilder AsSelf()
        {
            serviceTypes.Add(implementation);
            return this;
        }

        public RegistrationBuilder AsImplementedInterfaces()
        {
            serviceTypes.AddRange(implementation.GetInterfaces());
            return this;
        }
    }

    public interface IContainerBuilder
    {
        RegistrationBuilder Register<T>(Lifetime lifetime);
        RegistrationBuilder RegisterInstance<T>(T instance);
        RegistrationBuilder RegisterComponent<T>(T component);
        RegistrationBuilder RegisterEntryPoint<T>(Lifetime lifetime);
    }

    internal sealed class ContainerBuilder : IContainerBuilder
    {
        internal readonly List<(RegistrationBuilder registration, Type defaultType)> registrations = new();

        RegistrationBuilder Add(RegistrationBuilder r, Type defaultType)
        {
            registrations.Add((r, defaultType));
            return r;
        }

        /// <summary>
        /// The lifetime argument is ignored: Get caches every instance it builds, so each
        /// registration acts as a singleton.
        /// </summary>
        public RegistrationBuilder Register<T>(Lifetime lifetime) => Add(new(typeof(T), null), typeof(T));
        public RegistrationBuilder RegisterInstance<T>(T instance) => Add(new(instance.GetType(), instance), typeof(T));
        public RegistrationBuilder RegisterComponent<T>(T component) => Add(new(component.GetType(), component), typeof(T));
        public RegistrationBuilder RegisterEntryPoint<T>(Lifetime lifetime) => Add(new(typeof(T), null), null).AsImplementedInterfaces();
    }

    internal sealed class Container : IObjectResolver
    {
        readonly Dictionary<Type, RegistrationBuilder> _byType = new();
        readonly Dictionary<RegistrationBuilder, object> _singletons = new();
        internal readonly List<object> created = new();
        internal readonly List<RegistrationBuilder> registrations = new();

        internal Container(ContainerBuilder builder)
        {
            foreach (var (r, defaultType) in builder.registrations)
            {
                registrations.Add(r);
                var types = r.serviceTypes.Count > 0 ? r.serviceTypes : new List<Type> { defaultType };
                foreach (var t in types) _byType[t] = r;
            }
        }

        public object Resolve(Type type)
        {
            if (type == typeof(IObjectResolver)) return this;
            // A missing registration throws InvalidOperationException here, where VContainer
            // throws its own VContainerException.
            if (!_byType.TryGetValue(type, out var r)) throw new InvalidOperationException($"No registration for {type.Name}");
            return Get(r);
        }

        internal object Get(RegistrationBuilder r)
        {
            if (r.instance != null) return r.instance;
            if (_singletons.TryGetValue(r, out var existing)) return existing;
            var ctors = r.implementation.GetConstructors();
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute))) ?? ctors.OrderByDescending(c => c.GetParameters().Length).First();
            var instance = ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            _singletons[r] = instance;
            created.Add(instance);
            Inject(instance);
            return instance;
        }

        public void Inject(object instance)
        {
            for (var t = instance.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(InjectAttribute)))
                        m.Invoke(instance, m.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace VContainer.Unity
{
    public interface IInitializable { void Initialize(); }
    public interface IStartable { void Start(); }

    [DefaultExecutionOrder(-5000)]
    public class LifetimeScope : MonoBehaviour
    {
        public List<GameObject> autoInjectGameObjects = new();
        public IObjectResolver Container { get; private set; }
        Container _container;

        protected virtual void Configure(IContainerBuilder builder) { }

        protected virtual void Awake()
        {
            var builder = new ContainerBuilder();
            Configure(builder);
            Container = _container = new Container(builder);
            foreach (var r in _container.registrations)
                if (r.instance is MonoBehaviour component) _container.Inject(component);
            foreach (var go in autoInjectGameObjects)
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                    _container.Inject(mb);
            foreach (var entry in EntryPoints<IInitializable>()) entry.Initialize();
        }

        protected virtual void Start()
        {
            foreach (var entry in EntryPoints<IStartable>()) entry.Start();
        }

        protected virtual void OnDestroy()
        {
            for (int i = _container.created.Count - 1; i >= 0; i--)
                (_container.created[i] as IDisposable)?.Dispose();
        }

        IEnumerable<T> EntryPoints<T>() =>
            _container.registrations.Where(r => r.serviceTypes.Contains(typeof(T))).Select(r => (T)_container.Get(r)).ToList();
    }

    public static class ObjectResolverUnityExtensions
    {
        static T Instantiate<T>(IObjectResolver resolver, T prefab, Transform parent, Vector3? position, Quaternion? rotation) where T : UnityEngine.Object
        {
            var instance = Cloner.Clone(prefab, parent, position, rotation, false);
            var go = instance is Component c ? c.gameObject : (GameObject)instance;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) resolver.Inject(mb);
            PlayerLoop.Sync(go);
            return (T)instance;
        }

        public static T Instantiate<T>(this IObjectResolver resolver, T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : UnityEngine.Object =>
            Instantiate(resolver, prefab, parent, position, rotation);

        /// <summary>
        /// worldPositionStays is ignored here, while VContainer passes it on to Unity's
        /// Instantiate.
        /// </summary>
        public static T Instantiate<T>(this IObjectResolver resolver, T prefab, Transform parent, bool worldPositionStays = false) where T : Component =>
            Instantiate(resolver, prefab, parent, null, null);
    }
}
