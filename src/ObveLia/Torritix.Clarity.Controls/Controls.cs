using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Torritix.Clarity.Controls
{
    /// <summary>Window styles of the Clarity window (ClarityLightWindow, ClarityBlueWindow).</summary>
    public enum TorritixWindowType
    {
        Standard,
        Blue
    }

    /// <summary>Tool tip styles of the Clarity tool tip.</summary>
    public enum TorritixToolTipType
    {
        Standard
    }

    /// <summary>Header bar of a Clarity window: shows the window title and lets the user drag the window.</summary>
    public class Torritix_WindowHeader : ContentControl
    {
        public Torritix_WindowHeader()
        {
            MouseLeftButtonDown += (s, e) =>
            {
                Window window = Window.GetWindow(this);
                if (window != null && e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                {
                    window.DragMove();
                }
            };
        }
    }

    /// <summary>Clarity push button.</summary>
    public class Torritix_Button : Button
    {
    }

    /// <summary>Clarity button showing an icon only.</summary>
    public class Torritix_IconButton : Button
    {
    }

    /// <summary>Clarity text box.</summary>
    public class Torritix_TextBox : TextBox
    {
    }

    /// <summary>Clarity check box.</summary>
    public class Torritix_CheckBox : CheckBox
    {
    }

    /// <summary>Clarity radio button.</summary>
    public class Torritix_RadioButton : RadioButton
    {
    }

    /// <summary>Clarity combo box.</summary>
    public class Torritix_ComboBox : ComboBox
    {
    }

    /// <summary>Clarity expander.</summary>
    public class Torritix_Expander : Expander
    {
    }

    /// <summary>Clarity scroll viewer.</summary>
    public class Torritix_ScrollViewer : ScrollViewer
    {
    }

    /// <summary>Clarity progress bar.</summary>
    public class Torritix_ProgressBar : ProgressBar
    {
    }

    /// <summary>
    /// Clarity list view that remembers the column it is sorted by (SortBy) and the direction (SortDirection);
    /// clicking a column header sorts by that column, clicking it again reverses the direction.
    /// </summary>
    public class Torritix_ListView : ListView
    {
        public static readonly DependencyProperty SortByProperty =
            DependencyProperty.Register("SortBy", typeof(String), typeof(Torritix_ListView), new FrameworkPropertyMetadata(String.Empty));

        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(ListSortDirection?), typeof(Torritix_ListView), new FrameworkPropertyMetadata(null));

        public Torritix_ListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(HandleColumnHeaderClick));
        }

        public String SortBy
        {
            get { return (String)GetValue(SortByProperty); }
            set { SetValue(SortByProperty, value); }
        }

        public ListSortDirection? SortDirection
        {
            get { return (ListSortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        private void HandleColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || header.Column == null)
            {
                return;
            }

            String sortBy = header.Column.Header as String;
            System.Windows.Data.Binding binding = header.Column.DisplayMemberBinding as System.Windows.Data.Binding;
            if (binding != null && binding.Path != null)
            {
                sortBy = binding.Path.Path;
            }

            if (String.IsNullOrEmpty(sortBy))
            {
                return;
            }

            if (sortBy == SortBy && SortDirection == ListSortDirection.Ascending)
            {
                SortDirection = ListSortDirection.Descending;
            }
            else
            {
                SortDirection = ListSortDirection.Ascending;
            }
            SortBy = sortBy;

            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(new SortDescription(SortBy, SortDirection.Value));
        }
    }
}
