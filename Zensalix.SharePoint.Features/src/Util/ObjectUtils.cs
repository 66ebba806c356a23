namespace Zensalix.SharePoint.Features.Util
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Two nulls are equal; otherwise obj1's Equals decides.
        /// </summary>
        public static bool NullSafeEquals<T>(T obj1, T obj2) where T : class
        {
            if (obj1 == null && obj2 == null) return true;
            if (obj1 == null || obj2 == null) return false;
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Two empty nullables are equal; one empty and one with a value are not.
        /// </summary>
        public static bool NullSafeEquals<T>(T? obj1, T? obj2) where T : struct
        {
            if (!obj1.HasValue && !obj2.HasValue) return true;
            if (!obj1.HasValue || !obj2.HasValue) return false;
            return obj1.Value.Equals(obj2.Value);
        }

        /// <summary>
        /// Null-safe, generic object comparison; when the tested value 
        /// is equal to one of the candidates, the method returns true.
        /// </summary>
        public static bool Is<T>(this T value, params T[] candidates)
        {
            if (candidates == null) return false;
            foreach (var candidate in candidates)
            {
                // The static object.Equals handles nulls on either side.
                if (Equals(value, candidate)) return true;
            }
            return false;
        }
    }
}
