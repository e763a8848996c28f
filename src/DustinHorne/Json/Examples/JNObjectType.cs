/*
 * Lists two object kinds for the examples: BaseClass is zero and SubClass is one.
 */
namespace DustinHorne.Json.Examples
{
    public enum JNObjectType
    {
        BaseClass,
        SubClass
    }
}
