/*
 * Shape of a task callback: one state object in, nothing back.
 */
namespace Quavono.Framework.Threading
{
    public delegate void WorkCallback(object state);
}
