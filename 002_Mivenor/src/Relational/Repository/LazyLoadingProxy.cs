namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Holds the lock that forbids lazy loading while a method marked with ForbidLazyLoadingAspect runs.
    /// </summary>
    public class LazyLoadingProxy
    {
        public static bool LazyLoadingLocked { get; private set; }

        public static void LockLazyLoading()
        {
            LazyLoadingLocked = true;
        }

        public static void ReleaseLazyLoading()
        {
            LazyLoadingLocked = false;
        }
    }
}
