// Stand-in plumbing for the Visual Studio stand-in, not Visual Studio's code. Visual Studio hands
// its objects to an add-in as COM interfaces with many members; here a plain object is handed out
// through a proxy as the interfaces it stands for, and each call goes to its member of the same name.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
    /// <summary>
    /// A plain object that stands for the given automation interfaces; it is handed out as Com.
    /// </summary>
    public abstract class Automation
    {
        private readonly Type[] myInterfaces;
        private object myCom;

        protected Automation(params Type[] interfaces)
        {
            myInterfaces = interfaces;
        }

        /// <summary>
        /// One proxy an object, so the add-in sees the same object each time it asks.
        /// </summary>
        public object Com
        {
            get
            {
                lock (myInterfaces)
                {
                    if (myCom == null)
                    {
                        myCom = new ComProxy(this).GetTransparentProxy();
                    }
                    return myCom;
                }
            }
        }

        public static object wrap(object value)
        {
            Automation automation = value as Automation;
            return automation == null ? value : automation.Com;
        }

        public static object unwrap(object value)
        {
            return RemotingServices.IsTransparentProxy(value)
                ? ((ComProxy) RemotingServices.GetRealProxy(value)).myTarget
                : value;
        }

        private class ComProxy : RealProxy, IRemotingTypeInfo
        {
            public readonly Automation myTarget;

            public ComProxy(Automation target) : base(target.myInterfaces[0])
            {
                myTarget = target;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type type, object proxy)
            {
                return myTarget.myInterfaces.Any(type.IsAssignableFrom);
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage) message;
                // Proxies that come back as arguments are unwrapped, so that Equals and the
                // members see the plain objects.
                object[] args = call.Args.Select(unwrap).ToArray();
                MethodInfo method = myTarget.GetType().GetMethods()
                    .FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == args.Length);
                if (method == null)
                {
                    return new ReturnMessage(new NotImplementedException(myTarget.GetType().Name + "." + call.MethodName), call);
                }
                try
                {
                    object result = method.Invoke(myTarget, args);
                    object[] outArgs = args.Select(wrap).ToArray();
                    return new ReturnMessage(wrap(result), outArgs, outArgs.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
            }
        }
    }
}
