/*
 * Drives stock reservation and preallocation records from separately installed distribution
 * assemblies through reflection, so this project never references those assemblies at compile
 * time. TryLoad registers a process-wide assembly resolver and checks that both DLLs exist under
 * the assembly cache path. The private constructor then loads or reuses the assemblies, resolves
 * the coordinator and reserve stock line types, and creates one coordinator instance that the
 * bridge keeps until Dispose. ReduceAllocation and ReducePreallocations look up the members they
 * need by name on each call and make their writes inside a PersistentObjectTransaction. The
 * preallocation types are resolved lazily on first use and cached in instance fields.
 */
using System;
using System.Linq;
using System.Reflection;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.Accounting.Common;

namespace Draroro.Sage200
{
    public class ObbezoDistributionBridge : IDisposable
    {
        private const string ObbezoDistributionObjectsDllName = "Obbezo.Sage200.Distribution.Objects.dll";

        private const string ObbezoApiObjectsDllName = "Obbezo.API.Sage200.Objects.dll";

        private const string CoordinatorTypeName = "Obbezo.Sage200.Distribution.Coordinators.ReserveStockCoordinator";

        private const string ObbezoReserveStockLineTypeName = "Obbezo.API.Sage200.Objects.ObbezoReserveStockLine";

        private const string ObbezoPreallocationTypeName = "Obbezo.API.Sage200.Objects.ObbezoPreallocation";

        private const string ObbezoPreallocationsTypeName = "Obbezo.API.Sage200.Objects.ObbezoPreallocations";

        private readonly Assembly _distributionAssembly;

        private readonly Assembly _apiObjectsAssembly;

        private readonly Type _coordinatorType;

        private readonly Type _reserveStockLineType;

        private readonly object _coordinatorInstance;

        /// <summary>
        /// Static, so the AssemblyResolve handler is attached at most once per process however many
        /// bridges are loaded; nothing ever detaches it.
        /// </summary>
        private static bool _assemblyResolveHandlerAdded;

        /// <summary>
        /// Null until EnsurePreallocationTypesLoaded runs; it is assigned together with
        /// _preallocationsType.
        /// </summary>
        private Type _preallocationType;

        private Type _preallocationsType;

        /// <summary>
        /// Resolves both preallocation types on the first call; later calls return early once
        /// _preallocationType is non-null. Throws InvalidOperationException when either type is
        /// missing from the API objects assembly.
        /// </summary>
        private void EnsurePreallocationTypesLoaded()
        {
            if (_preallocationType != null)
            {
                return;
            }
            _preallocationType = _apiObjectsAssembly.GetType(ObbezoPreallocationTypeName);
            _preallocationsType = _apiObjectsAssembly.GetType(ObbezoPreallocationsTypeName);
            if (_preallocationType == null || _preallocationsType == null)
            {
                throw new InvalidOperationException("The loaded ObbeZoDistribution.Sage200 assemblies do not expose ObbezoPreallocation/ObbezoPreallocations. The installed ObbeZoDistribution version may be incompatible with aldalin job-bag import (requires 5.10 or later).");
            }
        }

        /// <summary>
        /// Reduces one or more open preallocation records by the requested quantity. Fully reduced
        /// records are deleted.
        /// </summary>
        public ReducePreallocationResult ReducePreallocations(
            System.Collections.Generic.IEnumerable<DbKey> preallocationIds,
            decimal quantity)
        {
            if (preallocationIds == null)
            {
                throw new ArgumentNullException(nameof(preallocationIds));
            }
            if (quantity <= 0m)
            {
                throw new ArgumentOutOfRangeException(nameof(quantity));
            }
            EnsurePreallocationTypesLoaded();
            // These members are looked up on every call; First throws InvalidOperationException if
            // no parameterless Save or Delete exists.
            var findByKey = _preallocationType.GetMethod("FindByKey", new[] { typeof(DbKey) });
            var quantityProperty = _preallocationType.GetProperty("QuantityPreallocated");
            var saveMethod = _preallocationType.GetMethods().First(m => m.Name == "Save" && m.GetParameters().Length == 0);
            var deleteMethod = _preallocationType.GetMethods().First(m => m.Name == "Delete" && m.GetParameters().Length == 0);

            // outstanding counts down as records absorb the quantity. For example, 10 requested
            // over records holding 4 and 8: the first drops to 0 and is deleted, the second drops
            // to 2 and is saved, and outstanding ends at 0.
            decimal outstanding = quantity;
            int rowsReduced = 0;
            int rowsDeleted = 0;

            // All saves and deletes share one transaction, committed once after the loop; an
            // exception before Commit leaves the using block without committing.
            using (var transaction = new PersistentObjectTransaction())
            {
                foreach (var id in preallocationIds)
                {
                    // Stops consuming ids once the quantity is fully applied, so the remaining ids
                    // are never loaded.
                    if (outstanding <= 0m)
                    {
                        break;
                    }
                    var preallocation = Activator.CreateInstance(_preallocationType);
                    findByKey.Invoke(preallocation, new object[] { id });
                    decimal available = (decimal)quantityProperty.GetValue(preallocation);
                    // Records with nothing left are skipped and are not counted as reduced or
                    // deleted.
                    if (available <= 0m)
                    {
                        continue;
                    }
                    decimal reduction = Math.Min(available, outstanding);
                    quantityProperty.SetValue(preallocation, available - reduction);
                    // A record reduced exactly to zero is deleted rather than saved with a zero
                    // quantity.
                    if (available - reduction == 0m)
                    {
                        deleteMethod.Invoke(preallocation, null);
                        rowsDeleted++;
                    }
                    else
                    {
                        saveMethod.Invoke(preallocation, null);
                        rowsReduced++;
                    }
                    outstanding -= reduction;
                }
                transaction.Commit();
            }

            // When the ids run out first, Outstanding stays positive. For example, 10 requested
            // over a single record of 4 gives Applied 4, Outstanding 6 and Success false.
            return new ReducePreallocationResult
            {
                Requested = quantity,
                Applied = quantity - outstanding,
                Outstanding = outstanding,
                RowsReduced = rowsReduced,
                RowsDeleted = rowsDeleted
            };
        }

        public class ReducePreallocationResult
        {
            public decimal Requested { get; set; }

            public decimal Applied { get; set; }

            public decimal Outstanding { get; set; }

            public int RowsReduced { get; set; }

            public int RowsDeleted { get; set; }

            /// <summary>
            /// True only when the whole requested quantity was applied.
            /// </summary>
            public bool Success { get { return Outstanding == 0m; } }
        }

        /// <summary>
        /// Returns null with a message in error instead of throwing, either when a DLL is missing
        /// from the assembly cache path or when the constructor throws, whose exception message
        /// becomes error. On success error stays null.
        /// </summary>
        public static ObbezoDistributionBridge TryLoad(out string error)
        {
            error = null;

            if (!_assemblyResolveHandlerAdded)
            {
                // Matches a requested assembly by simple name against assemblies already in the
                // domain, ignoring version, so references between the loaded assemblies bind to
                // the copies already in memory.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    var name = new AssemblyName(args.Name);
                    return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
                };
                _assemblyResolveHandlerAdded = true;
            }

            string distributionPath = Utils.GetAssemblyCachePath(ObbezoDistributionObjectsDllName);
            string apiObjectsPath = Utils.GetAssemblyCachePath(ObbezoApiObjectsDllName);
            if (!System.IO.File.Exists(distributionPath))
            {
                error = "ObbeZoDistribution.Sage200 is not installed. File not found: " + distributionPath;
                return null;
            }
            if (!System.IO.File.Exists(apiObjectsPath)) { error = "ObbeZoDistribution.Sage200 is not installed. File not found: " + apiObjectsPath; return null; }

            try
            {
                return new ObbezoDistributionBridge(distributionPath, apiObjectsPath);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        private ObbezoDistributionBridge(string distributionPath, string apiObjectsPath)
        {
            // Reuses an assembly already loaded under the same simple name and only falls back to
            // LoadFrom on the cached path, so the same types are not loaded a second time.
            _distributionAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Obbezo.Sage200.Distribution.Objects") ?? Assembly.LoadFrom(distributionPath);
            _apiObjectsAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Obbezo.API.Sage200.Objects") ?? Assembly.LoadFrom(apiObjectsPath);
            _coordinatorType = _distributionAssembly.GetType(CoordinatorTypeName);
            if (_coordinatorType == null)
            {
                throw new InvalidOperationException("ObbeZoDistribution.Sage200 is installed but does not expose the reserve stock coordinator at runtime.");
            }
            _reserveStockLineType = _apiObjectsAssembly.GetType(ObbezoReserveStockLineTypeName);
            if (_reserveStockLineType == null)
            {
                throw new InvalidOperationException("The loaded ObbeZoDistribution.Sage200 assemblies do not expose ObbezoReserveStockLine.");
            }
            // Created once per bridge and reused by every ReduceAllocation call.
            _coordinatorInstance = Activator.CreateInstance(_coordinatorType);
        }

        /// <summary>
        /// Reduces the allocation of a ObbezoReserveStockLine by the given quantity within a single
        /// Sage transaction owned by this bridge.
        /// </summary>
        public ReduceAllocationResult ReduceAllocation(DbKey obbezoReserveStockLineId, decimal quantity, bool updateStatus)
        {
            // Fills a fresh reserve stock line instance from the database through its own
            // FindByKey method.
            object reserveStockLine = Activator.CreateInstance(_reserveStockLineType);
            var findByKey = _reserveStockLineType.GetMethod("FindByKey", new[] { typeof(DbKey) });
            findByKey.Invoke(reserveStockLine, new object[] { obbezoReserveStockLineId });

            var reduceMethod = _coordinatorType.GetMethod("ReduceAllocation");
            if (reduceMethod == null)
            {
                throw new InvalidOperationException("The ObbeZoDistribution coordinator does not expose ReduceAllocation.");
            }

            // Allocated is lowered on the in-memory line before the transaction opens and before
            // ReleaseStock and the coordinator run. For example, Allocated 12 with quantity 5
            // leaves 7.
            decimal allocated = (decimal)_reserveStockLineType.GetProperty("Allocated").GetValue(reserveStockLine);
            _reserveStockLineType.GetProperty("Allocated").SetValue(reserveStockLine, allocated - quantity);

            object result = null;
            using (var transaction = new Sage.ObjectStore.PersistentObjectTransaction())
            {
                // ReleaseStock runs inside the transaction before the coordinator's
                // ReduceAllocation, which receives the line, quantity and updateStatus. The
                // transaction commits only if neither call throws.
                var releaseMethod = _reserveStockLineType.GetMethods().First(m => m.Name == "ReleaseStock" && m.GetParameters().Length == 0);
                releaseMethod.Invoke(reserveStockLine, null);

                result = reduceMethod.Invoke(_coordinatorInstance, new[] { reserveStockLine, quantity, updateStatus });
                transaction.Commit();
            }

            // A null coordinator result is reported as failure; otherwise Success is read by name
            // from whatever type the coordinator returned.
            if (result == null)
            {
                return new ReduceAllocationResult { Success = false };
            }

            Type resultType = result.GetType();
            return new ReduceAllocationResult
            {
                Success = (bool)resultType.GetProperty("Success").GetValue(result)
            };
        }

        /// <summary>
        /// Disposes the coordinator only if it implements IDisposable; the loaded assemblies stay
        /// in the domain.
        /// </summary>
        public void Dispose()
        {
            (_coordinatorInstance as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Carries only the Success flag read from the coordinator's result.
    /// </summary>
    public class ReduceAllocationResult
    {
        public bool Success { get; set; }
    }
}
