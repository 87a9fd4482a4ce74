using System;

namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Holds the lock that forbids lazy loading while a method marked with ForbidLazyLoadingAspect runs. The lock is
    /// kept per thread and counts nesting, so an inner method's release leaves an outer method's lock in place.
    /// </summary>
    public class LazyLoadingProxy
    {
        [ThreadStatic]
        static int _lockCount;

        public static bool LazyLoadingLocked
        {
            get { return _lockCount > 0; }
        }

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
