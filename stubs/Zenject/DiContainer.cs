// Stand-in for Zenject's container (Zenject): Bind<T>().FromInstance(...) or Bind<T>().To<C>().AsSingle() record what
// fills a contract; Inject(object) fills the object's [Inject] fields and properties (private ones and those of base
// classes too) from those bindings. The container is bound to itself. An unbound contract throws, as in Zenject.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();

        public DiContainer()
        {
            bindings[typeof(DiContainer)] = () => this;
        }

        public ConcreteBinder<TContract> Bind<TContract>()
        {
            return new ConcreteBinder<TContract>(this);
        }

        public void Inject(object injectable)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = injectable.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (field.IsDefined(typeof(InjectAttribute), false)) field.SetValue(injectable, Resolve(field.FieldType));
                }
                foreach (PropertyInfo property in type.GetProperties(flags))
                {
                    if (property.IsDefined(typeof(InjectAttribute), false)) property.SetValue(injectable, Resolve(property.PropertyType));
                }
            }
        }

        internal void SetBinding(Type contract, Func<object> provider)
        {
            bindings[contract] = provider;
        }

        private object Resolve(Type contract)
        {
            Func<object> provider;
            if (!bindings.TryGetValue(contract, out provider))
            {
                throw new ZenjectException("Unable to resolve type '" + contract + "'");
            }
            return provider();
        }
    }

    public class ConcreteBinder<TContract>
    {
        private readonly DiContainer container;

        internal ConcreteBinder(DiContainer container)
        {
            this.container = container;
        }

        public void FromInstance(TContract instance)
        {
            container.SetBinding(typeof(TContract), () => instance);
        }

        public ScopeBinder To<TConcrete>() where TConcrete : TContract
        {
            return new ScopeBinder(container, typeof(TContract), typeof(TConcrete));
        }
    }

    public class ScopeBinder
    {
        private readonly DiContainer container;
        private readonly Type contract;
        private readonly Type concrete;

        internal ScopeBinder(DiContainer container, Type contract, Type concrete)
        {
            this.container = container;
            this.contract = contract;
            this.concrete = concrete;
        }

        // One instance of the concrete type, created (and injected) when first resolved.
        public void AsSingle()
        {
            object single = null;
            container.SetBinding(contract, () =>
            {
                if (single == null)
                {
                    single = Activator.CreateInstance(concrete, true);
                    container.Inject(single);
                }
                return single;
            });
        }
    }
}
