/*
 * Loads a precedence catalog from XML into three lists of software components: priority, demoted
 * and mandatory. It then uses them to filter update components before the applicability check. The
 * blocked list removes matching release IDs. The install delay removes releases that are too
 * recent, unless they are on the priority list. After each filter, the remaining list and the
 * removed IDs are passed to DupCatalogAnalyzer.RemoveNodesStartingAtRoot. The lists stay null when
 * no catalog file is found, and every method accepts that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    public class PrecedenceCatalog
    {
        #region Variables declaration

       private static readonly ILog Logger = LogManager.GetLogger(typeof(PrecedenceCatalog));

        #endregion Variables declaration

        #region Class Members

        /// <summary>
        /// Filled from the catalog's PriorityUpdates; its release IDs exempt components from the
        /// install delay.
        /// </summary>
        public List<SoftwareComponent> GreenList { get; set; }
        /// <summary>
        /// Filled from the catalog's DemotedUpdates; matching release IDs are removed by
        /// RemoveBlockListComponents.
        /// </summary>
        public List<SoftwareComponent> BlockList { get; set; }
        /// <summary>
        /// Filled from the catalog's MandatoryUpdates and only stored here.
        /// </summary>
        public List<SoftwareComponent> HiddenList { get; set; }

        private const string RemoteLocation = @"https://updates.example/non_du/ClientService/Catalog/Platform/";
        private const string FileName = "PrecedenceCatalog";
        private const string CabExtension = ".cab";
        private const string XmlExtension = ".xml";

        public static string CabFileName = FileName + CabExtension;
        public static string XmlFileName = FileName + XmlExtension;
        /// <summary>
        /// Computed on every read by passing the remote folder plus CabFileName through
        /// RemoteFile.OnlineUrl.
        /// </summary>
        public static string RemoteCabLocation => RemoteFile.OnlineUrl(RemoteLocation + CabFileName);

        public PrecedenceCatalog( string catalogLocation )
        {
            // A path set in the demo-mode configuration takes precedence over the caller's
            // location and skips the existence check below.
            var precCatalogLocation = ServiceCfg.PrecedenceDemoMode.PrecedenceCatalogFile;

            if ( string.IsNullOrEmpty ( precCatalogLocation ) )
            {
                if ( string.IsNullOrEmpty( catalogLocation ) || ! FilePathUtility.CheckFileExists( catalogLocation, ( exc ) => { Logger.Debug( exc.Message, exc ); }, true ) )
                {
                    // Returning here leaves all three lists null, which the other methods treat as
                    // an empty catalog.
                    return;
                }
            }

            var path = string.IsNullOrEmpty( precCatalogLocation ) ? catalogLocation : precCatalogLocation;
            Logger.Info( "Loading precedence catalog: [" + path + "]." );

            var precedenceCatalog = XmlSerialized.LoadFromFile<XmlModels.PresedenceCatalog>( path );

            // Each list is taken from its own child node, so a catalog missing one of those nodes
            // fails here rather than yielding an empty list.
            GreenList = precedenceCatalog.GreenList.PriorityUpdates;
            BlockList = precedenceCatalog.BlockList.DemotedUpdates;
            HiddenList = precedenceCatalog.HiddenList.MandatoryUpdates;
        }

        /// <summary>
        /// Builds an empty catalog with null lists, so every filter returns its input unchanged.
        /// </summary>
        public PrecedenceCatalog() { }

        private void LogBlockListItems()
        {
            if ( BlockList == null || BlockList.Count < 1 )
            {
                Logger.Info( "No components have been deprecated." );
                return;
            }

            Logger.Info( "The following components are deprecated:" );

            var num = 0;
            foreach ( var blocked in BlockList )
            {
                Logger.Info( $"[{ ++num }] {blocked.ReleaseID}" );
            }
        }

        /// <summary>
        /// Removes block list components from the list
        /// </summary>
        /// <param name="updateComponents">list of components to check</param>
        public List<ComponentInfo> RemoveBlockListComponents( List<ComponentInfo> updateComponents )
        {
            // Logging runs first, so the blocked list is reported even when nothing ends up
            // removed.
            LogBlockListItems();

            if ( BlockList == null || BlockList.Count < 1 )
            {
                // Returns the caller's own list instance, not a copy.
                return updateComponents;
            }

            var blockListIds = BlockList.Select( blockList => blockList.ReleaseID )
                .ToList();

            // Matching is by exact ReleaseID. For example, blocked IDs {A} and components A and B
            // give a removal list of [A] and a result of [B].
            var toRemoveList = updateComponents.Where( update => blockListIds.Contains( update.SoftwareComponent.ReleaseID ) )
                .ToList();

            if ( toRemoveList.Count < 1 )
            {
                Logger.Info( "There were no deprecated components found in the catalog." );
                return updateComponents;
            }

            Logger.Info( "Removing the following deprecated components from the applicability check:" );

            var num = 0;
            foreach ( var remCpnt in toRemoveList )
            {
                Logger.Info( $"[{ ++num }] {remCpnt}" );
            }

            // Except yields distinct elements, so repeated entries in the input collapse to one in
            // the result.
            var updatedList = updateComponents.Except( toRemoveList )
                .ToList();

            DupCatalogAnalyzer.RemoveNodesStartingAtRoot( updatedList, blockListIds );

            return updatedList;
        }

        public void LogGreenListItems()
        {
            if ( GreenList == null || GreenList.Count < 1 )
            {
                Logger.Info( "No priority components are available." );
                return;
            }

            Logger.Info( "The following priority components are available:" );

            var index = 0;
            foreach ( var item in GreenList )
            {
                Logger.Info( $"[{ ++index }] {item.ReleaseID}" );
            }
        }

        /// <summary>
        /// Removes components based on installation delay.
        /// </summary>
        public List<ComponentInfo> RemoveDelayedComponents( int installDelayInDays, List<ComponentInfo> updateComponents, DateTime timeOfCheck, bool isAppConsiderGreenlist )
        {
            var listToRemove = new List<ComponentInfo>();
            var greenListIds = new List<string>();
            
            // Green-listed IDs are exempt only when the caller opts in and a priority list was
            // loaded.
            if ( GreenList != null && isAppConsiderGreenlist )
            {
                greenListIds = GreenList.Select( x => x.ReleaseID )
                    .ToList();
            }

            foreach ( var comp in updateComponents )
            {
                DateTime releaseDate;
                // Components whose ReleaseDate does not parse are never delayed and stay in the
                // list.
                if ( !greenListIds.Contains( comp.SoftwareComponent.ReleaseID )
                     && DateTime.TryParse( comp.SoftwareComponent.ReleaseDate, out releaseDate ) )
                {
                    // TotalDays is fractional. With a 7-day delay, a release 6.5 days before
                    // timeOfCheck gives 6.5 < 7 and is removed, while one 7.0 days old is kept.
                    var daysAfterRelease = ( timeOfCheck - releaseDate ).TotalDays;
                    if ( daysAfterRelease < installDelayInDays )
                    {
                        listToRemove.Add( comp );
                    }
                }
            }

            var releaseIdsToRemove = listToRemove.Select( x => x.SoftwareComponent.ReleaseID )
                .ToList();

            var updatedList = updateComponents.Except( listToRemove )
                .ToList();

            // The IDs of delayed components are passed on, just as blocked IDs are in
            // RemoveBlockListComponents.
            DupCatalogAnalyzer.RemoveNodesStartingAtRoot( updatedList, releaseIdsToRemove );

            return updatedList;
        }

        public bool CheckIfSWBPresentInBlockList ( string releaseID )
        {
            // Returns false when no catalog is loaded. string.Equals is case-sensitive here.
            return BlockList != null && BlockList.Count > 0 && BlockList.Any ( blockList => blockList.ReleaseID.Equals ( releaseID ) );
        } 
        #endregion Class Members
    }
}
