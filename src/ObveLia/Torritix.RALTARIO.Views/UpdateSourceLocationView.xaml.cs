/*
 * Code-behind for a view where a custom catalog path is typed in. On right-to-left UI cultures it
 * mirrors the two text elements but sets the surrounding grid back to left-to-right. It keeps the
 * add button enabled only while the path box has text, and clears the view model's custom path
 * when the box is emptied. It puts focus on the path box either at once or after the view loads,
 * depending on which settings tab is selected.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels;

namespace Torritix.RALTARIO.Views
{
    public partial class UpdateSourceLocationView
    {
        #region assets

        #region constructors
        public UpdateSourceLocationView()
        {
            // Any exception from building the view or setting flow directions is swallowed, so the
            // view is still constructed, possibly without its right-to-left adjustments.
            try
            {
                InitializeComponent();

                if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    WheretoCheck.FlowDirection = FlowDirection.RightToLeft;
                    validationMessage.FlowDirection = FlowDirection.RightToLeft;
                    UpdateSourceLocationGrid.FlowDirection = FlowDirection.LeftToRight;
                }
            }
            catch { }
        }
        #endregion

        #region events

        /// <summary>
        /// Catalog Path Changing Event
        /// </summary>
        private void CatalogPathChanging(object sender, EventArgs e)
        {
            // An empty box resets the shared view model's custom catalog path to an empty string
            // and disables the add button; any non-empty text re-enables it.
            if (string.IsNullOrEmpty(customPath.Text))
            {
                App.Current.ViewModelLocator.
                    SourceLocationSettingsViewModel.CustomCatalogPath = string.Empty;
                CatalogAddButton.IsEnabled = false;
                return;
            }

            if (CatalogAddButton.IsEnabled == false)
            {
                CatalogAddButton.IsEnabled = true;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Used to SetFocus on a textbox onLoad
        /// </summary>
        public void SetFocus()
        {
            // With the General Settings tab selected, focus is set immediately; otherwise the
            // handler is deferred until the Loaded event fires.
            if (App.Current.ViewModelLocator.SettingsViewModel.SelectedTab
                == GUI.Core.Constants.SettingsTab.GENERAL_SETTINGS)
            {
                SetFocusEventHandler(null, null);
                return;
            }
            Loaded += SetFocusEventHandler;
        }
        #endregion

        #region private methods
        /// <summary>
        /// EventHandler of SetFocus()
        /// </summary>
        private void SetFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes each deferred subscription run only once; when called
            // directly with null arguments, the removal simply finds nothing to remove.
            Loaded -= SetFocusEventHandler;
            customPath.Focus();
            validationMessage.BringIntoView();
        }
        #endregion
        #endregion
    }
}
