/*
 * Exercises the argument-check and lazy-loading aspects by hand: Provide plays the weaver, asking
 * the compound aspect placed on a method or class for the aspects it supplies, and the tests then
 * call OnEntry and OnExit directly with built MethodExecutionEventArgs. Greeter and Orders are
 * only targets, carrying the argument check on single methods or on a whole class. The
 * lazy-loading test relies on its order of calls, since entries nest and the lock is also read
 * from a second thread.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mivenor.Aspect;
using Mivenor.Relational.Repository;
using PostSharp.Laos;
using Xunit;

namespace Mivenor.Common.Tests
{
    public class AspectTests
    {
        public class Greeter
        {
            [ArgumentCheckAspect]
            public string Greet(string name, int times) { return name; }

            [ArgumentCheckAspect]
            public bool TryGreet(string name, out string greeting) { greeting = name; return true; }

            [ForbidLazyLoadingAspect]
            public void Report() { }
        }

        [ArgumentCheckAspect]
        public class Orders
        {
            public string Customer { get; set; }
            public void Save(object order, string note) { }
            static int Count(object filter) { return 0; }
            public override string ToString() { return Customer; }
        }

        // The weaver's part: the aspect placed on the element, and the aspects it provides.
        static LaosReflectionAspectCollection Provide(ICustomAttributeProvider element)
        {
            var collection = new LaosReflectionAspectCollection();
            // Single demands exactly one CompoundAspect declared on the element itself, inherit
            // being false; ProvideAspects fills the collection with element-to-aspect pairs.
            element.GetCustomAttributes(typeof(CompoundAspect), false).Cast<CompoundAspect>().Single().ProvideAspects(element, collection);
            return collection;
        }

        [Fact]
        public void ArgumentCheckAspectAddsANullCheckToTheMethodOrToEachMethodOfTheClass()
        {
            var greet = typeof(Greeter).GetMethod("Greet");
            var onMethod = Provide(greet);
            Assert.Same(greet, onMethod.Single().Key);
            Assert.IsType<ArgumentCheckAspect.NullArgCheck>(onMethod.Single().Value);

            var onClass = Provide(typeof(Orders));
            // The expected names show what a class-level check covers: the private static Count
            // and the overriding ToString, but not the Customer accessors or inherited Object
            // methods; a constructor key would also fail the MethodInfo cast.
            Assert.Equal(new[] { "Count", "Save", "ToString" }, onClass.Select(p => ((MethodInfo) p.Key).Name).OrderBy(n => n));
            Assert.All(onClass, p => Assert.IsType<ArgumentCheckAspect.NullArgCheck>(p.Value));
        }

        [Fact]
        public void NullArgCheckRejectsNullArgumentsNamingParameterTypeAndMethod()
        {
            var save = typeof(Orders).GetMethod("Save");
            var check = (OnMethodBoundaryAspect) Provide(typeof(Orders)).Single(p => p.Key == save).Value;

            var ex = Assert.Throws<ArgumentNullException>(() => check.OnEntry(new MethodExecutionEventArgs(save, new Orders(), new object[] { new object(), null })));
            Assert.Contains("note", ex.Message);
            Assert.DoesNotContain("order,", ex.Message);
            Assert.Contains(typeof(Orders).FullName + ".Save", ex.Message);

            // An empty string passes; only null is rejected.
            check.OnEntry(new MethodExecutionEventArgs(save, new Orders(), new object[] { new object(), "" }));
            var count = typeof(Orders).GetMethod("Count", BindingFlags.NonPublic | BindingFlags.Static);
            // Count is static, so the instance is null, and the message still names its declaring
            // type.
            var ex2 = Assert.Throws<ArgumentNullException>(() => check.OnEntry(new MethodExecutionEventArgs(count, null, new object[] { null })));
            Assert.Contains("filter", ex2.Message);
            Assert.Contains(typeof(Orders).FullName + ".Count", ex2.Message);

            var tryGreet = typeof(Greeter).GetMethod("TryGreet");
            var outCheck = (OnMethodBoundaryAspect) Provide(tryGreet).Single().Value;
            // A null in the out slot passes, and the message for a null name omits greeting, so
            // out parameters go unchecked.
            outCheck.OnEntry(new MethodExecutionEventArgs(tryGreet, new Greeter(), new object[] { "Ann", null }));
            var ex3 = Assert.Throws<ArgumentNullException>(() => outCheck.OnEntry(new MethodExecutionEventArgs(tryGreet, new Greeter(), new object[] { null, null })));
            Assert.DoesNotContain("greeting", ex3.Message);
        }

        [Fact]
        public void ForbidLazyLoadingAspectLocksLazyLoadingForTheCall()
        {
            var report = typeof(Greeter).GetMethod("Report");
            var aspect = (OnMethodBoundaryAspect) report.GetCustomAttributes(typeof(ForbidLazyLoadingAspect), false).Single();
            var args = new MethodExecutionEventArgs(report, new Greeter(), new object[0]);

            // Two entries and one exit leave the lock held, so entries are counted and only the
            // last exit releases it.
            aspect.OnEntry(args);
            aspect.OnEntry(args);
            aspect.OnExit(args);
            Assert.True(LazyLoadingProxy.LazyLoadingLocked);
            bool elsewhere = true;
            // A new thread reads false, so the lock is kept per thread.
            var other = new Thread(() => elsewhere = LazyLoadingProxy.LazyLoadingLocked);
            other.Start();
            other.Join();
            Assert.False(elsewhere);
            aspect.OnExit(args);
            Assert.False(LazyLoadingProxy.LazyLoadingLocked);
        }
    }
}
