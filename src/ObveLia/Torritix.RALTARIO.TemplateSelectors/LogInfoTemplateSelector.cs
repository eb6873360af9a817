/*
 * Chooses how a log entry is shown: entries whose Data has Type equal to Log or Error get
 * TypeLogOrErrorTemplate, and all other entries get TypeKeyValueTemplate. Both templates are found
 * from the container's resources.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.TemplateSelectors
{
    public class LogInfoTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement octemp = container as FrameworkElement;
            LogEntry log = item as LogEntry;
            // Without a LogEntry item and a FrameworkElement container there is nowhere to look up
            // resources, so the base selector decides.
            if (log != null && octemp != null)
            {
                //if its Log and Error other elements should be hide

                if (log.Data.ContainsKey("Type"))
                {
                    var _value = log.Data["Type"];

                    if (_value == "Log" || _value == "Error")
                    {
                        // FindResource throws when the template is not found from this element
                        // upward.
                        return octemp.FindResource("TypeLogOrErrorTemplate") as DataTemplate;
                    }
                    else
                        return octemp.FindResource("TypeKeyValueTemplate") as DataTemplate;
                }
                else
                    return octemp.FindResource("TypeKeyValueTemplate") as DataTemplate;
            }
            else
                return base.SelectTemplate(item, container);
        }
    }
}
