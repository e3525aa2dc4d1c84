// Small working replacement for Zenject: the container, its fluent binder, [Inject] and the exception.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenject
{
    /// <summary>Marks a method to call on injection; on a parameter, Id picks the binding.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }

    /// <summary>One Bind&lt;T&gt;() call; the chained calls fill it in.</summary>
    public class Binding
    {
        internal Type contract;
        internal object id;
        internal bool hasInstance;
        internal object instance;
    }

    public class Binder<T> : Binding
    {
        public Binder<T> WithId(object id)
        {
            this.id = id;
            return this;
        }

        public Binder<T> ToSelf()
        {
            return this;
        }

        public Binder<T> FromInstance(T instance)
        {
            this.instance = instance;
            hasInstance = true;
            return this;
        }

        // With FromInstance there is one object either way, so both scopes just keep it.
        public void AsSingle()
        {
        }

        public void AsCached()
        {
        }
    }

    public class DiContainer
    {
        private readonly List<Binding> bindings = new List<Binding>();
        internal readonly List<object> queued = new List<object>();

        public Binder<T> Bind<T>()
        {
            var binder = new Binder<T> { contract = typeof(T) };
            bindings.Add(binder);
            return binder;
        }

        /// <summary>Injects the object when the context builds, after all installers ran.</summary>
        public void QueueForInject(object instance)
        {
            queued.Add(instance);
        }

        /// <summary>
        /// Only FromInstance bindings resolve here, and a bare ToSelf binding throws. Zenject would
        /// construct the type instead.
        /// </summary>
        private object Resolve(Type type, object id, string target)
        {
            Binding found = null;
            foreach (var b in bindings)
            {
                if (b.contract == type && Equals(b.id, id))
                {
                    if (found != null)
                    {
                        throw Error("Found multiple bindings for", type, id, target);
                    }
                    found = b;
                }
            }
            if (found == null)
            {
                throw Error("Unable to resolve", type, id, target);
            }
            if (!found.hasInstance)
            {
                throw Error("No instance given (FromInstance) for", type, id, target);
            }
            return found.instance;
        }

        private static ZenjectException Error(string what, Type type, object id, string target)
        {
            return new ZenjectException(what + " '" + type.Name + "'" + (id == null ? "" : " with id '" + id + "'")
                + (target == null ? "" : " while injecting " + target));
        }

        /// <summary>Calls every [Inject] method of the object, base classes first.</summary>
        public void Inject(object instance)
        {
            var types = new List<Type>();
            for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                types.Insert(0, t);
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Only [Inject] methods are called. Fields and properties marked [Inject], which the
            // attribute allows and Zenject fills, are left untouched here.
            foreach (var t in types)
            {
                foreach (var method in t.GetMethods(flags))
                {
                    if (!method.IsDefined(typeof(InjectAttribute), false))
                    {
                        continue;
                    }
                    var parameters = method.GetParameters();
                    var args = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        var id = parameters[i].GetCustomAttribute<InjectAttribute>()?.Id;
                        args[i] = Resolve(parameters[i].ParameterType, id, t.Name + "." + method.Name);
                    }
                    method.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
            }
        }
    }
}
