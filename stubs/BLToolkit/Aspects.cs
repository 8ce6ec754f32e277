// Stand-in for BLToolkit.Aspects (BLToolkit is not served): the interceptor attribute and call
// information; TypeAccessor weaves the interceptor into the virtual members of the types carrying it.
using System;
using System.Reflection;

namespace BLToolkit.Aspects
{
    [Flags]
    public enum InterceptType { BeforeCall = 1, AfterCall = 2, OnCatch = 4, OnFinally = 8, All = BeforeCall | AfterCall | OnCatch | OnFinally }

    public enum InterceptResult { Continue, Return }

    public interface IInterceptor { void Intercept(InterceptCallInfo info); }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class InterceptorAttribute : Attribute
    {
        public InterceptorAttribute(Type interceptorType, InterceptType interceptType)
        {
            InterceptorType = interceptorType;
            InterceptType = interceptType;
        }

        public Type InterceptorType { get; private set; }

        public InterceptType InterceptType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class NoInterceptionAttribute : Attribute { }

    public class CallMethodInfo
    {
        public CallMethodInfo(MethodInfo methodInfo) { MethodInfo = methodInfo; }

        public MethodInfo MethodInfo { get; private set; }
    }

    public class InterceptCallInfo
    {
        public CallMethodInfo CallMethodInfo { get; set; }
        public object Object { get; set; }
        public object[] ParameterValues { get; set; }
        public Exception Exception { get; set; }
        public InterceptType InterceptType { get; set; }
        public InterceptResult InterceptResult { get; set; }
        public object ReturnValue { get; set; }
    }
}
