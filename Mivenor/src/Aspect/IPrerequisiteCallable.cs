/*
 * Declares a settable flag, PrerequisiteCallInProgress, that implementers expose for callers to
 * read and change.
 */
namespace Mivenor.Aspect
{
    
    public interface IPrerequisiteCallable
    {
        bool PrerequisiteCallInProgress { get; set; }
    }
    
}
