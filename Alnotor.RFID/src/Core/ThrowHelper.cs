namespace Alnotor.Core
{
    using System;

    public static class ThrowHelper
    {
        public static class ArgumentNull
        {
            public static void NotNull<T>(string name, T value) where T : class
            {
                if (value == null)
                {
                    throw new ArgumentNullException(name);
                }
            }
        }
    }
}
