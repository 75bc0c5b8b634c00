/*
 * Lets the user pick a source file or, when constructed with addDirectory true, a source
 * directory, then choose a destination from preset {FS_ROOT} and {TARGET_DIR} entries and add the
 * pair as a FileMapping to the parent window's FileMappingCollection. The add handler checks that
 * the source exists for the chosen mode, that the destination starts with {FS_ROOT}, and that an
 * identical pair is not already present. Each failed check writes one line to the parent's log
 * window instead of adding. The window stays open after a successful add, so several mappings can
 * be entered in one session.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.IO;

namespace ProfileCreator
{
    /// <summary>
    /// Interaction logic for AddPathWindow.xaml
    /// </summary>
    public partial class AddPathWindow : Window
    {
        MainWindow _parent;
        /// <summary>
        /// Fixed at construction; it selects both the browse dialog type and whether Add checks
        /// File.Exists or Directory.Exists.
        /// </summary>
        bool _addDirectory;
        public AddPathWindow(MainWindow parent,bool addDirectory)
        {
            InitializeComponent();
            _parent = parent;
            _addDirectory = addDirectory;
            _DestinationComboBox.Items.Add("{FS_ROOT}");
            _DestinationComboBox.Items.Add("{FS_ROOT}\\sys\\mod");
            _DestinationComboBox.Items.Add("{FS_ROOT}\\usermods");
            _DestinationComboBox.Items.Add("{FS_ROOT}\\mif");            
            _DestinationComboBox.Items.Add("{FS_ROOT}\\mod");                                    
            _DestinationComboBox.Items.Add("{FS_ROOT}\\shared");
            _DestinationComboBox.Items.Add("{TARGET_DIR}");
            

        }

        private void _browseSoureButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_addDirectory)
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.Filter = "All Files|*.*";
                // Existence checks are turned off here, so a typed name that does not exist is
                // accepted into the text box and only rejected later by Add.
                fileDialog.CheckFileExists = false;
                fileDialog.CheckPathExists = false;
                fileDialog.Title = "Select Source File";
                DialogResult dialogResult = fileDialog.ShowDialog();
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    _sourcePathTextBox.Text = fileDialog.FileName;
                }
            }
            else
            {
                FolderBrowserDialog fileDialog = new FolderBrowserDialog();
                fileDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                fileDialog.ShowNewFolderButton = false;
                DialogResult dialogResult = fileDialog.ShowDialog();
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    _sourcePathTextBox.Text = fileDialog.SelectedPath;
                }
            }
        }

       
        private void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void _addPathButton_Click(object sender, RoutedEventArgs e)
        {
            bool isValid = false;        
            if(_addDirectory && Directory.Exists(_sourcePathTextBox.Text))
            {
                isValid = true;
            }
            else if (!_addDirectory && File.Exists(_sourcePathTextBox.Text))
            {
                isValid = true;
            }

            if (isValid)
            {
                // Case-sensitive prefix test; {TARGET_DIR} and any typed text without this prefix
                // fall into the error branch.
                if (_DestinationComboBox.Text.StartsWith("{FS_ROOT}"))
                {
                    string sourcePath = _sourcePathTextBox.Text;
                    string destinationPath = _DestinationComboBox.Text;

                    // Applies only to single files whose destination contains lowercase "mod"
                    // (sys\mod, usermods, mod). Example: source C:\x\Foo\foo.pak gives fileName
                    // foo and directory C:\x\Foo, which contains FOO ignoring case, so
                    // {FS_ROOT}\mod becomes {FS_ROOT}\mod\foo; a destination that already contains
                    // foo is left unchanged.
                    if (!_addDirectory && destinationPath.Contains("mod"))
                    {
                        string fileName = System.IO.Path.GetFileNameWithoutExtension(sourcePath);
                        string directoryName = System.IO.Path.GetDirectoryName(sourcePath);

                        if (directoryName.ToUpper().Contains(fileName.ToUpper()) && !destinationPath.ToUpper().Contains(fileName.ToUpper()))
                        {
                            destinationPath = destinationPath + "\\" + fileName;
                        }
                    }


                    FileMapping mapping = new FileMapping(_sourcePathTextBox.Text, destinationPath);
                    // Duplicates are matched by exact, case-sensitive string equality on both
                    // paths, so the same pair with different casing is added again.
                    foreach (FileMapping map in _parent.FileMappingCollection)
                    {
                       
                        if (map.SourcePath == mapping.SourcePath && map.DestinationPath == mapping.DestinationPath)
                        {
                            _parent._logWindow.AppendText("Error! The path mapping arealdy exists.\r\n");
                            _parent._logWindow.LineDown();
                            return;
                        }
                    }
                    _parent.FileMappingCollection.Add(mapping);

                }
                else
                {
                    _parent._logWindow.AppendText("Error! Must select a fs destination.\r\n");
                    _parent._logWindow.LineDown();
                }
            }
            else
            {
                _parent._logWindow.AppendText("Error! Must have valid source path.\r\n");
                _parent._logWindow.LineDown();
            }

        }
    }
}
