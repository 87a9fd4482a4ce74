namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Holds the lock that forbids lazy loading while a method marked with ForbidLazyLoadingAspect runs. The lock is
    /// kept per thread and counts nesting, so it holds until the outermost marked method exits.
    /// </summary>
    public class LazyLoadingProxy
    {
        [System.ThreadStatic]
        static int _lockCount;

        public static bool LazyLoadingLocked { get { return _lockCount > 0; } }

        public static void LockLazyLoading()
        {
            _lockCount++;
        }

        public static void ReleaseLazyLoading()
        {
            if (_lockCount > 0) _lockCount--;
        }
    }
}
