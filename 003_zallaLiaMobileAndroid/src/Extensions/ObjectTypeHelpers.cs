using Java.Lang;

namespace zallaLia.Mobile.Android.Extensions
{
    /// <summary>
    /// Takes care of boxing and unboxing objects that can't be passed in Bundle or Intent objects
    /// </summary>    
    public class JavaObjectWrapper<T> : Object
    {
        /// <summary>
        /// Holds a managed value so it can travel where only a Java object is accepted.
        /// </summary>
        public T Obj { get; set; }
    }

    /// <summary>
    /// Provides extensions for Java objects
    /// </summary>
    public static class ObjectTypeHelper
    {
        /// <summary>
        /// Casts this java object to the generic Java class type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <returns>The Java object converted to the given generic Java class type.</returns>
        public static T Cast<T>(this Object obj) where T : class
        {
            // Finds the property by name, so it works for any wrapper type argument; returns null
            // when there is no Obj property or the value is not a T.
            var propInfo = obj.GetType().GetProperty("Obj");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }
    }
}
