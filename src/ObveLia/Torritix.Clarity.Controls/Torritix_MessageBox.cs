using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// Message box drawn as a Clarity window: a heading, a message and the buttons asked for.
    /// The button texts, title and icon are set once by the application (from its localized resources).
    /// </summary>
    public static class Torritix_MessageBox
    {
        public static String DefaultTitle { get; set; }

        public static ImageSource DefaultIcon { get; set; }

        public static String OkText { get; set; } = "OK";

        public static String CancelText { get; set; } = "Cancel";

        public static String YesText { get; set; } = "Yes";

        public static String NoText { get; set; } = "No";

        public static MessageBoxResult Show(String heading, String message, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(null, heading, message, button, icon, MessageBoxResult.None, false);
        }

        public static MessageBoxResult Show(String heading, String message, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, Boolean topMost)
        {
            return Show(null, heading, message, button, icon, defaultResult, topMost);
        }

        public static MessageBoxResult Show(Torritix_Window owner, String heading, String message, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(owner, heading, message, button, icon, MessageBoxResult.None, false);
        }

        public static MessageBoxResult Show(Torritix_Window owner, String heading, String message, MessageBoxButton button, MessageBoxImage icon,
                                            MessageBoxResult defaultResult, Boolean topMost)
        {
            return ShowWindow(owner, heading, new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, button, defaultResult, topMost);
        }

        internal static MessageBoxResult ShowWindow(Torritix_Window owner, String heading, UIElement body, MessageBoxButton button,
                                                    MessageBoxResult defaultResult, Boolean topMost)
        {
            MessageBoxResult result = defaultResult;
            Torritix_Window window = new Torritix_Window
            {
                Title = DefaultTitle ?? String.Empty,
                Icon = DefaultIcon,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Topmost = topMost,
                MaxWidth = 600
            };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Action<String, MessageBoxResult> addButton = (text, value) =>
            {
                Torritix_Button b = new Torritix_Button { Content = text, Margin = new Thickness(8, 0, 0, 0), MinWidth = 80, IsDefault = value == defaultResult };
                b.Click += (s, e) =>
                {
                    result = value;
                    window.Close();
                };
                buttons.Children.Add(b);
            };
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    addButton(OkText, MessageBoxResult.OK);
                    addButton(CancelText, MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    addButton(YesText, MessageBoxResult.Yes);
                    addButton(NoText, MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    addButton(YesText, MessageBoxResult.Yes);
                    addButton(NoText, MessageBoxResult.No);
                    addButton(CancelText, MessageBoxResult.Cancel);
                    break;
                default:
                    addButton(OkText, MessageBoxResult.OK);
                    break;
            }

            StackPanel root = new StackPanel { Margin = new Thickness(16) };
            root.Children.Add(new TextBlock { Text = heading, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            root.Children.Add(body);
            buttons.Margin = new Thickness(0, 16, 0, 0);
            root.Children.Add(buttons);
            window.Content = root;

            if (owner != null)
            {
                window.ShowDialog(owner);
            }
            else
            {
                window.ShowDialog();
            }
            return result;
        }
    }

    /// <summary>Message box whose body ends with a link the user can open.</summary>
    public static class Torritix_MessageBoxWithLink
    {
        public static MessageBoxResult ShowMessageWithLink(String heading, String messageBeforeLink, String messageAfterLink, String link,
                                                           MessageBoxButton button, MessageBoxImage icon)
        {
            TextBlock body = new TextBlock { TextWrapping = TextWrapping.Wrap };
            body.Inlines.Add(new Run(messageBeforeLink + " "));
            Hyperlink hyperlink = new Hyperlink(new Run(link)) { NavigateUri = new Uri(link) };
            hyperlink.RequestNavigate += (s, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            body.Inlines.Add(hyperlink);
            body.Inlines.Add(new Run(" " + messageAfterLink));
            return Torritix_MessageBox.ShowWindow(null, heading, body, button, MessageBoxResult.None, false);
        }
    }
}
