// Stand-in for BLToolkit.Reflection (BLToolkit is not served). Abstract types and types carrying
// [Interceptor] are built as Castle DynamicProxy class proxies: abstract properties get storage
// (tracked by EditableObject), and [Interceptor] types have their virtual members woven.
using System;
using System.Linq;
using System.Reflection;
using BLToolkit.Aspects;
using BLToolkit.EditableObjects;
using Castle.DynamicProxy;

namespace BLToolkit.Reflection
{
    public class InitContext
    {
        public object[] Parameters { get; set; }
        public bool IsDestination { get; set; }
    }

    public static class TypeHelper
    {
        public static Attribute GetFirstAttribute(Type type, Type attributeType)
        {
            return Attribute.GetCustomAttributes(type, attributeType, true).FirstOrDefault();
        }
    }

    public static class TypeAccessor<T>
    {
        public static T CreateInstanceEx() { return (T)TypeAccessor.CreateInstanceEx(typeof(T), null); }
    }

    public static class TypeAccessor
    {
        private static readonly ProxyGenerator s_generator = new ProxyGenerator();
        private static readonly ProxyGenerationOptions s_options = new ProxyGenerationOptions(new Hook());

        public static object CreateInstanceEx(Type type, InitContext context)
        {
            bool takesContext = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType == typeof(InitContext));
            object[] arguments = takesContext ? new object[] { context ?? new InitContext() } : new object[0];
            var aspect = (InterceptorAttribute)TypeHelper.GetFirstAttribute(type, typeof(InterceptorAttribute));

            if (!type.IsAbstract && aspect == null)
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);

            var interceptors = aspect == null
                ? new Castle.DynamicProxy.IInterceptor[] { new StorageInterceptor() }
                : new Castle.DynamicProxy.IInterceptor[] { new AspectInterceptor(aspect), new StorageInterceptor() };
            try
            {
                return s_generator.CreateClassProxy(type, s_options, arguments, interceptors);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>The type a proxy was built from, or the type itself.</summary>
        public static Type GetUnderlyingType(Type type)
        {
            return typeof(IProxyTargetAccessor).IsAssignableFrom(type) ? type.BaseType : type;
        }

        internal static object GetDefaultValue(Type type)
        {
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }

        /// <summary>Writes the storage of an abstract property that has no setter.</summary>
        internal static bool SetStoredValue(object obj, PropertyInfo property, object value)
        {
            var accessor = obj as IProxyTargetAccessor;
            var storage = accessor == null ? null : accessor.GetInterceptors().OfType<StorageInterceptor>().FirstOrDefault();
            if (storage == null)
                return false;
            storage.Set(obj, property.Name, property.PropertyType, value);
            return true;
        }

        internal static PropertyInfo GetProperty(MethodInfo accessor)
        {
            return accessor.IsSpecialName
                ? accessor.DeclaringType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(p => p.GetGetMethod(true) == accessor || p.GetSetMethod(true) == accessor)
                : null;
        }

        internal static bool IsWoven(MethodInfo method)
        {
            if (method.GetBaseDefinition().DeclaringType == typeof(object) || method.IsDefined(typeof(NoInterceptionAttribute), true))
                return false;
            PropertyInfo property = GetProperty(method);
            return property == null || !Attribute.IsDefined(property, typeof(NoInterceptionAttribute), true);
        }

        [Serializable]
        private sealed class Hook : IProxyGenerationHook
        {
            public bool ShouldInterceptMethod(Type type, MethodInfo methodInfo)
            {
                return methodInfo.IsAbstract || (TypeHelper.GetFirstAttribute(type, typeof(InterceptorAttribute)) != null && IsWoven(methodInfo));
            }

            public void NonProxyableMemberNotification(Type type, MemberInfo memberInfo) { }

            public void MethodsInspected() { }

            public override bool Equals(object obj) { return obj is Hook; }

            public override int GetHashCode() { return typeof(Hook).GetHashCode(); }
        }

        /// <summary>Keeps the values of abstract properties; an EditableObject keeps them itself.</summary>
        [Serializable]
        private sealed class StorageInterceptor : Castle.DynamicProxy.IInterceptor
        {
            private readonly System.Collections.Generic.Dictionary<string, object> m_values = new System.Collections.Generic.Dictionary<string, object>();

            public void Intercept(IInvocation invocation)
            {
                MethodInfo method = invocation.Method;
                if (!method.IsAbstract)
                {
                    invocation.Proceed();
                    return;
                }
                PropertyInfo property = GetProperty(method);
                if (property == null)
                    throw new NotSupportedException(string.Format("{0}.{1} is abstract and not a property accessor.", method.DeclaringType.Name, method.Name));
                else if (method.ReturnType == typeof(void))
                    Set(invocation.Proxy, property.Name, property.PropertyType, invocation.Arguments[0]);
                else
                    invocation.ReturnValue = Get(invocation.Proxy, property.Name, property.PropertyType);
            }

            private object Get(object proxy, string name, Type type)
            {
                var editable = proxy as EditableObject;
                if (editable != null)
                    return editable.GetMemberValue(name, type);
                return m_values.TryGetValue(name, out object value) ? value : GetDefaultValue(type);
            }

            internal void Set(object proxy, string name, Type type, object value)
            {
                var editable = proxy as EditableObject;
                if (editable != null)
                    editable.SetMemberValue(name, type, value);
                else
                    m_values[name] = value;
            }
        }

        /// <summary>Calls the [Interceptor] before, after, on catch and in finally of a woven member.</summary>
        [Serializable]
        private sealed class AspectInterceptor : Castle.DynamicProxy.IInterceptor
        {
            private readonly InterceptType m_types;
            private readonly Aspects.IInterceptor m_interceptor;

            public AspectInterceptor(InterceptorAttribute attribute)
            {
                m_types = attribute.InterceptType;
                m_interceptor = (Aspects.IInterceptor)Activator.CreateInstance(attribute.InterceptorType, true);
            }

            public void Intercept(IInvocation invocation)
            {
                if (!IsWoven(invocation.Method))
                {
                    invocation.Proceed();
                    return;
                }
                var info = new InterceptCallInfo
                {
                    CallMethodInfo = new CallMethodInfo(invocation.Method),
                    Object = invocation.Proxy,
                    ParameterValues = invocation.Arguments
                };
                try
                {
                    Call(info, InterceptType.BeforeCall);
                    invocation.Proceed();
                    Call(info, InterceptType.AfterCall);
                }
                catch (Exception e)
                {
                    if ((m_types & InterceptType.OnCatch) == 0)
                        throw;
                    info.Exception = e;
                    Call(info, InterceptType.OnCatch);
                    if (info.InterceptResult != InterceptResult.Return)
                        throw;
                    info.ReturnValue = GetDefaultValue(invocation.Method.ReturnType);
                }
                finally
                {
                    Call(info, InterceptType.OnFinally);
                    if (info.InterceptResult == InterceptResult.Return)
                        invocation.ReturnValue = info.ReturnValue;
                }
            }

            private void Call(InterceptCallInfo info, InterceptType type)
            {
                if ((m_types & type) == 0)
                    return;
                info.InterceptType = type;
                m_interceptor.Intercept(info);
            }
        }
    }

    public class MemberAccessor
    {
        private readonly PropertyInfo m_property;

        internal MemberAccessor(PropertyInfo property) { m_property = property; }

        public Type Type { get { return m_property.PropertyType; } }

        public object GetValue(object obj) { return m_property.GetValue(obj, null); }

        public void SetValue(object obj, object value)
        {
            if (m_property.GetSetMethod(true) != null)
                m_property.SetValue(obj, value, null);
            else
                TypeAccessor.SetStoredValue(obj, m_property, value);
        }
    }
}
