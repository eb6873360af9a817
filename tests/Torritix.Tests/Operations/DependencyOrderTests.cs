using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// The install order of packages that depend on each other (UpdateOperation.GetDependencyUpdatesToInstall):
    /// a dependency with no dependency of its own goes first (order 0), then the packages that require it, one order
    /// further each step; BIOS packages and packages that need a reboot to continue are kept out (they install last
    /// or after the reboot).
    /// </summary>
    public class DependencyOrderTests
    {
        private static Dictionary<TorritixUpdatePackageInfo, int> Order(List<TorritixUpdatePackageInfo> packages)
        {
            var operation = OperationsTestKit.BareOperation("Torritix.Obviria.Update.Operations.GetPdkUpdates");
            return (Dictionary<TorritixUpdatePackageInfo, int>)OperationsTestKit.CallPrivate(operation, "GetDependencyUpdatesToInstall", packages);
        }

        [Fact]
        public void ChainIsOrderedFromTheRootDependency()
        {
            Guid rootId = Guid.NewGuid(), middleId = Guid.NewGuid(), topId = Guid.NewGuid();
            var root = OperationsTestKit.Package("ROOT", ComponentType.Driver, isDependency: true, id: rootId,
                dependencies: new UpdateDependency(new List<Guid>(), new List<Guid> { middleId }, new List<Guid>()));
            var middle = OperationsTestKit.Package("MIDDLE", ComponentType.Driver, hasDependency: true, isDependency: true, id: middleId,
                dependencies: new UpdateDependency(new List<Guid> { rootId }, new List<Guid> { topId }, new List<Guid>()));
            var top = OperationsTestKit.Package("TOP", ComponentType.Application, hasDependency: true, id: topId,
                dependencies: new UpdateDependency(new List<Guid> { middleId }, new List<Guid>(), new List<Guid>()));
            var bios = OperationsTestKit.Package("BIOS", ComponentType.Bios, isDependency: true);
            var unrelated = OperationsTestKit.Package("OTHER", ComponentType.Driver);

            var order = Order(new List<TorritixUpdatePackageInfo> { top, unrelated, bios, middle, root });

            Assert.Equal(new[] { "ROOT", "MIDDLE", "TOP" }, order.OrderBy(pair => pair.Value).Select(pair => pair.Key.ReleaseId).ToArray());
            Assert.Equal(new[] { 0, 1, 2 }, order.OrderBy(pair => pair.Value).Select(pair => pair.Value).ToArray());
            Assert.DoesNotContain(order.Keys, package => package.ReleaseId == "BIOS" || package.ReleaseId == "OTHER");
        }

        [Fact]
        public void PackageRequiringTwoDependenciesIsOrderedOnceAfterBoth()
        {
            Guid firstId = Guid.NewGuid(), secondId = Guid.NewGuid(), parentId = Guid.NewGuid();
            var first = OperationsTestKit.Package("FIRST", ComponentType.Driver, isDependency: true, id: firstId,
                dependencies: new UpdateDependency(new List<Guid>(), new List<Guid> { parentId }, new List<Guid>()));
            var second = OperationsTestKit.Package("SECOND", ComponentType.Driver, isDependency: true, id: secondId,
                dependencies: new UpdateDependency(new List<Guid>(), new List<Guid> { parentId }, new List<Guid>()));
            var parent = OperationsTestKit.Package("PARENT", ComponentType.Application, hasDependency: true, id: parentId,
                dependencies: new UpdateDependency(new List<Guid> { firstId, secondId }, new List<Guid>(), new List<Guid>()));

            var order = Order(new List<TorritixUpdatePackageInfo> { parent, first, second });

            Assert.Equal(new[] { "FIRST 0", "SECOND 0", "PARENT 1" },
                order.OrderBy(pair => pair.Value).ThenBy(pair => pair.Key.ReleaseId).Select(pair => pair.Key.ReleaseId + " " + pair.Value).ToArray());
        }

        [Fact]
        public void EmptyListGivesNoOrderAndNullIsRefused()
        {
            Assert.Empty(Order(new List<TorritixUpdatePackageInfo>()));
            Assert.Throws<ArgumentNullException>(() => Order(null));
        }
    }
}
