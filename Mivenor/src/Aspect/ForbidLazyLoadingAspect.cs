/*
 * Locks lazy loading through LazyLoadingProxy when each targeted method is entered and releases it
 * when that method exits.
 */
using System;
using PostSharp.Extensibility;
using PostSharp.Laos;
using Mivenor.Relational.Repository;


namespace Mivenor.Aspect{
    [Serializable]
    [MulticastAttributeUsage(MulticastTargets.Method)]
    public class ForbidLazyLoadingAspect: OnMethodBoundaryAspect{
        public override void OnEntry(MethodExecutionEventArgs eventArgs) {
            LazyLoadingProxy.LockLazyLoading();
        }
        /// <summary>
        /// Releasing here pairs with the lock taken in OnEntry.
        /// </summary>
        public override void OnExit(MethodExecutionEventArgs eventArgs){
            LazyLoadingProxy.ReleaseLazyLoading();
        }

    }
}
