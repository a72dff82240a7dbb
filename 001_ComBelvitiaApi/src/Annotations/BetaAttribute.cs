/*
 * Declares an attribute bound to the Java annotation named in its AnnotationAttribute; it has no
 * properties.
 */
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Annotations
{
    [global::Android.Runtime.AnnotationAttribute("com.belvitia.api.annotations.Beta")]
    public class BetaAttribute : global::System.Attribute
    {
        public BetaAttribute() : base()
        {
        }
    }
}
