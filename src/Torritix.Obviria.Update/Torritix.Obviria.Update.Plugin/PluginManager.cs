/*
 * Finds update plugins listed under a registry key, loads those that belong to this manager's
 * group into their own containers, starts their initialization, and later cleans them up and
 * unloads them. Loaded plugins are tracked in a map from module location, compared
 * case-insensitively, to a PluginHood holding the container and its context, so one location is
 * loaded at most once per manager. The unload methods act only on what LoadAsync put in the map,
 * and they remove entries before the asynchronous cleanup has finished.
 */
namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.FrameworkCore.ApplicationModel;
    using Torritix.Obviria.FrameworkCore.Storage;
    using Torritix.Obviria.FrameworkCore.Threading;
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.Update.Verification;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Manages plugin modules for a specific group.
    /// </summary>
    sealed class PluginManager
    {
        #region Members

        static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginManager));

        /// <summary>
        /// Keys are plugin file paths read from the registry, compared with OrdinalIgnoreCase, so
        /// "C:\P\a.dll" and "c:\p\a.dll" are the same entry.
        /// </summary>
        readonly Dictionary<String, PluginHood> _LocationPluginHoodMap;

        /// <summary>
        /// Maximum amount of time that a plugin is given to successfully initialize.
        /// </summary>
        const int MAX_PLUGIN_LOAD_TIME = 60;

        /// <summary>
        /// Each subkey under this key describes one plugin through its Location and Group values.
        /// </summary>
        const String REG_UPDATE_PLUGINS = "HKLM\\SOFTWARE\\TORRITIX\\UpdatePlugins";

        const String REG_VALUE_Location = "Location";

        const String REG_VALUE_Group = "Group";

        #endregion

        #region Properties

        public IReadOnlyList<PluginHood> PluginHoodList
        {
            get
            {
                // Builds a new list on every read, so a list already returned does not change when
                // plugins are later loaded or unloaded.
                return _LocationPluginHoodMap.Select(pair => pair.Value).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// The designated plugin group for this plugin manager.
        /// </summary>
        public PluginGroup Group
        {
            get;
        }

        #endregion

        public PluginManager(PluginGroup pluginGroup)
        {
            Group = pluginGroup;
            _LocationPluginHoodMap = new Dictionary<String, PluginHood>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Loads all applicable plugin modules associated with the desired plugin group and initializes the loaded plugins.
        /// </summary>
        public Task LoadAsync(CancellationToken cancellationToken)
        {
            // Holds one initialization task per plugin loaded in this call. If nothing loads, it
            // stays empty and Task.WhenAll completes at once.
            var taskList = new List<Task>();

            // get location for all plugin keys, then ignore plugins not matching desired plugin group or duplicate locations

            foreach (String subkeyName in Registry.EnumerateKeys(REG_UPDATE_PLUGINS))
            {
                // The as cast yields null for a missing or non-string value, and the check below
                // then skips that subkey.
                String location = Registry.GetValue(Path.Combine(subkeyName, REG_VALUE_Location), null) as String;

                // Only a non-empty path that is already absolute and in full form is accepted. For
                // example, a relative "plugins\a.dll" expands under Path.GetFullPath to a
                // different string and is skipped without a log entry.
                if (!String.IsNullOrEmpty(location) && (String.Compare(location, Path.GetFullPath(location), StringComparison.OrdinalIgnoreCase) == 0))
                {
                    if (!File.Exists(location))
                    {
                        _Logger.Warn("The specified plugin location does not exist and therefore was not loaded '" + location + "'");
                    }
                    else if (!(_LocationPluginHoodMap.ContainsKey(location)))
                    {
                        // A missing or empty Group means Local. Any other text must parse as a
                        // PluginGroup; Enum.Parse throws ArgumentException for an unknown name,
                        // and because this lies outside the try below, that exception leaves
                        // LoadAsync.
                        var groupString = Registry.GetValue(Path.Combine(subkeyName, REG_VALUE_Group), null) as String;
                        var pluginGroup = String.IsNullOrEmpty(groupString) ? PluginGroup.Local : (PluginGroup)Enum.Parse(typeof(PluginGroup), groupString);

                        // A plugin from another group is not added to the map, so a later subkey
                        // with the same location is still examined.
                        if (pluginGroup == Group)
                        {
                            // load the current plugin, then initialize it

                            try
                            {
                                // The signature is checked before anything is loaded.
                                // SafeIsTorritixSigned turns any exception into false.
                                if (IsValidSignature(location))
                                {
                                    var plugin = new PluginContainer();

                                    // Load is given MAX_PLUGIN_LOAD_TIME as its time limit.
                                    if (plugin.Load(location, MAX_PLUGIN_LOAD_TIME))
                                    {
                                        var pluginHood = new PluginHood(plugin, new PluginContext(plugin));
                                        // The plugin enters the map before initialization
                                        // finishes, so a plugin whose initialization later fails
                                        // is still cleaned up and unloaded by UnloadAsync.
                                        _LocationPluginHoodMap.Add(location, pluginHood);

                                        // Initialization is started but not awaited here, so all
                                        // plugins initialize concurrently; their faults surface
                                        // through the combined WhenAll task.
                                        taskList.Add(pluginHood.Plugin.InitializeAsync(pluginHood.PluginContext, cancellationToken));
                                    }
                                    else
                                    {
                                        // A container whose load returned false is unloaded at
                                        // once and is not tracked.
                                        plugin.Unload(ModuleUnloadReason.Normal);
                                    }
                                }
                                else
                                {
                                    _Logger.Warn("'" + location + "' plugin cannot be loaded because the signature is not valid");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures from the signature check, the container, or starting
                                // initialization are logged, and the loop goes on to the next
                                // subkey.
                                _Logger.Warn("'" + location + "' error loading the specified plugin - " + ex.Message, ex);
                            }
                        }
                    }
                }
            }

            // return upstream to wait for plugin initialization times to complete individually

            return Task.WhenAll(taskList);
        }

        /// <summary>
        /// Unloads a plugin module based on its module path name.
        /// </summary>
        public Task UnloadAsync(String modulePathName, CancellationToken cancellationToken)
        {
            PluginHood pluginHood;

            // The lookup is case-insensitive, as the map is. The entry is removed before cleanup
            // runs, so a second call for the same path returns a completed task.
            if (_LocationPluginHoodMap.TryGetValue(modulePathName, out pluginHood) && _LocationPluginHoodMap.Remove(modulePathName))
            {
                // The continuation runs whether cleanup succeeds, faults or is canceled, so Unload
                // is always reached. The task returned is the continuation's.
                return pluginHood.Plugin.CleanupAsync(cancellationToken).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        // Marks the cleanup fault as handled so it is not rethrown by the
                        // continuation. The error itself is dropped without a log entry.
                        task.Exception.Handle(exception => true);
                    }
                    pluginHood.Plugin.Unload(ModuleUnloadReason.Normal);
                });
            }

            // An unknown path gives an already completed task.
            return TaskEx.CompletedTask;
        }

        /// <summary>
        /// Unloads all plugin modules.
        /// </summary>
        public Task UnloadAsync(ModuleUnloadReason unloadReason, CancellationToken cancellationToken)
        {
            // Takes a copy of the containers and clears the map first, so the manager holds no
            // plugins as soon as this method returns, even before any cleanup completes.
            var containerList = _LocationPluginHoodMap.Select(pair => pair.Value.Plugin).ToList();
            _LocationPluginHoodMap.Clear();

            // local list so that upstream can monitor overall task

            var list = new List<Task>();
            foreach (PluginContainer plugin in containerList)
            {
                list.Add(plugin.CleanupAsync(cancellationToken).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        // Cleanup faults are swallowed here too, so one failing plugin does not
                        // fault the combined task or stop its own unload.
                        task.Exception.Handle(exception => true);
                    }
                    plugin.Unload(unloadReason);
                }));
            }

            // return upstream to wait for individual tasks

            return Task.WhenAll(list);
        }

        #region Utilities

        /// <summary>
        /// Signature validation returns false rather than throwing when the check itself fails.
        /// </summary>
        private static Boolean IsValidSignature(String assemblyPathName)
        {
            return VerificationWrapper.SafeIsTorritixSigned(assemblyPathName);
        }

        #endregion
    }
}
