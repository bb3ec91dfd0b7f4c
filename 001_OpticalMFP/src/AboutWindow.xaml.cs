/*
 * Shows an about dialog that labels the running assembly's version as its revision and closes when
 * OK is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace OpticalMFP
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            // The version string joins the assembly version's parts with dots.
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            LabelRevision.Content = "Revision: " + version;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
