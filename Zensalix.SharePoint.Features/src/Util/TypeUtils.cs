/*
 * Reflection and conversion helpers: converting values to nullable, enum or other target types,
 * finding a generic method by the shape of its parameters, reading public instance properties with
 * flags chosen by the type's assembly, and fetching custom attributes as typed results.
 * GetDefaultValue(Type) reaches its generic counterpart through GetGenericMethod, which matches
 * parameters through ParameterTypeProjection.
 */
namespace Zensalix.SharePoint.Features.Util
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.ComponentModel;

    public static class TypeUtils
    {
        /// <summary>
        /// Reduces each parameter type to its generic definition, so a List&lt;int&gt; parameter
        /// reads as List&lt;&gt;, letting callers match against open types.
        /// </summary>
        private static readonly Func<MethodInfo, IEnumerable<Type>> ParameterTypeProjection =
            method => method.GetParameters()
                                .Select(p => p.ParameterType.IsGenericType
                                                 ? p.ParameterType.GetGenericTypeDefinition()
                                                 : p.ParameterType);
        private static readonly BindingFlags PropertyFlags =
            BindingFlags.IgnoreCase |
            BindingFlags.Instance |
            BindingFlags.Public |
            BindingFlags.GetProperty;
        /// <summary>
        /// Same as PropertyFlags plus DeclaredOnly, so only properties declared on the proxy type
        /// itself are returned, not those of its base types.
        /// </summary>
        private static readonly BindingFlags ProxiedPropertyFlags =
            BindingFlags.IgnoreCase |
            BindingFlags.DeclaredOnly |
            BindingFlags.Instance |
            BindingFlags.Public |
            BindingFlags.GetProperty;

        public static object ChangeType(object value, Type conversionType)
        {
            if (conversionType == null)
            {
                throw new ArgumentNullException("conversionType");
            }
            // A null value for a nullable target returns null at once; otherwise the target
            // becomes the underlying type, so int? converts like int.
            if (conversionType.IsNullable())
            {
                if (value == null)
                {
                    return null;
                }
                conversionType = conversionType.GetNullableUnderlyingType();
            }
            // Enum targets go through the value's string form, so both "Red" and 2 (read as "2")
            // parse to a member value.
            if (conversionType.IsEnum)
                return Enum.Parse(conversionType, value.ToString());
            return Convert.ChangeType(value, conversionType);
        }

        public static bool IsNullable(this Type type)
        {
            return type.IsGenericType &&
                type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        public static Type GetNullableUnderlyingType(this Type type)
        {
            return new NullableConverter(type).UnderlyingType;
        }

        /// <summary>
        /// Only null, DBNull and the empty string count; a whitespace string or an empty collection
        /// returns false.
        /// </summary>
        public static bool IsNullOrEmpty(object o)
        {
            if (o == null) return true;
            if (o is string) return string.IsNullOrEmpty((string)o);
            if (o is DBNull) return true;
            return false;
        }

        public static MethodInfo GetGenericMethod(
            this Type type, string name, params Type[] parameterTypes)
        {
            // Matches public methods by name, by being generic and by parameter shapes in order;
            // no match gives null, and more than one makes SingleOrDefault throw.
            return
                type.GetMethods()
                    .Where(method => method.Name == name)
                    .Where(method => method.IsGenericMethod)
                    .Where(method => parameterTypes.SequenceEqual(
                       ParameterTypeProjection(method)))
                    .SingleOrDefault();
        }

        private static BindingFlags ResolveFlagsToUse(Type type)
        {
            // Is this type a Castle.DynamicProxy2 proxy
            if (type.Assembly.FullName.StartsWith("DynamicAssemblyProxyGen"))
            {
                return ProxiedPropertyFlags;
            }
            return PropertyFlags;
        }

        public static PropertyInfo[] GetAllPublicInstanceProperties(
            this Type type)
        {
            return type.GetProperties(ResolveFlagsToUse(type));
        }

        public static PropertyInfo GetPublicInstanceProperty(
            this Type type, string name)
        {
            return type.GetProperty(name, ResolveFlagsToUse(type));
        }

        private static object[] GetCustomAttributesInternal<T>(
            MemberInfo member, bool inherit)
        {
            return member.GetCustomAttributes(typeof(T), inherit);
        }

        public static T GetFirstCustomAttribute<T>(
            this MemberInfo member, bool inherit)
        {
            // Returns null when the member carries no attribute of type T.
            return (T)GetCustomAttributesInternal<T>(member, inherit).FirstOrDefault();
        }

        public static IEnumerable<T> GetCustomAttributes<T>(
            this MemberInfo member, bool inherit)
        {
            return GetCustomAttributesInternal<T>(member, inherit).Cast<T>();
        }

        public static object GetDefaultValue(this Type type)
        {
            // Type.EmptyTypes selects the parameterless generic overload below, which is closed
            // over the given type and invoked; value types come back boxed, such as 0 for int, and
            // reference types as null.
            return
                typeof(TypeUtils)
                    .GetGenericMethod("GetDefaultValue", Type.EmptyTypes)
                    .MakeGenericMethod(type)
                    .Invoke(null, null);
        }

        public static T GetDefaultValue<T>()
        {
            return default(T);
        }
    }
}
