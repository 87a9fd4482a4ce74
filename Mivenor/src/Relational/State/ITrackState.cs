namespace Mivenor.Relational.State
{
    /// <summary>
    /// Implemented by domain objects that track their own changes; writes made while
    /// Deserializing is set do not mark the object dirty.
    /// </summary>
    public interface ITrackState
    {
        bool Deserializing { get; set; }
        IPersistenceState InstanceState { get; }
    }
}
