namespace Ixledex.CashRegister.Interfaces
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The object as T, or null when it is not one.
        /// </summary>
        public static T As<T>(this object o) where T : class
        {
            return o as T;
        }
    }
}
