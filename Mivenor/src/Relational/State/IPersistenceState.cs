namespace Mivenor.Relational.State
{
    /// <summary>
    /// Whether an object still has to be inserted or updated, and what of it is already stored.
    /// </summary>
    public interface IPersistenceState
    {
        /// <summary>
        /// True until a row of the object has been loaded or stored.
        /// </summary>
        bool IsNew { get; }
        bool IsDirty { get; }
        void ClearDirtyState();
        /// <summary>
        /// Records that the named source (table) holds a row of the object.
        /// </summary>
        void MarkSourcePersisted(string sourceName);
        /// <summary>
        /// Records that the named target field is a key of the object.
        /// </summary>
        void MarkKey(string field);
    }
}
