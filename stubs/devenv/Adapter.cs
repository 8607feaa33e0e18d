// The Visual Studio stand-in: one adapter through which a plain class answers any served EnvDTE
// or command bar interface. Each call goes by member name (a getter is get_X) to the class's public
// member of that name; a result that is not of the declared interface is handed on as that interface.
namespace DevEnv
{
	using System;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Messaging;
	using System.Runtime.Remoting.Proxies;

	public class Adapter : RealProxy, IRemotingTypeInfo
	{
		private object target;

		private Adapter(Type type, object target) : base(type)
		{
			this.target = target;
		}

		public static object Wrap(object target, Type type)
		{
			return new Adapter(type, target).GetTransparentProxy();
		}

		public static object Unwrap(object value)
		{
			Adapter adapter = (value != null && RemotingServices.IsTransparentProxy(value)) ? RemotingServices.GetRealProxy(value) as Adapter : null;
			return (adapter != null) ? adapter.target : value;
		}

		public string TypeName
		{
			get { return this.GetProxiedType().FullName; }
			set { }
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return true;
		}

		public override IMessage Invoke(IMessage message)
		{
			IMethodCallMessage call = (IMethodCallMessage)message;
			object[] args = call.Args.Select(Unwrap).ToArray();
			MethodInfo method = this.target.GetType().GetMethods().FirstOrDefault(
				m => m.Name == call.MethodName && m.GetParameters().Length == args.Length);
			if (method == null)
				return new ReturnMessage(new NotSupportedException("The Visual Studio stand-in has no " + this.target.GetType().Name + "." + call.MethodName), call);
			try
			{
				object result = method.Invoke(this.target, args);
				Type declared = ((MethodInfo)call.MethodBase).ReturnType;
				if (result != null && !declared.IsInstanceOfType(result))
					result = Wrap(result, declared);
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException e)
			{
				return new ReturnMessage(e.InnerException, call);
			}
		}
	}
}
