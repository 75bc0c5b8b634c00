/*
 * Lists the subfolders of a per-user profile repository by name and lets the user pick one,
 * storing that folder's full path for callers to read through ProfilePath after the window closes.
 * Cancel, or Open with nothing selected, leaves the path empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;

namespace ProfileCreator
{
    /// <summary>
    /// Interaction logic for OpenProfile.xaml
    /// </summary>
    public partial class OpenProfile : Window
    {
        public string ProfilePath
        {
            get
            {
                return _profilePath;
            }
        }

        public string _profilePath = String.Empty;
        /// <summary>
        /// Must name an existing folder, because Directory.GetDirectories in the constructor throws
        /// otherwise.
        /// </summary>
        private string _repositoryPath= Environment.GetEnvironmentVariable("Appdata") +"\\Talvavan\\Profiles";

        public OpenProfile()
        {
            InitializeComponent();
            string[] dirs = Directory.GetDirectories(_repositoryPath);
            foreach (string strdir in dirs)
            {
                // Keeps the last path segment, so "...\Profiles\Work" is listed as "Work".
                int n = strdir.LastIndexOf("\\");
                string fname = strdir.Substring(n + 1);

                _profilesListBox.Items.Add(fname);
            }

        }

        private void _openProfileButton_Click(object sender, RoutedEventArgs e)
        {
            if (_profilesListBox.SelectedItem != null)
            {
                // Rejoins the listed name to the repository path to get the full folder path.
                _profilePath = _repositoryPath + "\\" + (string)_profilesListBox.SelectedItem;

            }
            else
            {
                _profilePath = String.Empty;
            }

            Close();
        }

        private void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            _profilePath = String.Empty;
            Close();
        }

        private void _profilesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_profilesListBox.SelectedItem != null)
            {
                _profilePath = _repositoryPath + "\\" + (string)_profilesListBox.SelectedItem;

                Close();
            }
            else
            {
                // A double-click with nothing selected only clears the path and leaves the window
                // open.
                _profilePath = String.Empty;
            }

           
        }
    }
}
