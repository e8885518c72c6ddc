namespace Quavono.Framework.Collections
{
    /// <summary>
    /// An object kept by an ObjectPool: its place in the pool, and Free to reset it when returned.
    /// </summary>
    public interface IPoolableObject
    {
        int Index { get; }
        void Free();
    }
}
