/*
 * Collects a profile name and a repository folder, prefilled as the AppData folder plus
 * Talvavan\Profiles, and exposes the combined path through ProfilePath after the window closes.
 * Cancel, and Create with an empty name, both leave ProfilePath empty, which callers can test to
 * detect that nothing was chosen.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace ProfileCreator
{
    /// <summary>
    /// Interaction logic for CreateNewProfile.xaml
    /// </summary>
    public partial class CreateNewProfile : Window
    {
        public string ProfilePath
        {
            get
            {
                return _profilePath;
            }
        }
        public string _profilePath = string.Empty;
        public CreateNewProfile()
        {
            InitializeComponent();
            _profilesRepositoryTextBox.Text = Environment.GetEnvironmentVariable("AppData") + "\\Talvavan\\Profiles";
        }

        private void _createButton_Click(object sender, RoutedEventArgs e)
        {
            if (_profileNameTextBox.Text != string.Empty)
            {
                _profilePath = _profilesRepositoryTextBox.Text + "\\" + _profileNameTextBox.Text;
            }
            this.Close();
        }

        private void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            _profilePath = string.Empty;
            this.Close();
        }


    }
}
