/*
 * Builds in code a fixed-width dialog, centred on the screen, whose height follows its content. It
 * shows the application title from DalriNia's resources in bold, the version number of the
 * executing assembly and one OK button that closes it.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace BelleBex
{
    //A propos : nom et version
    public class AboutWindow : Window
    {
        public AboutWindow()
        {
            Title = "A propos";
            Width = 280;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // IsDefault and IsCancel together make both Enter and Escape press this button, so
            // either key closes the window through the Click handler.
            Button btnOk = new Button { Content = "OK", Width = 75, Margin = new Thickness(0, 10, 0, 0), IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            btnOk.Click += (s, e) => Close();
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = DalriNia.Properties.Resources.ApplicationTitle, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version });
            panel.Children.Add(btnOk);
            Content = panel;
        }
    }
}
