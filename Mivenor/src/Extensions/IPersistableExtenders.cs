/*
 * Adds a GetNavigator extension that wraps a persistable and a repository map index in a new
 * NavigatingPersistable on each call.
 */
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Repository;
using Mivenor.Relational.Navigation;


namespace Mivenor.Extensions{
    public static class IPersistableExtenders{
        public static INavigatingPersistable GetNavigator(this IPersistable persistable, IRepositoryMapIndex repositoryMapIndex) {
            return new NavigatingPersistable(persistable,repositoryMapIndex);
        }
    }
}
