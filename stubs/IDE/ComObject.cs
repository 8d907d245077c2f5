// Stands in for the Visual Studio IDE (written from this package's calls): the IDE's COM objects as
// the package sees them. A plain C# object marked [ComInterfaces] is handed out behind a proxy that
// casts to those interop interfaces and routes each call, by member name, to the object's public
// member of that name (a property getter get_X, an event accessor add_X, a method). A member the
// object lacks throws NotImplementedException naming it: the package has not been seen to call it.
// As with the IDE's single-threaded COM objects, a call from another thread runs on the UI thread.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace IdeHost
{
    /// <summary>The interop interfaces a plain object answers for.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class ComInterfacesAttribute : Attribute
    {
        public ComInterfacesAttribute(params Type[] interfaces)
        {
            Interfaces = interfaces;
        }

        public Type[] Interfaces { get; }
    }

    internal sealed class ComObject : RealProxy, IRemotingTypeInfo
    {
        private static readonly ConditionalWeakTable<object, object> Proxies = new ConditionalWeakTable<object, object>();

        private readonly object target;
        private readonly Type[] interfaces;

        private ComObject(object target, Type[] interfaces)
            : base(typeof(MarshalByRefObject))
        {
            this.target = target;
            this.interfaces = interfaces;
        }

        /// <summary>The proxy of a plain object (always the same one); other values pass as they are.</summary>
        public static object Wrap(object value)
        {
            if (value == null)
                return null;
            var attribute = (ComInterfacesAttribute)Attribute.GetCustomAttribute(value.GetType(), typeof(ComInterfacesAttribute));
            if (attribute == null)
                return value;
            return Proxies.GetValue(value, v => new ComObject(v, attribute.Interfaces).GetTransparentProxy());
        }

        public static T Wrap<T>(object value) => (T)Wrap(value);

        /// <summary>The IDE's main window: calls are run on the thread that made it.</summary>
        internal static System.Windows.Forms.Control Apartment { get; set; }

        /// <summary>The plain object behind one of these proxies; other values pass as they are.</summary>
        public static object Unwrap(object value)
        {
            if (value != null && RemotingServices.IsTransparentProxy(value) && RemotingServices.GetRealProxy(value) is ComObject com)
                return com.target;
            return value;
        }

        string IRemotingTypeInfo.TypeName
        {
            get => target.GetType().FullName;
            set => throw new NotSupportedException();
        }

        bool IRemotingTypeInfo.CanCastTo(Type fromType, object o) => interfaces.Any(fromType.IsAssignableFrom);

        public override IMessage Invoke(IMessage message)
        {
            System.Windows.Forms.Control apartment = Apartment;
            if (apartment != null && apartment.InvokeRequired)
                return (IMessage)apartment.Invoke(new Func<IMessage, IMessage>(Invoke), message);
            var call = (IMethodCallMessage)message;
            object[] args = call.Args.Select(Unwrap).ToArray();
            MethodInfo method = call.MethodBase.DeclaringType == typeof(object)
                ? (MethodInfo)call.MethodBase
                : target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == args.Length);
            if (method == null)
                return new ReturnMessage(new NotImplementedException(
                    $"{call.MethodBase.DeclaringType.FullName}.{call.MethodName} is not written in the IDE stand-in"), call);
            try
            {
                object result = method.Invoke(target, args);
                result = result is IEnumerator items ? new Enumerator(items) : Wrap(result);
                return new ReturnMessage(result, args.Select(Wrap).ToArray(), args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }

        /// <summary>Hands out the items of a plain collection as their proxies.</summary>
        private sealed class Enumerator : IEnumerator
        {
            private readonly IEnumerator items;

            public Enumerator(IEnumerator items)
            {
                this.items = items;
            }

            public object Current => Wrap(items.Current);

            public bool MoveNext() => items.MoveNext();

            public void Reset() => items.Reset();
        }
    }
}
