using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.Views;

//////////////////////////////////////
//  <summary>
//  Interaction logic for UpdateFilterTabView.xaml
//  </summary>
//////////////////////////////////////
public partial class UpdateFilterTabView
{
    /// <summary>
    /// Declarations
    /// </summary>
    private readonly ILog _logger = LogManager.GetLogger(typeof(UpdateFilterTabView));

    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Constructor for Update Filter UserControl
    /// </summary>
    /// 
    //////////////////////////////////////////////////////////////////////////
    public UpdateFilterTabView()
    {
        InitializeComponent();

        // Handling Expanded and Collapsed events
        expandCriticality.Expanded += Expander_Changed;
        expandCriticality.Collapsed +=Expander_Changed;

        expandDevice.Expanded += Expander_Changed;
        expandDevice.Collapsed += Expander_Changed;

        expandUpdateType.Expanded += Expander_Changed;
        expandUpdateType.Collapsed += Expander_Changed;
    }

    private void Expander_Changed(object sender, RoutedEventArgs e)
    {
        Expander expander = sender as Expander;
        try
        {
            // Bring into view when the control is visible
            if (null != expander && expander.IsExpanded)
            {
                expander.BringIntoView();
            }
        }
        catch(Exception ex)
        {
            if(null != expander)
            {
                if(!string.IsNullOrEmpty(expander.Name))
                {
                    ex.Data.Add("Element", expander.Name);
                }
                ex.Data.Add("IsExpanded", expander.IsExpanded.ToString());
            }

            _logger.Error(ex.Message, ex);
        }
    }

    private void ScrollToElement(UIElement uiElement)
    {
        FrameworkElement frameworkElement = uiElement as FrameworkElement;

        try
        {
            // Preconditions
            if (null != frameworkElement)
            {
                // Transform the item relative to the scroll viewer
                Point relativeTransform = frameworkElement.TransformToVisual(scrollView).Transform(new(frameworkElement.Margin.Left, frameworkElement.Margin.Top));

                // Generate the bounds for the item
                Rect elementBounds = new(relativeTransform, frameworkElement.RenderSize);

                // Adjust the scrollbar so that the bottom of the element is visible
                double verticalOffset = scrollView.VerticalOffset + (elementBounds.Bottom - scrollView.ViewportHeight);

                // Scroll into view
                scrollView.ScrollToVerticalOffset(verticalOffset < 0 ? 0 : verticalOffset);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e.Message, e);
        }
    }
}
