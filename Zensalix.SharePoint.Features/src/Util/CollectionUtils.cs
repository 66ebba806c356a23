/*
 * Sorts collections by the values of named properties read through reflection, using each later
 * name only to break a tie on the earlier ones. The Sort extension passes a property comparer to
 * ArrayList.Sort or List<T>.Sort, and both comparers call the static Compare. ArrayList and
 * List<T> are sorted in place, but any other enumerable is copied, so callers must use the
 * returned collection.
 */
namespace Zensalix.SharePoint.Features.Util
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class CollectionUtils
    {
        /// <summary>
        /// Reverse negates every comparison result, so the whole key order is flipped, not only the
        /// first property.
        /// </summary>
        public class PropertyComparer<T> : IComparer<T>
        {
            public string[] PropertyNames { get; private set; }
            public bool Reverse { get; private set; }

            public PropertyComparer(bool reverse, params string[] propertyNames)
            {
                Reverse = reverse;
                PropertyNames = propertyNames;
            }

            public virtual int Compare(T x, T y)
            {
                int result = CollectionUtils.Compare(x, y, PropertyNames);
                return Reverse ? -result : result;
            }
        }

        /// <summary>
        /// The inherited public Compare(object, object) satisfies IComparer, which lets
        /// ArrayList.Sort accept this type.
        /// </summary>
        public class PropertyComparer : PropertyComparer<object>, IComparer
        {
            public PropertyComparer(bool reverse, params string[] propertyNames)
                : base(reverse, propertyNames) { }
        }

        /// <summary>
        /// Recurses over the names: for ("LastName", "FirstName"), two objects with equal LastName
        /// values are compared again on FirstName alone, and an empty name list yields 0. The
        /// property is looked up on o1's runtime type and read from both objects.
        /// </summary>
        public static int Compare(object o1, object o2, params string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0) return 0;

            string propertyName = propertyNames[0];
            string[] tail = new string[propertyNames.Length - 1];
            for (int i = 1; i < propertyNames.Length; i++)
            {
                tail[i - 1] = propertyNames[i];
            }

            PropertyInfo prop = o1.GetType().GetProperty(propertyName);

            // A value whose type is not IComparable becomes null here, so it ranks like a null
            // value.
            IComparable value1 = prop.GetValue(o1, null) as IComparable,
                        value2 = prop.GetValue(o2, null) as IComparable;

            int primaryResult = Compare(value1, value2);
            if (primaryResult != 0) return primaryResult;

            return Compare(o1, o2, tail);
        }

        /// <summary>
        /// Nulls sort first and two nulls are equal; the reference check skips CompareTo when both
        /// are the same instance.
        /// </summary>
        public static int Compare(IComparable value1, IComparable value2)
        {
            if (value1 == null && value2 == null) return 0;
            if (value1 == null) return -1;
            if (value2 == null) return 1;
            if (value1 == value2) return 0;
            return value1.CompareTo(value2);
        }

        /// <summary>
        /// Sorts an IEnumerable<typeparamref name="T"/> collection, using the specified properties.
        /// </summary>
        public static IEnumerable Sort(
            this IEnumerable collection, bool reverse, params string[] propertyNames)
        {
            if (collection is ArrayList)
            {
                ArrayListSort((ArrayList)collection, reverse, propertyNames);
                return collection;
            }

            Type type = collection.GetType();
            // List<T> is matched by its open definition, and GenericSort is closed over T so the
            // typed comparer fits List<T>.Sort.
            if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(List<>)))
            {
                Type childType = type.GetGenericArguments()[0];
                MethodInfo method = typeof(CollectionUtils).GetMethod("GenericSort", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(childType);
                method.Invoke(null, new object[] { collection, reverse, propertyNames });
                return collection;
            }

            // ArrayList of List<T>.Sort is not available; copy data to a List<object> and return it
            List<object> temp = collection.Cast<object>().ToList();
            GenericSort(temp, reverse, propertyNames);
            return temp;
        }

        private static void ArrayListSort(
            ArrayList collection, bool reverse, params string[] propertyNames)
        {
            collection.Sort(new PropertyComparer(reverse, propertyNames));
        }

        private static void GenericSort<T>(List<T> collection, bool reverse, params string[] propertyNames)
        {
            collection.Sort(new PropertyComparer<T>(reverse, propertyNames));
        }
    }
}
