// Stand-in for Visual Studio's automation objects: a proxy of one of the envdte interfaces
// that answers the members its handler knows and throws for any other.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioHost
{
    public delegate object Answer(string member, object[] args);

    public class Automation : RealProxy, IRemotingTypeInfo
    {
        private readonly Answer answer;

        private Automation(Type type, Answer answer)
            : base(type)
        {
            this.answer = answer;
        }

        /// <summary>An object of interface T whose calls go to answer.</summary>
        public static T Make<T>(Answer answer)
        {
            return (T)new Automation(typeof(T), answer).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try
            {
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }

        // A COM object answers a cast to each interface it implements, as ToolBoxTab to ToolBoxTab2.
        public string TypeName
        {
            get { return GetProxiedType().FullName; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface;
        }

        public static Exception Unknown(string member)
        {
            return new NotImplementedException(member + " is not answered by this host.");
        }
    }
}
