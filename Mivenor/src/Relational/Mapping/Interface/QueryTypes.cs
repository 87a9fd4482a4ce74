/*
 * Lists the query kinds Select, Insert, Update, Persist and Delete.
 */
namespace Mivenor.Relational.Mapping.Interface
{
    public enum QueryTypes
    {
        Select,
        Insert,
        Update,
        Persist,
        Delete
    }
}
