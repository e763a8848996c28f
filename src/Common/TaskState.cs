/*
 * Lists three task states in order: Waiting is zero, Anticipated one and Triggered two.
 */
namespace Common
{
    public enum TaskState { Waiting, Anticipated, Triggered }
}
