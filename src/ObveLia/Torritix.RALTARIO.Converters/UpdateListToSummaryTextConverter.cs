/*
 * Builds the summary line under an update list: how many updates are selected out of how many
 * there are, and the total download size of the selected ones. The converter parameter picks the
 * wording. A ComponentUrgencyType chooses that urgency's pair of format resources, while no
 * parameter, or a parameter of another type, gives the general selected-updates text, which also
 * covers a list fully hidden by a filter. The helpers each take a whole list; GetSelected and
 * GetVisible return new filtered lists, and GetSize sums only the list it is handed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using Torritix.RALTARIO.ViewModels.Base;

using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;

namespace Torritix.RALTARIO.Converters
{
    [ValueConversion(typeof(List<UpdateComponentViewModel>), typeof(string))]
    public class UpdateListToSummaryTextConverter : IValueConverter
    {
        /// <summary>
        /// One ByteSizeConverter is kept and reused for every call, and it receives the byte count
        /// as a string.
        /// </summary>
        private ByteSizeConverter _bytes = new ByteSizeConverter();

        /// <summary>
        /// Adds up Info.DownloadSize over the given updates; an empty list gives 0.
        /// </summary>
        private long GetSize(List<UpdateComponentViewModel> updates)
        {
            return updates.Sum<UpdateComponentViewModel>(
                delegate (UpdateComponentViewModel update)
                {
                    return update.Info.DownloadSize;
                }
            );
        }

        /// <summary>
        /// FindAll returns a new list, so later changes to IsSelected do not alter a result already
        /// taken.
        /// </summary>
        private List<UpdateComponentViewModel> GetSelected(List<UpdateComponentViewModel> updates)
        {
            return updates.FindAll(
                delegate (UpdateComponentViewModel update) { return update.IsSelected; }
            );
        }

        /// <summary>
        /// Only the count of this list is used, to tell a list whose entries are all hidden apart
        /// from one where nothing is selected.
        /// </summary>
        private List<UpdateComponentViewModel> GetVisible(List<UpdateComponentViewModel> updates)
        {
            return updates.FindAll(
                delegate (UpdateComponentViewModel update) { return update.IsVisible; }
            );
        }

        private int GetTotal(List<UpdateComponentViewModel> updates)
        {
            return updates.Count;
        }

        /// <summary>
        /// A null or non-List value gives an empty string, and so does an urgency that none of the
        /// cases below names.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            List<UpdateComponentViewModel> allUpdates = value as List<UpdateComponentViewModel>;
            if (allUpdates != null)
            {
                if (parameter is ComponentUrgencyType)
                {
                    // Here cnt is the size of the whole bound list, and total is the number of
                    // selected entries.
                    int cnt = this.GetTotal(allUpdates);
                    List<UpdateComponentViewModel> selected = this.GetSelected(allUpdates);
                    int total = selected.Count;
                    switch ((ComponentUrgencyType)parameter)
                    {
                        case ComponentUrgencyType.Optional:
                            // Example: 5 updates with 2 selected whose sizes add up to 150 MB give
                            // Format1 with 2, 5 and the ByteSizeConverter text for that size. With
                            // none selected, Format2 gets 0 and 5, and the size is not computed.
                            if (total > 0)
                            {
                                long size = this.GetSize(selected);
                                result = string.Format(
                                    App.LoadResource<string>("localOptionalUpdatesFormat1"),
                                    total,
                                    cnt,
                                    _bytes.Convert(size.ToString(), typeof(string), null, culture)
                                );
                            }
                            else
                            {
                                result = string.Format(App.LoadResource<string>("localOptionalUpdatesFormat2"), total, cnt);
                            }
                            break;
                        // Normal, Security and Critical follow the same pattern as Optional, each
                        // with its own resource pair; Normal uses the recommended wording.
                        case ComponentUrgencyType.Normal:
                            if (total > 0)
                            {
                                long size = this.GetSize(selected);
                                result = string.Format(
                                    App.LoadResource<string>("localRecommendedUpdatesFormat1"),
                                    total,
                                    cnt,
                                    _bytes.Convert(size.ToString(), typeof(string), null, culture)
                                );
                            }
                            else
                            {
                                result = string.Format(App.LoadResource<string>("localRecommendedUpdatesFormat2"), total, cnt);
                            }
                            break;
                        case ComponentUrgencyType.Security:
                            if (total > 0)
                            {
                                long size = this.GetSize(selected);
                                result = string.Format(
                                    App.LoadResource<string>("localSecurityUpdatesFormat1"),
                                    total,
                                    cnt,
                                    _bytes.Convert(size.ToString(), typeof(string), null, culture)
                                );
                            }
                            else
                            {
                                result = string.Format(App.LoadResource<string>("localSecurityUpdatesFormat2"), total, cnt);
                            }
                            break;
                        case ComponentUrgencyType.Critical:
                            if (total > 0)
                            {
                                long size = this.GetSize(selected);
                                result = string.Format(
                                    App.LoadResource<string>("localCriticalUpdatesFormat1"),
                                    total,
                                    cnt,
                                    _bytes.Convert(size.ToString(), typeof(string), null, culture)
                                );
                            }
                            else
                            {
                                result = string.Format(App.LoadResource<string>("localCriticalUpdatesFormat2"), total, cnt);
                            }
                            break;
                    }
                }
                else
                {
                    //Get total of all updates catalog contains
                    int total = this.GetTotal(allUpdates);

                    //Get total of all selected updates
                    List<UpdateComponentViewModel> selected = this.GetSelected(allUpdates);
                    int selectedCount = selected.Count;

                    //Get total of all updates that are filter by a selected urgency
                    List<UpdateComponentViewModel> visible = this.GetVisible(allUpdates);
                    int visibleCount = visible.Count;
                    // Example: 6 updates with 3 selected give Format1 with 3, 6 and the size of
                    // those 3.
                    if (selectedCount > 0)
                    {
                        long size = this.GetSize(selected);
                        result = string.Format(
                            App.LoadResource<string>("localSelectedUpdatesFormat1"),
                            selectedCount,
                            total,
                            _bytes.Convert(size.ToString(), typeof(string), null, culture)
                        );
                    }
					//condition post updated after remove updates by filter
					else if(selectedCount == 0 && total > 0 && visibleCount == 0)
                    {
						// Reached when the list has entries but none is selected and none is
						// visible, for example 4 updates all hidden by the urgency filter. The
						// message takes no counts.
						result = string.Format(App.LoadResource<string>("localScanAllResultRemovedByFilter"));
					}
                    else
                    {
                        // Covers two cases: nothing selected while some updates are visible, and
                        // the empty list, which prints 0 of 0.
                        result = string.Format(App.LoadResource<string>("localSelectedUpdatesFormat2"), selectedCount, total);
                    }

                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
