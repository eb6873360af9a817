/*
 * Converts between ComponentInfo lists and UpdateComponentViewModel lists, keeping their order.
 * The reverse conversion can keep only selected items.
 */
using Torritix.Obviria.UpdateClient;
using Torritix.RALTARIO.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public static class UpdateComponentExtentions
    {
        /// <summary>
        /// Wraps each component in a new view model, one for one and in the same order.
        /// </summary>
        public static List<UpdateComponentViewModel> ToUpdateComponent(this List<ComponentInfo> components)
        {
            var updatesList = new List<UpdateComponentViewModel>();
            components.ForEach(component => updatesList.Add(new UpdateComponentViewModel(component)));
            return updatesList;
        }

        public static List<ComponentInfo> ToComponentInfo(this List<UpdateComponentViewModel> updatesList, bool onlySelected = false)
        {
            // With onlySelected set, only items whose IsSelected is true are kept; for example,
            // three items with one selected give a list of one ComponentInfo.
            return onlySelected ? updatesList.Where(update => update.IsSelected).Select(update => update.Info).ToList() : updatesList.Select(update => update.Info).ToList();
        }
    }
}
