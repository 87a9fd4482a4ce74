// Stand-in for PostSharp Laos (namespaces PostSharp.Laos, PostSharp.Extensibility), which no registry serves.
// It carries only the members that Mivenor's aspects call; it weaves nothing. A weaver (or a test doing its part)
// calls ProvideAspects, then OnEntry/OnExit around the method.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PostSharp.Extensibility
{
    [Flags]
    public enum MulticastTargets
    {
        Class = 1,
        Method = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MulticastAttributeUsageAttribute : Attribute
    {
        public MulticastAttributeUsageAttribute(MulticastTargets validOn)
        {
            ValidOn = validOn;
        }

        public MulticastTargets ValidOn { get; private set; }
    }
}

namespace PostSharp.Laos
{
    public class MethodExecutionEventArgs : EventArgs
    {
        private readonly object[] _arguments;

        public MethodExecutionEventArgs(MethodBase method, object instance, object[] arguments)
        {
            Method = method;
            Instance = instance;
            _arguments = arguments;
        }

        public MethodBase Method { get; private set; }
        public object Instance { get; private set; }

        public object[] GetReadOnlyArgumentArray()
        {
            return _arguments;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public abstract class LaosAspect : Attribute
    {
    }

    public abstract class OnMethodBoundaryAspect : LaosAspect
    {
        public virtual void OnEntry(MethodExecutionEventArgs eventArgs)
        {
        }

        public virtual void OnExit(MethodExecutionEventArgs eventArgs)
        {
        }
    }

    public class LaosReflectionAspectCollection : List<KeyValuePair<object, LaosAspect>>
    {
        public void AddAspect(MethodInfo method, LaosAspect aspect)
        {
            Add(new KeyValuePair<object, LaosAspect>(method, aspect));
        }
    }

    public abstract class CompoundAspect : LaosAspect
    {
        public abstract void ProvideAspects(object element, LaosReflectionAspectCollection collection);
    }
}
