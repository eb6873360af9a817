/*
 * Keeps a list of interrupted operations as one JSON string in
 * ServiceCfg.UpdateScheduler.InterruptedOperations, so that they can be resumed later. Every
 * method reads the list afresh through InterruptedOperationsList, changes that copy, and writes
 * the whole list back as JSON. All reads and writes go through one static lock; the property takes
 * the same lock again inside the methods, which works because C# locks are re-entrant. Adding an
 * operation type that is already stored updates the stored entry instead of adding a second one.
 * The static IsSafeToStart flag turns false when a removal fails, and the resume queries then
 * report nothing.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.InterruptOperations
{
    /// <summary>
    /// The InterruptedOperations is responsible for adding, updating and removing the interrupted operations in the service configuration.
    /// </summary>
    public class InterruptedOperations
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InterruptedOperations));
        /// <summary>
        /// The JSON text of an empty list, used to spot an emptied list so it can be stored as an
        /// empty string instead.
        /// </summary>
        private readonly string EmptyList = "[]";

        /// <summary>
        /// Static, so every instance shares one lock around the one shared configuration value.
        /// </summary>
        private static readonly object _interruptedOperationLock = new object();
        /// <summary>
        /// The result of checking all the InterruptedOperations
        /// </summary>
        public static bool IsSafeToStart { get; private set; } = true;

        /// <summary>
        /// Each read deserializes a new list, so changes to it persist only when they are
        /// serialized back to the configuration. A null or empty value reads as an empty list, and
        /// any failure is logged and rethrown.
        /// </summary>
        private static List<InterruptedOperationsInfo> InterruptedOperationsList
        {
            get
            {
                try
                {
                    lock (_interruptedOperationLock)
                    {
                        ConfigValue<string> operationCfgValue = ServiceCfg.UpdateScheduler.InterruptedOperations;
                        if (String.IsNullOrEmpty(operationCfgValue))
                        {
                            return new List<InterruptedOperationsInfo>();
                        }
                        return JsonConvert.DeserializeObject<List<InterruptedOperationsInfo>>(operationCfgValue);
                    }
                }
                catch (Exception ex)
                {

                    _Logger.Error(ex.ToString(), ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Get the first interrupted operation that need to be finished.
        /// This method also checks IsSafeToStart
        /// </summary>
        public InterruptedOperationsInfo GetFirstInterruptedOperation()
        {
            lock (_interruptedOperationLock)
            {
                // When the flag is false or the list is empty, the method returns a placeholder
                // with Operation NoOperation instead of null, so callers can test the Operation
                // field.
                if (IsSafeToStart && InterruptedOperationsList.Count > 0)
                {
                    return InterruptedOperationsList.FirstOrDefault();
                }
                return new InterruptedOperationsInfo { Operation = InterruptedOperationsTypes.NoOperation };
            }
        }

        /// <summary>
        /// Add interrupted operation to the InterruptedOperations
        /// </summary>
        public bool AddInterruptedOperation(InterruptedOperationsTypes interruptedOperation, InterruptionTypes interruptionType, List<TorritixUpdatePackageInfo> interruptedUpdates = null, String catalogSource = null,
            ApplicationInfo applicationInfo = null, SuspendedRequestType? suspendedRequestType = null)
        {
            // For an operation that is already stored, only the interruption type changes, plus
            // the updates list and catalog source when given; applicationInfo and
            // suspendedRequestType are ignored. Returning false tells the caller that nothing was
            // added.
            if (CheckIfOperationIsInterrupted(interruptedOperation))
            {
                if (interruptedUpdates == null)
                {
                    UpdateInterruptionType(interruptedOperation, interruptionType);
                }
                else if (!string.IsNullOrEmpty(catalogSource))
                {
                    UpdateInterruptionType(interruptedOperation, interruptionType, interruptedUpdates, catalogSource);
                }
                else
                {
                    // The empty string is treated like null by UpdateInterruptionType, so the
                    // stored catalog source is kept.
                    UpdateInterruptionType(interruptedOperation, interruptionType, interruptedUpdates, string.Empty);
                }
                return false;
            }

            lock (_interruptedOperationLock)
            {
                try
                {
                    // Appends to the freshly read copy, then serializes the whole list back,
                    // replacing the stored value.
                    List<InterruptedOperationsInfo> interruptedOperations = InterruptedOperationsList;
                    interruptedOperations.Add(new InterruptedOperationsInfo
                    {
                        Operation = interruptedOperation,
                        Type = interruptionType,
                        InterruptedUpdates = interruptedUpdates,
                        CatalogSource = catalogSource,
                        ApplicationInfo = applicationInfo,
                        SuspendedRequestType = suspendedRequestType
                    });
                    ServiceCfg.UpdateScheduler.InterruptedOperations = JsonConvert.SerializeObject(interruptedOperations);
                    _Logger.Info($"Adding Operation: {interruptedOperation}, Type: {interruptionType} to InterruptedOperations list. It will be removed once the operation is successfully completed");
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex.ToString(), ex);
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Check if the operation is found in registry
        /// </summary>
        public bool CheckIfOperationIsInterrupted(InterruptedOperationsTypes interruptedOperation)
        {
            lock (_interruptedOperationLock)
            {
                // Matches on the operation type alone, whatever SuspendedRequestType the entry
                // has.
                return (InterruptedOperationsList.Any(op => op.Operation == interruptedOperation));
            }
        }

        /// <summary>
        /// Update interruption type
        /// </summary>
        public bool UpdateInterruptionType(InterruptedOperationsTypes interruptedOperation, InterruptionTypes interruption, List<TorritixUpdatePackageInfo> interruptedUpdates = null, String catalogSource = null)
        {
            lock (_interruptedOperationLock)
            {
                List<InterruptedOperationsInfo> interruptedOperations = InterruptedOperationsList;
                // Only the first entry of this operation type is changed.
                InterruptedOperationsInfo interruptedOperationUpdated = interruptedOperations.FirstOrDefault(op => op.Operation == interruptedOperation);
                if (interruptedOperationUpdated == null)
                {
                    // An absent operation leaves the configuration unwritten.
                    return false;
                }
                InterruptionTypes oldInterruption = interruptedOperationUpdated.Type;
                interruptedOperationUpdated.Type = interruption;
                // A null argument keeps the stored updates list, and an empty catalog source keeps
                // the stored one, so callers can change only the type.
                interruptedOperationUpdated.InterruptedUpdates = interruptedUpdates ?? interruptedOperationUpdated.InterruptedUpdates;
                if (!string.IsNullOrEmpty(catalogSource))
                {
                    interruptedOperationUpdated.CatalogSource = catalogSource;
                }
                // The change exists only in the deserialized copy until this write stores the
                // whole list again.
                ServiceCfg.UpdateScheduler.InterruptedOperations = JsonConvert.SerializeObject(interruptedOperations);

                _Logger.Info($"Updating registry Operation: {interruptedOperation}, Type: {oldInterruption} to  Operation: {interruptedOperation}, Type: {interruptedOperationUpdated.Type}");
                return true;
            }

        }

        /// <summary>
        /// Method to start all the checks for interrupted operations
        /// </summary>
        public bool CheckForAnyInterruptedOperation()
        {
            lock (_interruptedOperationLock)
            {
                // While the flag is false, this reports no work even if entries are stored.
                if (IsSafeToStart)
                {
                    return InterruptedOperationsList.Any();
                }
                return false;
            }
        }

        /// <summary>
        /// RemoveAllInterruptedOperations is used to delete all the interrupted operations
        /// </summary>
        public bool RemoveAllInterruptedOperations()
        {
            lock (_interruptedOperationLock)
            {
                try
                {
                    // An empty string reads back as an empty list through
                    // InterruptedOperationsList.
                    ServiceCfg.UpdateScheduler.InterruptedOperations = string.Empty;
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex.ToString(), ex);
                    // A failed clear marks starting as unsafe, which stops both resume queries
                    // from offering operations.
                    IsSafeToStart = false;
                    throw;
                }
                return true;
            }
        }

        /// <summary>
        /// Remove interrupted operation from the service configuration
        /// </summary>
        public bool RemoveInterruptedOperation(InterruptedOperationsTypes interruptedOperation)
        {
            try
            {
                lock (_interruptedOperationLock)
                {

                    List<InterruptedOperationsInfo> interruptedOperations = InterruptedOperationsList;

                    // An absent operation is only warned about; nothing is written and false is
                    // returned.
                    if (!interruptedOperations.Any(op => op.Operation == interruptedOperation))
                    {
                        _Logger.Warn($"{interruptedOperation} does not exist in InterruptedOperations registry key.");
                        return false;
                    }

                    interruptedOperations.RemoveAll(op => op.Operation == interruptedOperation);
                    string serializedProperty = JsonConvert.SerializeObject(interruptedOperations);
                    // A list left empty is stored as an empty string. For example, removing the
                    // only entry serializes to "[]", which is replaced by "", the same state that
                    // RemoveAllInterruptedOperations leaves.
                    ServiceCfg.UpdateScheduler.InterruptedOperations = serializedProperty == EmptyList ? "" : serializedProperty;
                }
                _Logger.Info($"{interruptedOperation} is deleted from InterruptedOperations registry key");
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                // Any failure while reading or writing here marks starting as unsafe before the
                // exception is rethrown.
                IsSafeToStart = false;
                throw;
            }
        }

        /// <summary>
        /// Get interrupted operation based on the interrupted operation
        /// </summary>
        public InterruptedOperationsInfo GetSpecificInterruptedOperation(InterruptedOperationsTypes interruptedOperation)
        {
            lock (_interruptedOperationLock)
            {
                // Unlike GetFirstInterruptedOperation, this returns null when no entry matches,
                // and it ignores IsSafeToStart.
                return InterruptedOperationsList.FirstOrDefault(op => op.Operation == interruptedOperation);
            }
        }

        /// <summary>
        /// Get interrupted operation based on the interrupted operation and the request it was suspended from
        /// </summary>
        public InterruptedOperationsInfo GetSpecificInterruptedOperation(InterruptedOperationsTypes interruptedOperation, SuspendedRequestType suspendedRequestType)
        {
            lock (_interruptedOperationLock)
            {
                // An entry stored without a SuspendedRequestType never matches, because a null
                // nullable value is not equal to any enum value.
                return InterruptedOperationsList.FirstOrDefault(op => op.Operation == interruptedOperation && op.SuspendedRequestType == suspendedRequestType);
            }
        }
    }
}
