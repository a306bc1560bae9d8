// Part of the stand-in for Visual Studio's automation objects (EnvDTE): a transparent proxy that
// gives a plain host class (VsDte, VsProject…) the shape of an EnvDTE interface. Each call goes
// to the host class's member of the same name (properties as get_/set_ methods); a member the
// host does not have throws NotImplementedException.
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VsHost
{
	public class VsObject : RealProxy
	{
		readonly object target;

		VsObject(Type type, object target) : base(type)
		{
			this.target = target;
		}

		public static T Create<T>(object target)
		{
			return (T)new VsObject(typeof(T), target).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			MethodInfo method = target.GetType().GetMethod(call.MethodName, BindingFlags.Public | BindingFlags.Instance);
			if (method == null)
				return new ReturnMessage(new NotImplementedException(call.MethodBase.DeclaringType.Name + "." + call.MethodName), call);
			try {
				return new ReturnMessage(method.Invoke(target, call.Args), null, 0, call.LogicalCallContext, call);
			} catch (TargetInvocationException e) {
				return new ReturnMessage(e.InnerException, call);
			}
		}
	}
}
