using System;

namespace MixConfigurator.Classes
{
    public static class ArrayUtils
    {
        /// <summary>
        /// Index of the first element equal to value, -1 when there is none.
        /// </summary>
        public static int IndexOf<T>(T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }
    }
}
