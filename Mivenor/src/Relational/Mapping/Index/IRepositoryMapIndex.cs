/*
 * Declares map lookup and CanSelect, CanInsert, CanUpdate and CanDelete checks per type, with
 * settable MapIndex and RepositoryName properties. Each check comes in a generic form and a
 * System.Type form, matching the Can flags on IBindingMap.
 */
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    public interface IRepositoryMapIndex
    {
        IMapIndex MapIndex { get; set; }
        string RepositoryName { get; set; }   
        IBindingMap GetMap<T>();
        IBindingMap GetMap(System.Type type);
        bool HasMap<T>();
        bool HasMap(System.Type type);
        bool CanDelete<T>();
        bool CanDelete(System.Type type);
        bool CanInsert<T>();
        bool CanInsert(System.Type type);
        bool CanSelect<T>();
        bool CanSelect(System.Type type);
        bool CanUpdate<T>();
        bool CanUpdate(System.Type type);
    }
}
