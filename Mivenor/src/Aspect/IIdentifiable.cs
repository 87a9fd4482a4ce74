/*
 * Declares a read-only Guid property, InstanceId, for implementing types.
 */
using System;

namespace Mivenor.Aspect
{
  
    public interface IIdentifiable
    {
        Guid InstanceId
        {
            get;
        }
    }
   
}
