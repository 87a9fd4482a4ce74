/*
 * Tests MapIndexFactory, which builds one map index from the map files, scanned folder and fluent
 * map named in the MapConfiguration section. It stores that index in mapindex.cache under the
 * configured directory and hands out the same instance until reset. Reload clears the factory's
 * shared index and builds again, so whether a fact reads the cache or the sources depends on that
 * file. The last fact uses a separate application domain with NoMaps.config, because configuration
 * and statics are held per domain.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Mivenor.Logging;
using Mivenor.Relational.Common;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Xunit;

namespace Mivenor.Mapping.Tests
{
    /// <summary>
    /// One class, so the tests sharing the factory's static index and the cache file run one at a time.
    /// </summary>
    public class MapIndexFactoryTests
    {
        /// <summary>
        /// The cache path comes from the section's CacheDirectory, so the facts can delete, age or
        /// rewrite the file directly.
        /// </summary>
        private static readonly string CachePath = Path.Combine(
            ((MapConfigurationSection)ConfigurationManager.GetSection("MapConfiguration")).CacheDirectory, "mapindex.cache");

        private static IMapIndex Reload()
        {
            var factory = new MapIndexFactory();
            // ResetMapIndex drops the shared index, so CreateMapIndex builds again from the cache
            // or the sources.
            factory.ResetMapIndex();
            return factory.CreateMapIndex();
        }

        [Fact]
        public void LoadsTheMapFilesScannedFolderAndFluentMapNamedInConfiguration()
        {
            File.Delete(CachePath);
            var index = Reload();

            // A second factory returns the same instance, so the index is shared between
            // factories.
            Assert.Same(index, new MapIndexFactory().CreateMapIndex());
            Assert.True(index.HasBindingMap(typeof(Line), "Shop"));
            Assert.False(index.HasBindingMap(typeof(Line), "Other"));
            // Indexing with an unknown repository throws MapIndexException, whereas HasBindingMap
            // just returns false.
            Assert.Throws<MapIndexException>(() => index["Other", typeof(Line)]);
            var maps = new RepositoryMapIndex(index, "Shop");
            Assert.True(maps.HasMap<Order>() && maps.HasMap<Tag>());
            Assert.True(maps.CanSelect<Order>() && maps.CanInsert<Order>() && maps.CanUpdate<Order>());
            Assert.False(maps.CanDelete<Order>());
            Assert.False(maps.CanUpdate(typeof(Tag)));
            Assert.Equal("Tags", maps.GetMap<Tag>().GetRootName());

            var order = maps.GetMap(typeof(Order));
            Assert.Equal("Orders", order.GetRootName());
            // The key maps source column Orders.OrderId to target Order.Id, with the true argument
            // marking both as keys.
            var key = order.GetAssignmentsByTargetField("Id").Single();
            Assert.Equal(new AssignmentPoint(true, "Orders", "OrderId"), key.Source);
            Assert.Equal(new AssignmentPoint(true, "Order", "Id"), key.Target);
            Assert.True(order.GetAssignmentBySourceField("Orders", "CustomerId").Nullable);
            // Customers is joined as a child of Orders on CustomerId and cannot be inserted
            // through this map. CustomerName read from it is not persisted.
            var customers = order.GetChildSources("Orders").Single();
            Assert.Equal(new[] { "Customers", "Orders", "Customers" }, new[] { customers.SourceName, customers.Join.Subject, customers.Join.Relative });
            Assert.Equal("[Orders].[CustomerId] = [Customers].[CustomerId]", customers.Join.JoinCriteria.ToString());
            Assert.False(customers.CanInsert);
            Assert.False(order.GetAssignmentByTargetField("Customers", "CustomerName").Persistable);

            var lines = order.GetRelationshipForType<OneToManyRelationship>(typeof(Line));
            Assert.Equal("Lines", lines.RelativeProperty);
            // Constraints map the subject's Id to the relative's OrderId column.
            Assert.Equal("OrderId", lines.Constraints["Id"]);
            var tags = order.GetRelationshipForType<ManyToManyRelationship>(typeof(Tag));
            // Order and Tag are linked through the container OrderTag: OrderId pairs with
            // Order.Id, and TagId with Tag.Id.
            Assert.Equal("OrderTag", tags.Container.ContainerName);
            Assert.Equal(new[] { "OrderId", "Id", "TagId", "Id" }, new[] { tags.Container.SubjectPairs.Single().Source,
                tags.Container.SubjectPairs[0].Target, tags.Container.RelativePairs.Single().Source, tags.Container.RelativePairs[0].Target });
            // Asking for the wrong relationship kind gives null, not an exception.
            Assert.Null(order.GetRelationshipForType<OneToManyRelationship>(typeof(Tag)));
            // GetRelatives lists both relationships, Lines first and then Tags.
            Assert.Equal(new[] { "Lines", "Tags" }, QueryBuilderHelper.GetRelatives(maps, typeof(Order)).Select(r => r.RelativeProperty));
        }

        [Fact]
        public void CachesTheIndexUntilItExpires()
        {
            File.Delete(CachePath);
            // Building with no cache file present writes one.
            Reload();
            Assert.True(File.Exists(CachePath));

            // A cache holding only a marker map shows that the next load reads the file.
            var marker = new MapIndex();
            marker.AddBindingMap(new TagMap().GetMap());
            // Registers the Tag map a second time under repository 'Cached', a name only a load
            // from this file can supply.
            marker["Cached", typeof(Tag)] = marker["Shop", typeof(Tag)];
            using (var stream = new FileStream(CachePath, FileMode.Create)) new BinaryFormatter().Serialize(stream, marker);
            // The factory still holds the index built earlier, so the marker is not seen until
            // Reload resets it.
            Assert.False(new MapIndexFactory().CreateMapIndex().HasBindingMap(typeof(Tag), "Cached"));
            Assert.True(Reload().HasBindingMap(typeof(Tag), "Cached"));

            // 30 hours old with Expiration 24: rebuilt, and the new file counts as new.
            File.SetCreationTime(CachePath, DateTime.Now.AddHours(-30));
            File.SetLastWriteTime(CachePath, DateTime.Now.AddHours(-30));
            // Reload resets the shared index, so the age check runs on this call.
            var rebuilt = Reload();
            Assert.False(rebuilt.HasBindingMap(typeof(Tag), "Cached"));
            Assert.True(rebuilt.HasBindingMap(typeof(Order), "Shop"));
            Assert.True(DateTime.Now.Subtract(File.GetCreationTime(CachePath)).TotalHours < 1);

            // A truncated file, or one naming a method to run (a discriminator's), is rebuilt, not read.
            File.WriteAllBytes(CachePath, File.ReadAllBytes(CachePath).Take(100).ToArray());
            Assert.True(Reload().HasBindingMap(typeof(Order), "Shop"));
            // The marker still has its 'Cached' entry, now given a discriminator built from a
            // lambda before it is written again.
            marker["Cached", typeof(Tag)].Discriminator = new PredicateDiscriminator().RegisterType<Tag>(r => true);
            using (var stream = new FileStream(CachePath, FileMode.Create)) new BinaryFormatter().Serialize(stream, marker);
            Assert.False(Reload().HasBindingMap(typeof(Tag), "Cached"));
        }

        [Fact]
        public void ConfigurationWithoutMapsLogsAtLowSeverity()
        {
            // The new domain reads NoMaps.config as its configuration, so its factory finds no
            // maps while this domain's static index stays untouched.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NoMaps.config") };
            var domain = AppDomain.CreateDomain("NoMaps", null, setup);
            try
            {
                // NoMapsProbe derives from MarshalByRefObject, so the call runs inside the new
                // domain and only the string comes back.
                var probe = (NoMapsProbe)domain.CreateInstanceAndUnwrap(typeof(NoMapsProbe).Assembly.FullName, typeof(NoMapsProbe).FullName);
                Assert.Equal("Low " + typeof(MapIndexException).FullName + ": There were no maps loaded during MapIndex initialization.", probe.BuildFactory());
            }
            finally
            {
                // Unloading in finally discards that domain's statics and its registered handler,
                // even when the assertion fails.
                AppDomain.Unload(domain);
            }
        }

        public class NoMapsProbe : MarshalByRefObject
        {
            public string BuildFactory()
            {
                string logged = null;
                // The handler captures severity and text. Constructing the factory alone is
                // expected to log a Low entry saying no maps were loaded.
                LogManager.RegisterErrorHandler((machine, user, application, assembly, className, method, severity, text, message, parameters) => logged = severity + " " + text);
                new MapIndexFactory();
                return logged;
            }
        }
    }
}
