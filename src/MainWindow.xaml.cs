/*
 * Edits a device skin profile held in a directory and builds it into a packaged .bdpp archive. The
 * window keeps the profile's state in fields, in bound collections and in its controls: key
 * mappings, file mappings, screen and form-factor settings, and a dirty flag. Creating or opening
 * a profile fills this state from XML and text files. UpdateProfile writes it back by filling the
 * MXML template and updating the project properties, the profile XML, KeysMapping.xml and
 * settings.ini. A background worker then saves first if needed, runs mxmlc, copies the release
 * files and zips the Release folder.
 */
namespace ProfileCreator
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using Common.FileSystemUtilities;
    using ICSharpCode.SharpZipLib.Zip;
    using KitManagement.Core;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// XML element and attribute names used in KeysMapping.xml. PopulateKeysMapping reads them,
        /// and SaveKeysMapping and GetEventNode write them, so changing a name here changes both
        /// sides of the file format.
        /// </summary>
        private const string KEYBOARD_DEFINITION_NODE = "KeyboardDefinition";
        private const string IS_EXTENDED_KEYBOARD = "isExtendedKeyboard";
        private const string PCKEY = "PCKey";
        private const string FLASH_VALUE = "FlashValue";
        private const string DEVICE_KEY = "DeviceKey";
        private const string BREW_KEY_CODE = "BrewKeyCode";
        private const string CONTROL_KEY = "ctrlKey";
        private const string EVENT_CODE = "EventCode";
        private const string BREW_EVENT = "BrewEvent";
        private const string FORM_FACTOR = "formFactor";
        private const string SUPPORT_ROTATION = "SupportRotation";
        private const string WIDTH_TAG = "Width";
        private const string HEIGHT_TAG = "Height";
        private const string TOUCH_POINTS_TAG = "TouchPoints";
        private const string SUPPORT_SECOND_SCREEN = "SupportSecondScreen";
        private const string SECOND_SCREEN_WIDTH = "Screen2Width";
        private const string SECOND_SCREEN_HEIGHT = "Screen2Height";
        private const string SECOND_SCREEN_TOUCH = "Screen2TouchPoints";

        /// <summary>
        /// View model whose KeysMapping collection becomes the keys grid's items source in
        /// Window_Loaded. PopulateKeysMapping refills it, and SaveKeysMapping turns each row into a
        /// Key element.
        /// </summary>
        private KeysConfiguration _keysMappingViewModel = new KeysConfiguration();

        // Map used to store the value of pc keys defined.
        private SortedDictionary<string, int> _pcKeyMap = new SortedDictionary<string, int>();
        /// <summary>
        /// Maps a modifier's display name to a short code, for example "Shift" to "s". The code is
        /// appended after a '+' to a key's FlashValue, and GetControlKey maps it back when the file
        /// is loaded.
        /// </summary>
        private SortedDictionary<string, string> _modifierKeyMap = new SortedDictionary<string, string>();
        /// <summary>
        /// Maps a device key name to its numeric code and is filled by BuildBrewKeys.
        /// SaveKeysMapping rejects a row whose device key is not a key here.
        /// </summary>
        private SortedDictionary<string, int> _brewKeyMap = new SortedDictionary<string, int>();
        /// <summary>
        /// Dirty flag. Edit handlers set it, and it is cleared only by opening a profile or by an
        /// UpdateProfile that reaches its end. New, Open and Exit offer to save when it is set and
        /// a profile is loaded. The build worker saves first and treats a flag still set afterwards
        /// as a failed save.
        /// </summary>
        private bool _needSave = false;
        private bool _isExtendedKeyboard = false;
        /// <summary>
        /// Empty until a profile is created or opened, and handlers compare it with String.Empty to
        /// tell whether a profile is loaded. Profile file paths are built by appending
        /// backslash-separated parts to it.
        /// </summary>
        private string _profileDirectory = String.Empty;
        /// <summary>
        /// Baseline screen size, paired with the native skin size below that fits it. UpdateProfile
        /// grows the native size by however much the entered screen exceeds this baseline. None of
        /// these four fields is assigned anywhere else in this class.
        /// </summary>
        private int _screenWidth = 240;
        private int _screenHeight = 400;
        private int _nativeWidth = 630;
        private int _nativeHeight = 600;
        /// <summary>
        /// The loaded KeysMapping.xml. PopulateKeysMapping replaces it, and SaveKeysMapping edits
        /// it in place. GetEventNode creates its nodes from this same document, which is required
        /// because AppendChild rejects a node created by another XmlDocument.
        /// </summary>
        private XmlDocument _keysMappingDoc = null;
        /// <summary>
        /// Taken from the last folder of the profile path. It names the generated .mxml, .swf,
        /// .profile.xml and .bdpp files and the Release subfolder.
        /// </summary>
        private string _profileName = "MyDevice";
        /// <summary>
        /// Runs BackgroundWorker_DoWork off the UI thread. The constructor attaches its handlers
        /// once.
        /// </summary>
        private BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Platform and release file mappings shown in the file grid. UpdateProfile merges them
        /// into the profile XML, and LoadPlatformContent or a platform selection refills them.
        /// </summary>
        private ObservableCollection<FileMapping> _fileMappingCollection = new ObservableCollection<FileMapping>();
        /// <summary>
        /// The three lookup maps are built before anything reads them, and each builder also fills
        /// its combo box, so each list matches its map. The worker must report progress because the
        /// build drives the progress bar through ReportProgress. Save and the detail tabs stay
        /// disabled until New or Open loads a profile.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            BuildPCKeyList();
            BuildModifierKeys();
            BuildBrewKeys();
            // The grid is bound to this one collection instance. Later code changes its contents
            // rather than replacing it, so the grid keeps showing the current list.
            _fileMappingDataGrid.ItemsSource = FileMappingCollection;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            _worker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
            _saveMenuItem.IsEnabled = false;
            _detailsTabControl.IsEnabled = false;
        }

        /// <summary>
        /// Returns the same instance the file grid is bound to, so items added through this
        /// property appear in the grid.
        /// </summary>
        public ObservableCollection<FileMapping> FileMappingCollection
        {
            get 
            {
                return _fileMappingCollection;
            }
        }

        /// <summary>
        /// Writes the keys mapping from the UI. Returns false when nothing was written.
        /// </summary>
        private bool SaveKeysMapping()
        {
            // Rebuilds the KeyboardDefinition element of the loaded keys mapping from the UI and
            // writes it to swf\src\assets\KeysMapping.xml. It depends on PopulateKeysMapping
            // having loaded a document: a freshly created empty document has no such element.
            // UpdateProfile calls this method and leaves the profile dirty when it returns false.
            if (_keysMappingDoc == null)
            {
                _keysMappingDoc = new XmlDocument();
            }

            // The existing KeyboardDefinition root is wiped and rebuilt from the UI on each save.
            // If the loaded document has no such root, nothing is written and false is returned.
            XmlNode  xmlNode = _keysMappingDoc.SelectSingleNode(KEYBOARD_DEFINITION_NODE);
            if (xmlNode != null)
            {
                // RemoveAll drops the element's attributes and its children, so every attribute
                // below is created anew. A return false later in this method leaves the in-memory
                // document partly rebuilt, but no file is written.
                xmlNode.RemoveAll();
                XmlAttribute keyBoardTypeAttribute = _keysMappingDoc.CreateAttribute(IS_EXTENDED_KEYBOARD);
                // IsChecked is a nullable bool, so comparing it with true treats an indeterminate
                // (null) state the same as unchecked.
                if (_supportExtendedKeyBoard.IsChecked == true)
                {
                    keyBoardTypeAttribute.Value = "true";
                }
                else
                {
                    keyBoardTypeAttribute.Value = "false";
                }
                xmlNode.Attributes.Append(keyBoardTypeAttribute);

                // form factor
                XmlAttribute formFactorAttribute = _keysMappingDoc.CreateAttribute(FORM_FACTOR);
                // Slider is used only when candy bar is not checked. Anything else, including no
                // box checked, is written as Flip, which PopulateKeysMapping reads back into the
                // flip-phone box.
                if (_candyBarCheckBox.IsChecked == true)
                {
                    formFactorAttribute.Value = "CandyBar";
                }
                else
                {
                    if (_sliderCheckBox.IsChecked == true)
                    {
                        formFactorAttribute.Value = "Slider";
                    }
                    else
                    {
                        formFactorAttribute.Value = "Flip";
                    }
                }
                xmlNode.Attributes.Append(formFactorAttribute);

                // support rotation
                XmlAttribute rotationAttribute = _keysMappingDoc.CreateAttribute(SUPPORT_ROTATION);
                if (_rotationCheckBox.IsChecked == true)
                {
                    rotationAttribute.Value = "true";
                }
                else
                {
                    rotationAttribute.Value = "false";
                }
                xmlNode.Attributes.Append(rotationAttribute);

                // width
                XmlAttribute widthAttrib = _keysMappingDoc.CreateAttribute(WIDTH_TAG);
                // An invalid width is logged and its attribute is left out, but the save goes on.
                // The written file then has no Width, and on the next open PopulateKeysMapping
                // keeps the text box's current value.
                if (IsValidIntegerString(_screenWidthTextBox.Text) == true)
                {
                    widthAttrib.Value = _screenWidthTextBox.Text;
                    xmlNode.Attributes.Append(widthAttrib);
                }
                else
                {
                    UpdateLog("Error! Screen width must be valid integer string.");
                }

                // height
                XmlAttribute heightAttrib = _keysMappingDoc.CreateAttribute(HEIGHT_TAG);
                if (IsValidIntegerString(_screenHeightTextBox.Text) == true)
                {
                    heightAttrib.Value = _screenHeightTextBox.Text;
                    xmlNode.Attributes.Append(heightAttrib);
                }
                else
                {
                    UpdateLog("Error! Screen height must be valid integer string.");
                }

                XmlAttribute touchPointsAttrib = _keysMappingDoc.CreateAttribute(TOUCH_POINTS_TAG);
                if (IsValidIntegerString(_touchPointsTextBox.Text) == true)
                {
                    touchPointsAttrib.Value = _touchPointsTextBox.Text;
                    xmlNode.Attributes.Append(touchPointsAttrib);
                }
                else
                {
                    UpdateLog("Error! touch points must be valid integer string.");
                }

                XmlAttribute secondScreenAttrib = _keysMappingDoc.CreateAttribute(SUPPORT_SECOND_SCREEN);
                // The three second-screen values are written without checking them. UpdateProfile
                // has already returned before calling this method when the box is checked and any
                // of them is not an integer.
                if (_supportSecondScreenCheckBox.IsChecked == true)
                {
                    secondScreenAttrib.Value = "true";
                    XmlAttribute second_width = _keysMappingDoc.CreateAttribute(SECOND_SCREEN_WIDTH);
                    second_width.Value = _screen2WidthTextBox.Text;
                    xmlNode.Attributes.Append(second_width);

                    XmlAttribute second_Height = _keysMappingDoc.CreateAttribute(SECOND_SCREEN_HEIGHT);
                    second_Height.Value = _screen2HeightTextBox.Text;
                    xmlNode.Attributes.Append(second_Height);

                    XmlAttribute second_touch = _keysMappingDoc.CreateAttribute(SECOND_SCREEN_TOUCH);
                    second_touch.Value = _screen2TouchPointsTextBox.Text;
                    xmlNode.Attributes.Append(second_touch);
                }
                else
                {
                    secondScreenAttrib.Value = "false";
                }
                    xmlNode.Attributes.Append(secondScreenAttrib);

                // Each grid row becomes one Key element. FlashValue is the numeric PC key code
                // plus an optional "+code" suffix. For example, "Left" with "Ctrl" gives "37+c"
                // plus ctrlKey="Ctrl", and "Numpad +" gives "107": the plus sign is in the name,
                // not the number, so splitting on '+' during loading stays unambiguous.
                foreach (KeyMap _keyMap in _keysMappingViewModel.KeysMapping)
                {
                    XmlNode keyNode = _keysMappingDoc.CreateNode(XmlNodeType.Element, "Key", null);

                    XmlAttribute pcKeyAttribute = _keysMappingDoc.CreateAttribute(PCKEY);
                    pcKeyAttribute.Value = _keyMap.PCKey;
                    keyNode.Attributes.Append(pcKeyAttribute);

                    XmlAttribute flashValueAttribute = _keysMappingDoc.CreateAttribute(FLASH_VALUE);
                    // A name in the combo box text that is not in the PC key map stops the save at
                    // this row. Rows appended before it remain only in memory.
                    if (_pcKeyMap.ContainsKey(_keyMap.PCKey) == true)
                    {
                        string modifierValue = String.Empty;
                        // A modifier name outside the map, including an empty one, is dropped
                        // without a message, and the key is saved without a modifier.
                        if (_modifierKeyMap.ContainsKey(_keyMap.ControlKey) == true)
                        {
                            // the modifier keys are kept separate from the key code.
                            modifierValue = "+" + _modifierKeyMap[_keyMap.ControlKey];
                            XmlAttribute modifierKeyCode = _keysMappingDoc.CreateAttribute(CONTROL_KEY);
                            modifierKeyCode.Value = _keyMap.ControlKey;
                            keyNode.Attributes.Append(modifierKeyCode);
                        }

                        flashValueAttribute.Value = _pcKeyMap[_keyMap.PCKey].ToString() + modifierValue;
                    }
                    else
                    {
                        UpdateLog("Invalid pc key name " + _keyMap.PCKey + ", please only use the name from the comboBox.");
                        return false;
                    }
                    keyNode.Attributes.Append(flashValueAttribute);

                    // DeviceKey stores the word form of four symbol keys, while the code lookup
                    // below uses the symbol itself. For example, ">" is saved as "GreaterThan"
                    // with BrewKeyCode 62.
                    XmlAttribute brewKeyNameAttribute = _keysMappingDoc.CreateAttribute(DEVICE_KEY);
                    String symbolName = GetStringFromSymbol(_keyMap.BrewKey);
                    brewKeyNameAttribute.Value = symbolName;
                    keyNode.Attributes.Append(brewKeyNameAttribute);

                    XmlAttribute brewKeyCodeAttribute = _keysMappingDoc.CreateAttribute(BREW_KEY_CODE);
                    if (_brewKeyMap.ContainsKey(_keyMap.BrewKey) == true)
                    {
                        brewKeyCodeAttribute.Value = _brewKeyMap[_keyMap.BrewKey].ToString();
                    }
                    else
                    {
                        UpdateLog("Invalid brew key name " + _keyMap.BrewKey + ", please only use the name from the comboBox.");
                        return false;
                    }
                    keyNode.Attributes.Append(brewKeyCodeAttribute);
                    xmlNode.AppendChild(keyNode);
                }

                // Simulated events are appended after all Key elements. GetEventNode returns null
                // for an unmapped PC key, and that event is then left out without stopping the
                // save.
                if (_flip.IsChecked == true)
                {
                    XmlNode flipPhoneNode = GetEventNode("Flip");
                    if (flipPhoneNode != null)
                    {
                        xmlNode.AppendChild(flipPhoneNode);
                    }
                }

                if (_headPhoneCheckBox.IsChecked == true)
                {
                    XmlNode headPhoneNode = GetEventNode("HeadPhone");
                    if (headPhoneNode != null)
                    {
                        xmlNode.AppendChild(headPhoneNode);
                    }
                }

                if (_mmcCardCheckBox.IsChecked == true)
                {
                    XmlNode mmcNode = GetEventNode("MMC");
                    if (mmcNode != null)
                    {
                        xmlNode.AppendChild(mmcNode);
                    }
                }

                // FileMode.Create truncates an existing file, so the file ends up holding exactly
                // the rebuilt document.
                string keyMappingPath = _profileDirectory + "\\swf\\src\\assets\\KeysMapping.xml";
                FileStream fs = new FileStream(keyMappingPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                _keysMappingDoc.Save(fs);
                fs.Close();
                return true;
            }
            UpdateLog("Error! The keys mapping has no " + KEYBOARD_DEFINITION_NODE + " node.");
            return false;
        }

        /// <summary>
        /// Builds a SimEvent element for Flip, HeadPhone or MMC from the key named in that event's
        /// text box, with a fixed event code for each event. FlashValue here is the plain PC key
        /// code and never carries a modifier. For an unknown event name or a key name not in the PC
        /// key map, it logs and returns null.
        /// </summary>
        private XmlNode GetEventNode(string eventName)
        {
            XmlNode eventNode = _keysMappingDoc.CreateNode(XmlNodeType.Element, "SimEvent", null);
            XmlAttribute pcKeyAttribute = _keysMappingDoc.CreateAttribute(PCKEY);
            string keyString = String.Empty;
            string keyCode = "0";
            string eventValue = "0";
            if (eventName == "Flip")
            {
                keyString = _flipKeyTextBox.Text;
                eventValue = "0x500";
            }
            else if (eventName == "HeadPhone")
            {
                keyString = _headPhoneKeyTextBox.Text;
                eventValue = "0x503";
            }
            else if (eventName == "MMC")
            {
                keyString = _mmcKeyTextBox.Text;
                eventValue = "0x01073286";
            }
            else
            {
                UpdateLog("Error!, invalid brew event.");
                return null;
            }
            
            // The dictionary indexer throws KeyNotFoundException for a missing name and
            // ArgumentNullException for a null one, and the catch handles both.
            try
            {
                keyCode = _pcKeyMap[keyString].ToString();
            }
            catch
            {
                UpdateLog("Error! Invalid pc key mapping for the event.");
                return null;
            }
            pcKeyAttribute.Value = keyString;
            eventNode.Attributes.Append(pcKeyAttribute);
            XmlAttribute flashValueAttribute = _keysMappingDoc.CreateAttribute(FLASH_VALUE);
            flashValueAttribute.Value = keyCode;
            eventNode.Attributes.Append(flashValueAttribute);

            XmlAttribute eventAttribute = _keysMappingDoc.CreateAttribute(BREW_EVENT);
            eventAttribute.Value = eventName;
            eventNode.Attributes.Append(eventAttribute);


            XmlAttribute eventCodeAttribute = _keysMappingDoc.CreateAttribute(EVENT_CODE);
            eventCodeAttribute.Value = eventValue;
            eventNode.Attributes.Append(eventCodeAttribute);

            return eventNode;
        }

        /// <summary>
        /// Load the keys mapping from the profile.
        /// </summary>
        private void PopulateKeysMapping(bool opening)
        {
            // Reloads the keys grid and the KeyboardDefinition document from
            // swf\src\assets\KeysMapping.xml. With opening true it also restores form factor,
            // rotation, screen sizes, touch points and second-screen settings. Otherwise those
            // controls keep their values, which is what New and the extended-keyboard toggle rely
            // on. The grid is cleared and the document replaced before the file check, so a
            // missing file leaves an empty grid and a document that SaveKeysMapping will reject.
            _keysMappingViewModel.KeysMapping.Clear();

            _keysMappingDoc = new XmlDocument();
            string keyMappingPath = this._profileDirectory + "\\swf\\src\\assets\\KeysMapping.xml";

            if (File.Exists(keyMappingPath) == false)
            {
                UpdateLog("Error, " + keyMappingPath + " is missing.");
                return;
            }

            FileStream fs = new FileStream(keyMappingPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            _keysMappingDoc.Load(fs);
            fs.Close();

            // A bare name evaluated from the document node matches the root element only when that
            // element is named KeyboardDefinition.
            XmlNode keyboardnode = _keysMappingDoc.SelectSingleNode(KEYBOARD_DEFINITION_NODE);
            if (keyboardnode != null)
            {
                // Form factor is restored before the SimEvent loop below, because a Flip event is
                // applied only when the flip-phone or slider box is checked.
                if (opening == true)
                {
                    XmlAttribute formFactorAttribute = keyboardnode.Attributes[FORM_FACTOR];
                    if (formFactorAttribute != null)
                    {
                        if (formFactorAttribute.Value == "CandyBar")
                        {
                            _candyBarCheckBox.IsChecked = true;
                        }
                        else if (formFactorAttribute.Value == "Slider")
                        {
                            _sliderCheckBox.IsChecked = true;
                            _flip.IsEnabled = true;
                            _flipKeyTextBox.IsEnabled = true;
                        }
                        else
                        {
                            _flipPhoneCheckBox.IsChecked = true;
                            _flip.IsEnabled = true;
                            _flipKeyTextBox.IsEnabled = true;
                        }
                    }

                    XmlAttribute rotationAttribute = keyboardnode.Attributes[SUPPORT_ROTATION];
                    if (rotationAttribute != null)
                    {
                        if (rotationAttribute.Value == "true")
                        {
                            _rotationCheckBox.IsChecked = true;
                        }
                        else
                        {
                             _rotationCheckBox.IsChecked = false;
                        }
                    }
                    
                    // Width and height are copied only when they parse as 32-bit integers.
                    // Otherwise the text boxes keep their current text.
                    XmlAttribute widthAttribute = keyboardnode.Attributes[WIDTH_TAG];
                    if (widthAttribute != null)
                    {
                        int width = 0;
                        if (Int32.TryParse(widthAttribute.Value, out width))
                        {
                            _screenWidthTextBox.Text = widthAttribute.Value;
                        }
                    }

                    XmlAttribute heightAttribute = keyboardnode.Attributes[HEIGHT_TAG];
                    if (heightAttribute != null)
                    {
                        int height = 0;
                        if (Int32.TryParse(heightAttribute.Value, out height))
                        {
                            _screenHeightTextBox.Text = heightAttribute.Value;
                        }
                    }

                    XmlAttribute touchPointsAttribute = keyboardnode.Attributes[TOUCH_POINTS_TAG];
                    if ((touchPointsAttribute != null) && (IsValidIntegerString(touchPointsAttribute.Value) == true))
                    {
                        _touchPointsTextBox.Text = touchPointsAttribute.Value;
                    }

                    XmlAttribute secondScreenAttribute = keyboardnode.Attributes[SUPPORT_SECOND_SCREEN];
                    if (secondScreenAttribute != null)
                    {
                        if (secondScreenAttribute.Value == "true")
                        {
                            _supportSecondScreenCheckBox.IsChecked = true;
                            _screen2WidthTextBox.IsEnabled = true;
                            _screen2HeightTextBox.IsEnabled = true;
                            _screen2TouchPointsTextBox.IsEnabled = true;

                            XmlAttribute second_width = keyboardnode.Attributes[SECOND_SCREEN_WIDTH];
                            if ((second_width != null) && (IsValidIntegerString(second_width.Value) == true))
                            {
                                _screen2WidthTextBox.Text = second_width.Value;
                            }

                            XmlAttribute second_Height = keyboardnode.Attributes[SECOND_SCREEN_HEIGHT];
                            if ((second_Height != null) && (IsValidIntegerString(second_Height.Value) == true))
                            {
                                _screen2HeightTextBox.Text = second_Height.Value;
                            }

                            XmlAttribute second_touch = keyboardnode.Attributes[SECOND_SCREEN_TOUCH];
                            if ((second_touch != null) && (IsValidIntegerString(second_touch.Value) == true))
                            {
                                _screen2TouchPointsTextBox.Text = second_touch.Value;
                            }
                        }
                        else
                        {
                            _supportSecondScreenCheckBox.IsChecked = false;
                            _screen2WidthTextBox.IsEnabled = false;
                            _screen2HeightTextBox.IsEnabled = false;
                            _screen2TouchPointsTextBox.IsEnabled = false;
                        }
                    }
                }

                // Only the exact strings "false" and "true" change the checkbox, and only when its
                // state differs. Setting IsChecked from code raises no Click, so
                // _supportExtendedKeyBoard_Click does not run and the file mappings are left
                // alone.
                if (keyboardnode.Attributes[IS_EXTENDED_KEYBOARD].Value == "false")
                {
                    if (_supportExtendedKeyBoard.IsChecked == true)
                    {
                        _supportExtendedKeyBoard.IsChecked = false;
                    }
                }
                else
                {
                    if (_supportExtendedKeyBoard.IsChecked == false && keyboardnode.Attributes[IS_EXTENDED_KEYBOARD].Value == "true")
                    {
                        _supportExtendedKeyBoard.IsChecked = true;
                    }
                }

                // The XPath is absolute, so it selects the Key children of the document's root
                // element, whatever node it is called on.
                XmlNodeList keyNodes = keyboardnode.SelectNodes("/KeyboardDefinition/Key");
                foreach (XmlNode _keyNode in keyNodes)
                {
                    if  (_keyNode.Attributes == null)
                    {
                        continue;
                    }
                    string flashValue = _keyNode.Attributes[FLASH_VALUE].Value;
                    // The part before '+' is ignored, because the row takes its PC key name from
                    // the PCKey attribute. Only the modifier code after '+' is used: "37+s" gives
                    // the modifier "Shift".
                    string[] flashValues = flashValue.Split('+');
                    string pcKeyValue = _keyNode.Attributes[PCKEY].Value;
                    string modifierKey = String.Empty;
                    if (flashValues.Length > 1)
                    {
                        modifierKey = GetControlKey(flashValues[1]);
                    }
                    
                    // The word forms stored in DeviceKey are turned back into symbols, so the row
                    // matches the entries in the device key combo box.
                    string brewKeyValue = GetSymbolKey(_keyNode.Attributes[DEVICE_KEY].Value);
                    _keysMappingViewModel.KeysMapping.Add(new KeyMap(pcKeyValue, modifierKey, brewKeyValue));
                }
                // Events found in the file check their boxes and fill their key text boxes. Boxes
                // for events absent from the file are not cleared here.
                XmlNodeList eventNodes = keyboardnode.SelectNodes("/KeyboardDefinition/SimEvent");
                foreach (XmlNode _eventNode in eventNodes)
                {
                    XmlAttribute eventAttribute = _eventNode.Attributes[BREW_EVENT];
                    if (eventAttribute != null)
                    {
                        if (eventAttribute.Value == "Flip")
                        {
                            if ((_flipPhoneCheckBox.IsChecked == true) ||
                                (_sliderCheckBox.IsChecked == true))
                            {
                                _flip.IsChecked = true;
                                if (_eventNode.Attributes[PCKEY] != null)
                                {
                                    _flipKeyTextBox.Text = _eventNode.Attributes[PCKEY].Value;
                                } else
                                {
                                    UpdateLog("Error! No PC key mapped for Flip event.");
                                }
                            }
                        }
                        if (eventAttribute.Value == "HeadPhone")
                        {
                            _headPhoneCheckBox.IsChecked = true;
                            if (_eventNode.Attributes[PCKEY] != null)
                            {
                                _headPhoneKeyTextBox.Text = _eventNode.Attributes[PCKEY].Value;
                            }
                            else
                            {
                                UpdateLog("Error! No PC key mapped for HeadPhone event.");
                            }

                        } else if (eventAttribute.Value == "MMC")
                        {
                            _mmcCardCheckBox.IsChecked = true;
                            if (_eventNode.Attributes[PCKEY] != null)
                            {
                                _mmcKeyTextBox.Text = _eventNode.Attributes[PCKEY].Value;
                            }
                            else
                            {
                                UpdateLog("Error! No PC key mapped for MMC insert/remove event.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of GetStringFromSymbol. It turns the word stored in DeviceKey back into the
        /// symbol used by the device key map and combo box, for example "LessThan" to "&lt;". Other
        /// names pass through unchanged.
        /// </summary>
        private string GetSymbolKey(string keyName)
        {
            // because > actually represent the key name GreaterThan and < represents the key name of LessThan,
            // we need to manually swap it here
            if (keyName == "GreaterThan")
            {
                keyName = ">";
            }

            if (keyName == "LessThan")
            {
                keyName = "<";
            }

            if (keyName == "and")
            {
                keyName = "&";
            }

            if (keyName == "quote")
            {
                keyName = "\"";
            }

            return keyName;
        }

        /// <summary>
        /// Turns the four symbol device keys into the words written to DeviceKey, for example
        /// "&amp;" to "and". SaveKeysMapping applies it, and GetSymbolKey undoes it on load.
        /// </summary>
        private string GetStringFromSymbol(string keyString)
        {
            if (keyString == ">")
            {
                keyString = "GreaterThan";
            }

            if (keyString == "<")
            {
                keyString = "LessThan";
            }

            if (keyString == "&")
            {
                keyString = "and";
            }

            if (keyString == "\"")
            {
                keyString = "quote";
            }
            return keyString;
        }

        /// <summary>
        /// Binds the keys grid and lists the kit manager's platforms whose names start with '1'.
        /// defaultItemIndex counts only the listed entries, so it indexes the combo box, not the
        /// platform array. Setting SelectedIndex raises SelectionChanged, which at this point sees
        /// an empty file map, loads the template's platform files and marks the window dirty.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _keysmappingDataGrid.ItemsSource = _keysMappingViewModel.KeysMapping;
                
            KitManagement.Core.Platform[] platforms = KitManagement.Core.KitManager.GetPlatforms();
            int index = 0;
            int defaultItemIndex = 0;
            foreach (Platform _platform in platforms)
            {
                if (_platform.Name[0] != '1')
                {
                    continue;
                }

                this._platformVersionComboBox.Items.Add(_platform.Name);
                if (_platform.IsDefault == true)
                {
                    defaultItemIndex = index;
                }

                index++;
            }

            if (platforms.Length > defaultItemIndex)
            {
                _platformVersionComboBox.SelectedIndex = defaultItemIndex;
            }
        }
        /// <summary>
        /// Collects available Key Codes to be used in simulator.
        /// </summary>
        private void BuildPCKeyList()
        {
           // write down the navigation/char keys, most of them are not ASCII based.
           // Since they don't have unified value to represent in java and as3, they are hardcoded for now.
           _pcKeyMap.Add("Left", 37);
           // Maps PC key names to the numeric codes written as FlashValue. SortedDictionary orders
           // its keys, so the combo box lists names in sorted order rather than in the order
           // added. A repeated name would make Add throw inside the constructor.
           _pcKeyMap.Add("Up", 38);
           _pcKeyMap.Add("Right", 39);
           _pcKeyMap.Add("Down", 40);
           _pcKeyMap.Add("Backspace", 8);
           _pcKeyMap.Add("End", 35);
           _pcKeyMap.Add("Home", 36);
           _pcKeyMap.Add("Insert", 45);
           _pcKeyMap.Add("Delete", 46);
           _pcKeyMap.Add("Page Up", 33);
           _pcKeyMap.Add("Page Down", 34);
           _pcKeyMap.Add("Enter", 13);

           // One loop adds both kinds of digit: '0' to '9' get 48 to 57, and "NumPad 0" to "NumPad
           // 9" get 96 to 105. For example, "NumPad 3" gets 51 + 48 = 99.
           for (int i = 48; i <= 57; i++)
           {
               string keyString = new string((char)i, 1);
               _pcKeyMap.Add(keyString, i);
               keyString = "NumPad " + keyString;
               _pcKeyMap.Add(keyString, i + 48);
           }

            // write down the A_Z keys
           for (int i = 65; i <= 90; i++)
           {
               string keyString = new string((char)i, 1);
               _pcKeyMap.Add(keyString, i);
           }

           // Numpad +, -, *, /, .
           _pcKeyMap.Add("Numpad +", 107);
           _pcKeyMap.Add("Numpad -", 109);
           _pcKeyMap.Add("NumPad *", 106);
           _pcKeyMap.Add("Numpad /", 111);
           _pcKeyMap.Add("Numpad .", 110);

           _pcKeyMap.Add("Space", 32);
           _pcKeyMap.Add("-", 189);
           _pcKeyMap.Add("=", 187);
           _pcKeyMap.Add(";", 186);
           _pcKeyMap.Add("'", 222);
           _pcKeyMap.Add(",", 188);
           _pcKeyMap.Add(".", 190);
           _pcKeyMap.Add("[", 219);
           _pcKeyMap.Add("]", 221);
           _pcKeyMap.Add("/", 191);
           _pcKeyMap.Add("\\", 220);

           _pcKeyMap.Add("Shift", 16);
           _pcKeyMap.Add("CapLock", 20);
           _pcKeyMap.Add("Control", 17);
           // Function keys get i + 111, so F1 is 112 and F15 is 126. F10 is skipped, so 121 is not
           // assigned.
           for (int i = 1; i < 16; i++)
           {
               if (i == 10)
               {
                   continue;
               }
               string keyString = "F" + i.ToString();
               _pcKeyMap.Add(keyString, i + 111);
           }

           // Fills the PC key combo box from the sorted names. Names that are not in this map are
           // rejected only when SaveKeysMapping runs.
           foreach (string key in _pcKeyMap.Keys)
           {
               PCKeysComboBox.Items.Add(key);
           }
        }

        /// <summary>
        /// The short codes must stay distinct, because GetControlKey maps a code back to its name
        /// by scanning the values.
        /// </summary>
        private void BuildModifierKeys()
        {
            _modifierKeyMap.Add("Ctrl", "c");
            _modifierKeyMap.Add("Shift", "s");
            _modifierKeyMap.Add("Caps Lock", "cl");
            foreach (string key in _modifierKeyMap.Keys)
            {
                ModifierKeysComboBox.Items.Add(key);
            }
        }

        /// <summary>
        /// Reverse lookup by a linear scan over the map. An unknown code returns an empty string,
        /// so that key loads without a modifier.
        /// </summary>
        private string GetControlKey(string modifierKey)
        {
            string modifier = String.Empty;
            foreach (string mKey in _modifierKeyMap.Keys)
            {
                if (_modifierKeyMap[mKey] == modifierKey)
                {
                    modifier = mKey;
                }
            }
            return modifier;
        }

        /// <summary>
        /// Collects available Key Codes to be used on the device.
        /// </summary>
        private void BuildBrewKeys()
        {
             // Maps device key names to the codes written as BrewKeyCode. The numbered keys take
             // consecutive codes: AVK_0 is 57377 and AVK_9 is 57386. The names and ranges added
             // below do not overlap one another, which matters because Add throws on a duplicate
             // during construction.
             string keyString = "AVK_";

             for (int i = 0; i < 10; i++)
             {
                 _brewKeyMap.Add(keyString + i.ToString(), 57377 + i);
             }

            _brewKeyMap.Add(keyString + "STAR", 57387);
            _brewKeyMap.Add(keyString + "POUND", 57388);
            _brewKeyMap.Add(keyString + "POWER", 57389);
            _brewKeyMap.Add(keyString + "END", 57390);
            _brewKeyMap.Add(keyString + "SEND", 57391);
            _brewKeyMap.Add(keyString + "CLR", 57392);
            _brewKeyMap.Add(keyString + "UP", 57393);
            _brewKeyMap.Add(keyString + "DOWN", 57394);
            _brewKeyMap.Add(keyString + "LEFT", 57395);
            _brewKeyMap.Add(keyString + "RIGHT", 57396);
            _brewKeyMap.Add(keyString + "SELECT", 57397);
            _brewKeyMap.Add(keyString + "SOFT1", 57398);
            _brewKeyMap.Add(keyString + "SOFT2", 57399);
            _brewKeyMap.Add(keyString + "SOFT3", 57400);
            _brewKeyMap.Add(keyString + "SOFT4", 57401);
            _brewKeyMap.Add(keyString + "SPACE", 57473);
            _brewKeyMap.Add(keyString + "VOLUME_UP", 57415);
            _brewKeyMap.Add(keyString + "VOLUME_DOWN", 57416);
            _brewKeyMap.Add(keyString + "FUNCTION1", 57402);
            _brewKeyMap.Add(keyString + "FUNCTION2", 57403);
            _brewKeyMap.Add(keyString + "FUNCTION3", 57404);
            _brewKeyMap.Add(keyString + "FUNCTION", 57405);
            _brewKeyMap.Add(keyString + "MENU", 57406);
            _brewKeyMap.Add(keyString + "INFO", 57407);
            _brewKeyMap.Add(keyString + "SHIFT", 57408);
            _brewKeyMap.Add(keyString + "LSHIFT", 57422);
            _brewKeyMap.Add(keyString + "RSHIFT", 57423);
            _brewKeyMap.Add(keyString + "MESSAGE", 57409);
            _brewKeyMap.Add(keyString + "MUTE", 57410);
            _brewKeyMap.Add(keyString + "STORE", 57411);
            _brewKeyMap.Add(keyString + "RECALL", 57412);
            _brewKeyMap.Add(keyString + "PUNC1", 57413);
            _brewKeyMap.Add(keyString + "PUNC2", 57414);
            _brewKeyMap.Add(keyString + "SPEAKER", 57419);
            _brewKeyMap.Add(keyString + "CAPLK", 57428);
            _brewKeyMap.Add(keyString + "SYMBOL", 57471);
            _brewKeyMap.Add(keyString + "LCTRL", 57424);
            _brewKeyMap.Add(keyString + "RCTRL", 57425);
            _brewKeyMap.Add(keyString + "LALT", 57426);
            _brewKeyMap.Add(keyString + "RALT", 57427);
            _brewKeyMap.Add(keyString + "SCRLK", 57429);
            _brewKeyMap.Add(keyString + "NUMLK", 57430);
            _brewKeyMap.Add(keyString + "PRSCRN", 57435);
            _brewKeyMap.Add(keyString + "BREAK", 57436);
            _brewKeyMap.Add(keyString + "TXINSERT", 57437);
            _brewKeyMap.Add(keyString + "TXDELETE", 57438);
            _brewKeyMap.Add(keyString + "TXHOME", 57439);
            _brewKeyMap.Add(keyString + "TXEND", 57440);
            _brewKeyMap.Add(keyString + "TXPGUP", 57441);
            _brewKeyMap.Add(keyString + "TXPGDOWN", 57442);
            _brewKeyMap.Add(keyString + "PTT", 57421);
            _brewKeyMap.Add(keyString + "CAMERA", 57451);
            _brewKeyMap.Add(keyString + "VIDEO_PHONE", 57452);
            _brewKeyMap.Add(keyString + "APP_SWITCH", 57453);
            _brewKeyMap.Add(keyString + "PLAY", 57454);
            _brewKeyMap.Add(keyString + "PAUSE", 57455);
            _brewKeyMap.Add(keyString + "SKIP_FWD", 57456);
            _brewKeyMap.Add(keyString + "SKIP_RWD", 57457);
            _brewKeyMap.Add(keyString + "FFWD", 57458);
            _brewKeyMap.Add(keyString + "RWD", 57459);
            _brewKeyMap.Add(keyString + "STOP", 57460);
            _brewKeyMap.Add(keyString + "HEADSET_FUNC", 57461);
            _brewKeyMap.Add(keyString + "ENTER", 57472); 

            // Each letter gets two names that share one code, the lowercase character's code.
            // "AVK_A" and "a" both map to 65 + 32 = 97.
            for (int i = 65; i <= 90; i++)
            {
                _brewKeyMap.Add(keyString + new string((char)i, 1), i + 32);
                _brewKeyMap.Add(new string((char)(i + 32), 1), i + 32);
            }
            // Printable ASCII symbols and digits map to their own character codes, for example "!"
            // to 33, "0" to 48, ">" to 62 and "[" to 91. These symbol entries are the ones that
            // GetStringFromSymbol and GetSymbolKey translate.
            for (int i = 33; i <= 47; i++)
            {
                _brewKeyMap.Add(new string((char)i, 1), i );
            }
            for (int i = 48; i <= 64; i++)
            {
                _brewKeyMap.Add(new string((char)i, 1), i);
            }
            for (int i = 91; i <= 96; i++)
            {
                _brewKeyMap.Add(new string((char)i, 1), i);
            }

            // The combo box receives the names in the dictionary's sorted order.
            foreach (string key in _brewKeyMap.Keys)
            {
                BrewKeysComboBox.Items.Add(key);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Creates a profile. It offers to save the current one, requires mxmlc on PATH, asks for a
        /// directory, copies ProfileTemplate into it, adds swfobject.js and the skin utilities
        /// library, and loads the template's keys mapping. A failure after the directory is
        /// switched restores the previous directory, and the name once it has changed; files copied
        /// before the failure stay in place. The new profile starts dirty with build disabled.
        /// </summary>
        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((_profileDirectory != String.Empty) && (_needSave == true))
            {
                //prompts the user if they want to save
                MessageBoxResult messageBoxResult = MessageBox.Show("Do you want to save the profile you are editing?", "Alert", MessageBoxButton.YesNo);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    UpdateProfile();
                }
            }
            // FindFileInExePath returns the PATH directory holding mxmlc.exe, ending in a
            // separator, or null. That directory is used again below to locate swfobject.js.
            string mxmlPath = FindFileInExePath("mxmlc.exe");
            if (mxmlPath == null)
            {

                MessageBox.Show("Must have Flex 3.0 or above SDK installed, and add the flex SDK /bin directory to the path.", "Error, Can't find Flex SDK", MessageBoxButton.OK);
                return;
            }
            CreateNewProfile newProfileWindow = new CreateNewProfile();
            newProfileWindow.ShowDialog();

            // An empty ProfilePath from the dialog leaves the current profile and every field
            // unchanged.
            if (newProfileWindow.ProfilePath != String.Empty)
            {
                // "ProfileTemplate" is a relative path, so it is resolved against the process's
                // current directory, not the executable's folder.
                if (System.IO.Directory.Exists("ProfileTemplate") == true)
                {
                    string oldprofileDir = _profileDirectory;
                    string oldName = _profileName;
                    _profileDirectory = newProfileWindow.ProfilePath;
                    // A swf folder marks an existing profile project. Creating over it is refused,
                    // and the profile being edited, if any, stays the current one.
                    if (System.IO.Directory.Exists(_profileDirectory + "\\swf") == true)
                    {
                        UpdateLog("Can't create new profile in this directory, there is an existing profile project in this directory.");
                        _profileDirectory = oldprofileDir;
                        return;
                    }
                    // UpdateProfile and the platform selection look in the profile directory for
                    // SkinTemplate.mxml and the Template*.profile.xml files before falling back to
                    // copies beside the executable. Copies placed here therefore take precedence.
                    FileSystem.CopyDirectory("ProfileTemplate", _profileDirectory, true);

                    // copy the swfobject.js from flex/templates/swfobject to the profile's swf/html-template, 
                    // so it can be integrated with the profile.
                    string swfObjectPath = _profileDirectory + "\\swf\\html-template\\swfobject.js";
                    if (File.Exists(swfObjectPath) == false)
                    {
                        // Path.GetDirectoryName drops the trailing separator, and the last folder
                        // is then cut off. For "C:\sdk\bin\", the source becomes
                        // "C:\sdk\templates\swfobject\swfobject.js".
                        string currentDir = Path.GetDirectoryName(mxmlPath);
                        if ((currentDir != string.Empty) || (currentDir != null))
                        {
                            int lastSlash = currentDir.LastIndexOf("\\");
                            if (lastSlash >= 0)
                            {
                                String swfobject_src = currentDir.Substring(0, lastSlash) + "\\templates\\swfobject\\swfobject.js";
                                if (File.Exists(swfobject_src) == true)
                                {
                                    File.Copy(swfobject_src, swfObjectPath);
                                }
                                else
                                {
                                    UpdateLog("Missing file! Please copy swfobject.js from Flex SDK\\templates\\swfobject to %brewmp_toolset%\\bin\\ProfileTemplate\\swf\\html-template");
                                    _profileDirectory = oldprofileDir;
                                    return;
                                }
                            }
                        } 
                    }

                    // grab the profile Name, which is the last directory of the profile path, it will also be the device name, the SWF name, and the label
                    int last_folder = _profileDirectory.LastIndexOf("\\");
                    // LastIndexOf returns -1 when there is no backslash, and -1 + 1 = 0 then keeps
                    // the whole path as the name. For "D:\skins\MyPhone", the name is "MyPhone".
                    _profileName = _profileDirectory.Substring(last_folder + 1);

                    // swf\libs receives the library that the build passes to mxmlc through
                    // -include-libraries=..\libs\..., a path relative to swf\src.
                    if (System.IO.Directory.Exists(_profileDirectory + "\\swf\\libs") == false)
                    {
                        System.IO.Directory.CreateDirectory(_profileDirectory + "\\swf\\libs");
                    }
                    // The library is looked for first under the folder named by the BREWMP_TOOLSET
                    // environment variable, then beside the executable. When both are missing, the
                    // directory and name are restored, but the copied template stays.
                    String mukluk_toolset = "BREWMP_TOOLSET";
                    String mukluk_path = System.Environment.GetEnvironmentVariable(mukluk_toolset);
                    string swclib = mukluk_path + "\\bin\\BrewMPDeviceSkinUtilities4.0.0.swc";
                    if (File.Exists(swclib) == true)
                    {
                        System.IO.File.Copy(swclib, _profileDirectory + "\\swf\\libs\\BrewMPDeviceSkinUtilities4.0.0.swc", true);
                    }
                    else
                    {
                        swclib = FileSystem.ResolvePath(System.Windows.Forms.Application.ExecutablePath, "./BrewMPDeviceSkinUtilities4.0.0.swc");
                        if (File.Exists(swclib) == true)
                        {
                            System.IO.File.Copy(swclib, _profileDirectory + "\\swf\\libs\\BrewMPDeviceSkinUtilities4.0.0.swc", true);
                        }
                        else
                        {
                            UpdateLog("Can't find BrewMPDeviceSkinUtilities4.0.0.swc in the current toolset.");
                            _profileDirectory = oldprofileDir;
                            _profileName = oldName;
                            return;
                        }
                    }

                    // Loads the template's KeysMapping.xml without touching the form-factor and
                    // screen controls. Their current values are written over the template's on the
                    // first save.
                    PopulateKeysMapping(false);
                    _needSave = true;
                    // Build stays disabled until UpdateProfile succeeds, because the .mxml and
                    // .profile.xml that the build needs are generated by that save.
                    btnBuild.IsEnabled = false;
                    _buildMenuitem.IsEnabled = false;
                    _profilePathTextBox.Text = _profileDirectory;
                    Title = "Profile Creator - " + _profileName;
                    _saveMenuItem.IsEnabled = true;
                    _detailsTabControl.IsEnabled = true;
                    btnSave.IsEnabled = true;
                }
                else
                {
                    UpdateLog("Error! Can't find ProfileTemplate directory.");
                }
            }
        }

        /// <summary>
        /// Opens an existing profile. The name comes from the last folder, and LoadPlatformContent
        /// requires &lt;name&gt;.profile.xml and fills the file map and version.
        /// PopulateKeysMapping(true) then restores the key and device settings. The previous
        /// directory and name are restored when loading fails. A DirectoryNotFoundException thrown
        /// anywhere in the try block is reported as no existing profiles.
        /// </summary>
        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((_profileDirectory != String.Empty) && (_needSave == true))
            {
                //prompts the user if they want to save
                MessageBoxResult messageBoxResult = MessageBox.Show("Do you want to save the profile you are editing?", "Alert", MessageBoxButton.YesNo);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    UpdateProfile();
                }
            }
            try
            {
                OpenProfile openProfileWindow = new OpenProfile();
                openProfileWindow.ShowDialog();
                if (openProfileWindow.ProfilePath != String.Empty)
                {
                    string oldprofileDir = this._profileDirectory;
                    this._profileDirectory = openProfileWindow.ProfilePath;

                    string oldName = _profileName;
                    int last_folder = _profileDirectory.LastIndexOf("\\");
                    _profileName = _profileDirectory.Substring(last_folder + 1);

                    // Setting the version in LoadPlatformContent can raise SelectionChanged, which
                    // sets the dirty flag. The false assigned further down must therefore stay
                    // after these calls.
                    if (LoadPlatformContent() == false)
                    {
                        _profileDirectory = oldprofileDir;
                        _profileName = oldName;
                        return;
                    }
                    _profilePathTextBox.Text = _profileDirectory;
                    Title = "Profile Creator - " + _profileName;
                    PopulateKeysMapping(true);
                    _needSave = false;
                    btnBuild.IsEnabled = true;
                    _buildMenuitem.IsEnabled = true;
                    _saveMenuItem.IsEnabled = true;
                    btnSave.IsEnabled = true;
                    _detailsTabControl.IsEnabled = true;
                }
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("No existing profiles found!", "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Rewrites settings.ini in place. Each line whose trimmed text starts with one of the
        /// known keys is replaced by a "KEY = value" line built from the UI, and other lines are
        /// copied unchanged. Keys missing from the file are not added. Replaced lines lose their
        /// original indentation and spacing.
        /// </summary>
        private void SaveFormFactor()
        {
            string settingsPath = _profileDirectory + "\\settings.ini";
            if (File.Exists(settingsPath) == true)
            {
                string[] settings = File.ReadAllLines(settingsPath);
                StringBuilder sb = new StringBuilder();
                string lineContent = String.Empty;
                string ram = _ramSizeTextBox.Text;
                foreach (string line in settings)
                {
                    // Flip and slider share the non-candy-bar values here. Only
                    // IDS_DD_DEV_FORMFACTOR tells them apart: 1 for candy bar, 2 for flip and 3
                    // otherwise.
                    if (line.Trim().StartsWith("IDS_DD_FLIP_INFO") == true)
                    {
                        if (_candyBarCheckBox.IsChecked == true)
                        {
                            lineContent = "IDS_DD_FLIP_INFO = 0,0,0,0";
                        }
                        else
                        {
                            lineContent = "IDS_DD_FLIP_INFO = 1,0,0,3";
                        }
                        sb.AppendLine(lineContent);
                    }
                    else if (line.Trim().StartsWith("IDS_DD_FLIP_POS_MIN_MAX") == true)
                    {
                        if (_candyBarCheckBox.IsChecked == true)
                        {
                            lineContent = "IDS_DD_FLIP_POS_MIN_MAX = 0,0,0,0,0,0,0";
                        }
                        else
                        {
                            lineContent = "IDS_DD_FLIP_POS_MIN_MAX = 0,0,0,0,0,180,0";
                        }
                        sb.AppendLine(lineContent);
                    }
                    else if (line.Trim().StartsWith("IDS_DD_DEV_FORMFACTOR") == true)
                    {
                        if (_candyBarCheckBox.IsChecked == true)
                        {
                            lineContent = "IDS_DD_DEV_FORMFACTOR = 1";
                        }
                        else
                        {
                            if (_flipPhoneCheckBox.IsChecked == true)
                            {
                                lineContent = "IDS_DD_DEV_FORMFACTOR = 2";
                            }
                            else
                            {
                                lineContent = "IDS_DD_DEV_FORMFACTOR = 3";
                            }
                        }
                        sb.AppendLine(lineContent);
                    }
                    else if (line.Trim().StartsWith("IDS_DD_HW_RAM_SIZE"))
                    {
                        // An invalid RAM size keeps the file's existing line rather than writing a
                        // bad value.
                        if (IsValidIntegerString(ram) == true)
                        {
                            lineContent = "IDS_DD_HW_RAM_SIZE = " + ram;
                            sb.AppendLine(lineContent);
                        }
                        else
                        {
                            UpdateLog("Error! Heap size is not a valid integer string.");
                            sb.AppendLine(line);
                        }
                    }
                        else if (line.Trim().StartsWith("IDS_DD_LCD_DIM_X"))
                    {
                        // Screen sizes are written as typed. UpdateProfile has already required
                        // them to parse as non-zero integers before it calls this method.
                        lineContent = "IDS_DD_LCD_DIM_X = " + _screenWidthTextBox.Text;
                        sb.AppendLine(lineContent);
                    }else if (line.Trim().StartsWith("IDS_DD_LCD_DIM_Y"))
                    {
                        lineContent = "IDS_DD_LCD_DIM_Y = " + _screenHeightTextBox.Text;
                        sb.AppendLine(lineContent);
                    }else if (line.Trim().StartsWith("IDS_DD_LCD2_DIM_X"))
                    {
                        // Without a second screen, its width, height and depth are written as 0.
                        if (_supportSecondScreenCheckBox.IsChecked == true)
                        {
                            lineContent = "IDS_DD_LCD2_DIM_X = " + _screen2WidthTextBox.Text;
                        }
                        else
                        {
                            lineContent = "IDS_DD_LCD2_DIM_X = 0";
                        }
                        sb.AppendLine(lineContent);
                    }
                    else if (line.Trim().StartsWith("IDS_DD_LCD2_DIM_Y"))
                    {
                        if (_supportSecondScreenCheckBox.IsChecked == true)
                        {
                            lineContent = "IDS_DD_LCD2_DIM_Y = " + _screen2HeightTextBox.Text;
                        }
                        else
                        {
                            lineContent = "IDS_DD_LCD2_DIM_Y = 0";
                        }
                        sb.AppendLine(lineContent);
                    }else if (line.Trim().StartsWith("IDS_DD_LCD2_DEPTH"))
                    {
                        if (_supportSecondScreenCheckBox.IsChecked == true)
                        {
                            lineContent = "IDS_DD_LCD2_DEPTH = 16";
                        }
                        else
                        {
                            lineContent = "IDS_DD_LCD2_DEPTH = 0";
                        }
                        sb.AppendLine(lineContent);
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }

                // WriteAllText replaces the whole file. AppendLine adds Environment.NewLine after
                // each line, so the file ends with a line break whether or not it had one.
                File.WriteAllText(settingsPath, sb.ToString());
            }
            else
            {
                UpdateLog("Error! Missing settings.ini in the profile directory " + _profileDirectory);
            }
        }

        /// <summary>
        /// Int32.TryParse with default settings accepts leading and trailing white space and a
        /// sign. Decimals, thousands separators, empty text, null and values outside the Int32
        /// range fail.
        /// </summary>
        private bool IsValidIntegerString(string valueString)
        {
            int intValue = 0;
            return Int32.TryParse(valueString, out intValue);
        }

        /// <summary>
        /// This function handles save work, get all informations from the configuration files, combine with template file, and save to product files.
        /// </summary>
        private void UpdateProfile()
        {
            // Writes the generated files from the UI: <name>.mxml from SkinTemplate.mxml, the
            // project's .actionScriptProperties, <name>.profile.xml from the version's template
            // profile, then KeysMapping.xml and settings.ini. Save, New, Open, Exit and the build
            // worker call it. It clears the dirty flag and enables build only when it reaches its
            // end with the keys mapping saved. Every earlier return leaves the flag set, and the
            // build worker reads that as a failed save.
            int screenWidthInt = 0;
            int screenHeightInt = 0;
            string ram = "18000000";
            // A failed parse leaves the int at 0, which the check below also treats as invalid. So
            // both "abc" and "0" end with "Must have valid screen dimension".
            if (Int32.TryParse(_screenWidthTextBox.Text, out screenWidthInt) == false)
            {
                _screenWidthTextBox.Background = System.Windows.Media.Brushes.Red;
                UpdateLog("Error! Screen Width is not a valid integer string.");
            }

            if (Int32.TryParse(_screenHeightTextBox.Text, out screenHeightInt) == false)
            {
                _screenHeightTextBox.Background = System.Windows.Media.Brushes.Red;
                UpdateLog("Error! Screen Height is not a valid integer string.");
            }

            if ((screenWidthInt != 0) && (screenHeightInt != 0))
            {
                int nativeHeight = _nativeHeight;
                int keyMapY = 447;

                // The native skin grows only when the screen exceeds the 240x400 baseline. For
                // 320x480, height exceeds it by 80, so nativeHeight = 600 + 80 + 50 = 730 and
                // keyMapY = 480 + 58 = 538. Width exceeds it by 80, so nativeWidth = 630 + 80 =
                // 710. A 200x300 screen keeps 630x600 and keyMapY 447.
                if (screenHeightInt - _screenHeight > 0)
                {
                    nativeHeight += (screenHeightInt - _screenHeight) + 50;
                    keyMapY = screenHeightInt + 58;
                }

                int nativeWidth = _nativeWidth;
                if (screenWidthInt - _screenWidth > 0)
                {
                    nativeWidth += screenWidthInt - _screenWidth;
                }

                // screenLandscapeY is the larger of the entered height and 400. The rotation point
                // is the screen centre found by integer division, so a width of 241 gives 120.
                int screenLandscapeY = _screenHeight;
                if (screenHeightInt > _screenHeight)
                {
                    screenLandscapeY = screenHeightInt;
                }

                int rotationPtX = screenWidthInt / 2;
                int rotationPtY = screenHeightInt / 2;

                string enableRotation = "true";
                if (_rotationCheckBox.IsChecked == false)
                {
                    enableRotation = "false";
                }

                string mxmlContent = String.Empty;

                // if support second screen, read the second screen values and update the template.
                string secondScreenSupport = "false";
                string screenWidth2 = _screen2WidthTextBox.Text;
                string screenHeight2 = _screen2HeightTextBox.Text;
                string screen2TouchPoints = _screen2TouchPointsTextBox.Text;

                // The second-screen values are checked before any file is written, so a bad value
                // returns with nothing changed on disk.
                if (_supportSecondScreenCheckBox.IsChecked == true)
                {
                    secondScreenSupport = "true";
                    if (IsValidIntegerString(screenWidth2) == false)
                    {
                        UpdateLog("Error! second screen width is not a valid integer.");
                        return;
                    }

                    if (IsValidIntegerString(screenHeight2) == false)
                    {
                        UpdateLog("Error! second screen height is not a valid integer.");
                        return;
                    }

                    if (IsValidIntegerString(screen2TouchPoints) == false)
                    {
                        UpdateLog("Error! second screen touchPoints is not a valid integer.");
                        return;
                    }
                }
                else
                {
                    screenWidth2 = "0";
                    screenHeight2 = "0";
                    screen2TouchPoints = "0";
                }
   
                // Templates are searched in this order: the profile's own
                // swf\src\SkinTemplate.mxml, then ProfileTemplate beside the executable, then
                // under BREWMP_TOOLSET\bin. The profile's copy is deleted after the first
                // generation below, so later saves use one of the other copies.
                string templatePath = _profileDirectory + "\\swf\\src\\SkinTemplate.mxml";
                if (File.Exists(templatePath) == false)
                {
                    templatePath = FileSystem.ResolvePath(System.Windows.Forms.Application.ExecutablePath, "./ProfileTemplate/swf/src/SkinTemplate.mxml");
                    if (File.Exists(templatePath) == false)
                    {
                        String toolsetPath = System.Environment.GetEnvironmentVariable("BREWMP_TOOLSET");
                        templatePath = toolsetPath + "\\bin\\ProfileTemplate\\swf\\src\\SkinTemplate.mxml";
                        if (File.Exists(templatePath) == false)
                        {
                            UpdateLog("Error! Can't find SkinTemplate.mxml file.");
                            return;
                        }
                    }
                }
                StreamReader swfReader = new StreamReader(templatePath);

                // Placeholders are replaced by exact, case-sensitive match. A placeholder spelled
                // differently in the template stays in the output unchanged.
                if ((mxmlContent = swfReader.ReadToEnd()) != null)
                {
                    mxmlContent = mxmlContent.Replace("%%%NativeHight%%%", nativeHeight.ToString());
                    mxmlContent = mxmlContent.Replace("%%%NativeWidth%%%", nativeWidth.ToString());
                    // IsChecked.ToString().ToLower() yields "true" or "false" for a checked or
                    // unchecked box.
                    mxmlContent = mxmlContent.Replace("%%%ExtendedKeyboard%%%", _supportExtendedKeyBoard.IsChecked.ToString().ToLower());
                    mxmlContent = mxmlContent.Replace("%%%MaxTouchPoints%%%", _touchPointsTextBox.Text);
                    mxmlContent = mxmlContent.Replace("%%%ScreenHeight%%%", screenHeightInt.ToString());
                    mxmlContent = mxmlContent.Replace("%%%ScreenWidth%%%", screenWidthInt.ToString());
                    mxmlContent = mxmlContent.Replace("%%%ScreenLandscapeY%%%", screenLandscapeY.ToString());
                    mxmlContent = mxmlContent.Replace("%%%rotationPtX%%%", rotationPtX.ToString());
                    mxmlContent = mxmlContent.Replace("%%%rotationPtY%%%", rotationPtY.ToString());
                    // Both button positions are fixed offsets from the native width. A nativeWidth
                    // of 710 gives 530 and 616.
                    mxmlContent = mxmlContent.Replace("%%%verticalButtonX%%%", (nativeWidth - 180).ToString());
                    mxmlContent = mxmlContent.Replace("%%%HorizontalButtonX%%%", (nativeWidth - 94).ToString());
                    mxmlContent = mxmlContent.Replace("%%%enableRotation%%%", enableRotation);
                    mxmlContent = mxmlContent.Replace("%%%SecondDisplay%%%", secondScreenSupport);
                    mxmlContent = mxmlContent.Replace("%%%ScreenWidth2%%%", screenWidth2);
                    mxmlContent = mxmlContent.Replace("%%%ScreenHeight2%%%", screenHeight2);
                    mxmlContent = mxmlContent.Replace("%%%screen2TouchPoints%%%", screen2TouchPoints);
                    mxmlContent = mxmlContent.Replace("%%%keyMapY%%%", keyMapY.ToString());
                }
                // The template is closed before the output is opened, which can throw.
                swfReader.Close();

                // The StreamWriter creates or overwrites <name>.mxml in swf\src, the same folder
                // the build compiles from.
                StreamWriter swfWriter = new StreamWriter(_profileDirectory + "\\swf\\src\\" + _profileName + ".mxml");
                swfWriter.Write(mxmlContent);
                swfWriter.Close();
                if (File.Exists(_profileDirectory + "\\swf\\src\\SkinTemplate.mxml") == true)
                {
                    File.Delete(_profileDirectory + "\\swf\\src\\SkinTemplate.mxml");
                }

                // update the .actionscriptproperties
                string propertiesPath = _profileDirectory + "\\swf\\.actionScriptProperties";
                // The properties file is kept read-only between saves. Its attribute is set to
                // Normal before the file is truncated and back to ReadOnly afterwards.
                // ChildNodes[1] is taken as the root element, which matches a file whose first
                // child is the XML declaration.
                if (File.Exists(propertiesPath) == true)
                {
                    FileStream apfs = new FileStream(propertiesPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    XmlDocument apxmlDoc = new XmlDocument();
                    apxmlDoc.Load(apfs);
                    apfs.Close();
                    apxmlDoc.ChildNodes[1].Attributes["mainApplicationPath"].Value = _profileName + ".mxml";

                    XmlNode applicationsNode = apxmlDoc.SelectSingleNode("//actionScriptProperties//applications");
                    XmlNode application = apxmlDoc.CreateNode(XmlNodeType.Element, "application", null);
                    application.Attributes.Append(apxmlDoc.CreateAttribute("path"));
                    application.Attributes["path"].Value = _profileName + ".mxml";
                    // An application entry is appended only when the profile has none yet, so
                    // repeated saves of the same profile keep one.
                    if (applicationsNode.SelectSingleNode("application[@path=\"" + _profileName + ".mxml\"]") == null)
                    {
                        applicationsNode.AppendChild(application);
                    }
                    File.SetAttributes(propertiesPath, System.IO.FileAttributes.Normal);
                    FileStream actionFs = new FileStream(propertiesPath, System.IO.FileMode.Truncate, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                    apxmlDoc.Save(actionFs);
                    actionFs.Close();
                    File.SetAttributes(propertiesPath, System.IO.FileAttributes.ReadOnly);
                }


                // update profile xml
                string templateProfileName = "Template.profile.xml";
                // The template profile is chosen by the combo box text prefix: "1.0.4..." uses
                // Template104.profile.xml, and anything other than 1.0.3 or 1.0.4 uses
                // Template.profile.xml. The document is rebuilt from this template on every save,
                // and the profile's own .profile.xml is only written here. Entries appended below
                // therefore do not accumulate across saves.
                if (_platformVersionComboBox.Text.StartsWith("1.0.3"))
                {
                    templateProfileName = "Template103.profile.xml";
                }else if (_platformVersionComboBox.Text.StartsWith("1.0.4"))
                {
                    templateProfileName = "Template104.profile.xml";
                }
                string templateProfilePath = _profileDirectory + "\\" + templateProfileName;
                if (File.Exists(templateProfilePath) == false)
                {
                    templateProfilePath = FileSystem.ResolvePath(System.Windows.Forms.Application.ExecutablePath, "./ProfileTemplate/" + templateProfileName);
                }
                if (File.Exists(templateProfilePath) == true)
                {
                    FileStream fs = new FileStream(templateProfilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(fs);
                    fs.Close();
                      // Name and SwfFile are set from the profile name, matching the <name>.swf
                      // that the build copies into Release.
                      XmlNode profileNode = xmlDoc.SelectSingleNode("/DeviceProfile/Name");
                        if (profileNode != null)
                        {
                            profileNode.InnerText = _profileName;
                        }
                        XmlNode swfComponentNode = xmlDoc.SelectSingleNode("/DeviceProfile/SwfFile");
                        if (swfComponentNode != null)
                        {
                            swfComponentNode.InnerText = _profileName + ".swf";
                        }

                        // The RAM size goes to the Heap TotalSize attribute only when it parses.
                        // Otherwise the template's value stays and an error is logged.
                        ram = _ramSizeTextBox.Text;
                        if (IsValidIntegerString(ram) == true)
                        {
                            XmlNode heapNode = xmlDoc.SelectSingleNode("/DeviceProfile/DeviceSettings/Heap");
                            if (heapNode != null)
                            {
                                heapNode.Attributes["TotalSize"].Value = ram;
                            }
                        }
                        else
                        {
                            ram = "18000000";
                            UpdateLog("Error! HeapSize is not a valid integer string.");
                        }
                    
                    XmlNode platformFilesNode = xmlDoc.SelectSingleNode("/DeviceProfile/PlatformFiles");
                    if (platformFilesNode != null)
                    {
                        // First two platformnodes are platform and release node.
                        XmlNodeList platformNodes = platformFilesNode.SelectNodes("Platform");
                        // File mappings are merged only when the template has exactly two Platform
                        // elements: the first takes platform-sourced entries and the second takes
                        // release entries. Any other count skips the merge without a log entry.
                        if (platformNodes.Count == 2)
                        {
                            XmlNode platformNode = platformNodes[0];
                            XmlNode releaseNode = platformNodes[1];

                            if (platformNode.Attributes["source"] != null)
                            {
                                // Text keeps an opened profile's version that no listed kit has,
                                // for which SelectedItem is null.
                                platformNode.Attributes["source"].Value = _platformVersionComboBox.Text;
                            }

                            // Each mapping is routed by its source. A rooted path is copied into
                            // Release\<name> and listed by its file or folder name under the
                            // release node. A relative path starting with "platform" goes to the
                            // platform node, and other relative paths go to the release node.
                            // Existing entries are matched by element type and exact source, and
                            // only their destination is updated.
                            foreach (FileMapping _fileMapping in _fileMappingCollection)
                            {
                                string sourcePath = _fileMapping.SourcePath;
                                if (Path.IsPathRooted(_fileMapping.SourcePath) == true)
                                {
                                    // rooted files/folders are copied into the release folder.
                                    FileAttributes addedFileAttribute = File.GetAttributes(sourcePath);
                                    string sourceType = "File";
                                    int lastSourceSlash = sourcePath.LastIndexOf('\\');
                                    string fileOrFolderName = sourcePath.Substring(lastSourceSlash + 1).Trim();
                                    int lastDstSlash = _fileMapping.DestinationPath.LastIndexOf("\\");
                                    string lastDstDir = _fileMapping.DestinationPath.Substring(lastDstSlash + 1).Trim();
                                    string outputfolder = _profileDirectory + "\\Release\\" + _profileName;
                                    string destination = _fileMapping.DestinationPath;
                                    if (Directory.Exists(outputfolder) == false)
                                    {
                                        Directory.CreateDirectory(outputfolder);
                                    }

                                    // A directory is copied under its own name, and that name is
                                    // appended to the destination unless the destination already
                                    // ends in it. For source "C:\assets\fonts", destination
                                    // "{FS_ROOT}\sys" becomes "{FS_ROOT}\sys\fonts", while
                                    // "{FS_ROOT}\fonts" stays as it is.
                                    if (IsDirectoryString(sourcePath) == true)
                                    {
                                        sourceType = "Directory";
                                        FileSystem.CopyDirectory(sourcePath, outputfolder + "\\" + fileOrFolderName, true);
                                        // if the destination node also has the same folder name,, no need to create a new one.
                                        if (fileOrFolderName != lastDstDir)
                                        {
                                            destination += "\\" + fileOrFolderName;
                                        }
                                    }
                                    else
                                    {
                                        File.Copy(sourcePath, outputfolder + "\\" + Path.GetFileName(sourcePath), true);
                                    }

                                    // add the new node to release node.
                                    XmlNode releaseUserFileNode = CreatePlatformNode(xmlDoc, sourceType, fileOrFolderName, destination);
                                    // The release entry's source is the bare name, which matches
                                    // the copy in Release\<name>. After reopening, the entry
                                    // therefore appears as a relative release mapping.
                                    releaseNode.AppendChild(releaseUserFileNode);
                                }
                                else
                                {
                                    // platform node
                                    if (sourcePath.StartsWith("platform") == true)
                                    {
                                        XmlNodeList nodeList = null;
                                        if (IsDirectoryString(sourcePath) == true)
                                        {
                                            nodeList = platformNode.SelectNodes("Directory[@source=\"" + sourcePath + "\"]");
                                        }
                                        else
                                        {
                                            nodeList = platformNode.SelectNodes("File[@source=\"" + sourcePath + "\"]");
                                        }
                                        // not found, add one
                                        if (nodeList.Count == 0)
                                        {
                                            string platformName = "File";
                                            if (IsDirectoryString(sourcePath) == true)
                                            {
                                                platformName = "Directory";
                                            }
                                            XmlNode devicePlatformNode = CreatePlatformNode(xmlDoc, platformName, sourcePath, _fileMapping.DestinationPath);
                                            platformNode.AppendChild(devicePlatformNode);
                                        }
                                        else if (nodeList[0].Attributes["destination"].Value != _fileMapping.DestinationPath)
                                        {
                                            nodeList[0].Attributes["destination"].Value = _fileMapping.DestinationPath;
                                        }

                                    }
                                    else
                                    {
                                        // release node
                                        XmlNodeList nodeList = null;
                                        if (IsDirectoryString(sourcePath) == true)
                                        {
                                            nodeList = releaseNode.SelectNodes("Directory[@source=\"" + sourcePath + "\"]");
                                        }
                                        else
                                        {
                                            nodeList = releaseNode.SelectNodes("File[@source=\"" + sourcePath + "\"]");
                                        }
                                        // not found, add one
                                        if (nodeList.Count == 0)
                                        {
                                            string platformName = "File";
                                            if (IsDirectoryString(sourcePath) == true)
                                            {
                                                platformName = "Directory";
                                            }
                                            XmlNode devicePlatformNode = CreatePlatformNode(xmlDoc, platformName, sourcePath, _fileMapping.DestinationPath);
                                            releaseNode.AppendChild(devicePlatformNode);
                                        }
                                        else if (nodeList[0].Attributes["destination"].Value != _fileMapping.DestinationPath)
                                        {
                                            nodeList[0].Attributes["destination"].Value = _fileMapping.DestinationPath;
                                        }
                                    }
                                }
                            }
                        }
                    }else
                    {
                        UpdateLog("Invalid Profile.xml file.");
                    }
                    
                    // save the new profile xml
                    string newProfilePath = _profileDirectory + "\\" + _profileName + ".profile.xml";
                    FileStream xmlfs = null;

                    // if file already exist, then this is just an update step, not a create step.
                    if (File.Exists(newProfilePath) == true)
                    {
                        // Truncate requires the file to exist and CreateNew requires it not to, so
                        // the existence check picks the mode that opens without an error.
                        xmlfs = new FileStream(newProfilePath, System.IO.FileMode.Truncate, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                    }
                    else
                    {
                        xmlfs = new FileStream(newProfilePath, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                    }
                    xmlDoc.Save(xmlfs);
                    xmlfs.Close();
                }

                // update keyboard definition,
                bool keysMappingSaved = SaveKeysMapping();
                // and form factor of the profile.
                SaveFormFactor();
                // SaveFormFactor has already run even if the keys mapping failed, so settings.ini
                // reflects the UI either way. Only the dirty flag and the build buttons depend on
                // the keys mapping result.
                if (keysMappingSaved == false)
                {
                    // The error is already logged, and the profile stays unsaved.
                    return;
                }
                _needSave = false;
                btnBuild.IsEnabled = true;
                _buildMenuitem.IsEnabled = true;
                _detailsTabControl.IsEnabled = true;
                UpdateLog("Profile updated successfully.");
            }
            else
            {
                UpdateLog("Must have valid screen dimension.");
            }
        }

        /// <summary>
        /// Classifies a path by its last backslash-separated segment alone, without touching the
        /// disk: a segment with no dot is a directory. "platform\Security\mod" counts as a
        /// directory, "map.csv" as a file, and a folder named "v1.2" also counts as a file.
        /// </summary>
        private bool IsDirectoryString(string path)
        {
            int lastSlash = path.LastIndexOf("\\");
            if (lastSlash >= 0)
            {
                path = path.Substring(lastSlash + 1);
            }
            if (path.Contains(".") == true)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds an unattached File or Directory element with source and destination attributes.
        /// LoadPlatformContent and the platform selection read this same shape back into
        /// FileMapping objects.
        /// </summary>
        private XmlNode CreatePlatformNode(XmlDocument xmlDoc, string elementName, string sourcePath, string destinationPath)
        {
            XmlNode newNode = xmlDoc.CreateElement(elementName);
            XmlAttribute sourceAttribute = xmlDoc.CreateAttribute("source");
            sourceAttribute.Value = sourcePath;
            XmlAttribute destinationAttribute = xmlDoc.CreateAttribute("destination");
            destinationAttribute.Value = destinationPath;
            newNode.Attributes.Append(sourceAttribute);
            newNode.Attributes.Append(destinationAttribute);
            
            return newNode;
        }

        /// <summary>
        /// Saves whether or not the profile is dirty. UpdateProfile reports the result in the log.
        /// </summary>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateProfile();
        }

        /// <summary>
        /// DialogResult can be set only on a window shown as a dialog, so it is set only when the
        /// window has an owner. Close follows either way, and a failed save does not stop the exit.
        /// </summary>
        private void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((_profileDirectory != String.Empty) && (_needSave == true))
            {
                //prompts the user if they want to save
                MessageBoxResult messageBoxResult = MessageBox.Show("Do you want to save the profile you are editing?", "Alert", MessageBoxButton.YesNo);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    UpdateProfile();
                }
            }
            if (this.Owner != null)
            {
                this.DialogResult = true;
            }
            this.Close();
        }

        /// <summary>
        /// Looks for the help file two '..' steps from the executable path, then one step.
        /// Process.Start opens it through the shell's file association, and a missing file surfaces
        /// as a Win32Exception.
        /// </summary>
        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            String path = System.Windows.Forms.Application.ExecutablePath;
            String helpPath = FileSystem.ResolvePath(path, "../../documentation/ProfileCreatorHelp.chm");
            if (!File.Exists(helpPath))
            {
                helpPath = FileSystem.ResolvePath(path, "../documentation/ProfileCreatorHelp.chm");
            }
            try
            {
                Process.Start(helpPath);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                 System.Windows.MessageBox.Show("        ProfileCreatorHelp.chm not found.        ");
                 UpdateLog("Error! ProfileCreatorHelp.chm not found.");
            }

        }
        /// <summary>
        /// Add keyboard button map.
        /// </summary>
        private void _addButton_Click(object sender, RoutedEventArgs e)
        {
            // Adds a row from the text of the three combo boxes. Duplicates are judged on the PC
            // key and modifier pair, so "A" with "Shift" and a plain "A" can coexist, and the
            // device key plays no part in the check. Names are not validated here: a row with an
            // unknown or empty name is accepted now and rejected later by SaveKeysMapping.
            string PCKey = string.Empty;
            string modifierKey = string.Empty;
            string BrewKey = string.Empty;
            if (PCKeysComboBox.Text != string.Empty)
            {
                PCKey = PCKeysComboBox.Text;
            }
            
            if (ModifierKeysComboBox.Text != string.Empty)
            {
                modifierKey = ModifierKeysComboBox.Text;
            }
            if (BrewKeysComboBox.Text != string.Empty)
            {
                BrewKey = BrewKeysComboBox.Text;
            }

            // verify if the PC key is already defined.
            foreach (KeyMap _keyMap in _keysMappingViewModel.KeysMapping)
            {
                if ((_keyMap.PCKey == PCKey) && (modifierKey == _keyMap.ControlKey)) 
                {
                    UpdateLog("Error! the same pc key already mapped.");
                    return;
                }
            }

            _keysMappingViewModel.KeysMapping.Add(new KeyMap(PCKey, modifierKey, BrewKey));
            _needSave = true;
        }

        /// <summary>
        /// Edits the selected row in place. For each combo box, the selected item is preferred over
        /// typed text.
        /// </summary>
        private void _changeButton_Click(object sender, RoutedEventArgs e)
        {
            KeyMap key = _keysmappingDataGrid.SelectedItem as KeyMap;
            if (key != null)
            {
                string PCKey = string.Empty; 
                string modifierKey = string.Empty ;
                if (PCKeysComboBox.SelectedItem != null)
                {
                    PCKey = PCKeysComboBox.SelectedItem.ToString();
                } else if (PCKeysComboBox.Text != string.Empty)
                {
                    PCKey = PCKeysComboBox.Text;
                }
                
                if (ModifierKeysComboBox.SelectedItem != null)
                {
                    modifierKey = ModifierKeysComboBox.SelectedItem.ToString();
                } else if (ModifierKeysComboBox.Text != string.Empty)
                {
                    modifierKey = ModifierKeysComboBox.Text;
                }
                // verify if the PC key is already defined.
                foreach (KeyMap _keyMap in _keysMappingViewModel.KeysMapping)
                {
                    // Rows with the selected row's own pair are skipped, so the row cannot
                    // conflict with itself. Changing only a row's device key is therefore never
                    // blocked here.
                    if ((_keyMap.PCKey == key.PCKey) && (_keyMap.ControlKey == key.ControlKey))
                    {
                        continue;
                    }
                    if ((_keyMap.PCKey == PCKey) && (modifierKey == _keyMap.ControlKey))
                    {
                        UpdateLog("Error! the same pc key and modifier key already mapped. can't make modifications"); 
                        return;
                    }
                }

                // If no device key is selected or typed, nothing is changed, even when the PC key
                // or modifier differs.
                if (BrewKeysComboBox.SelectedItem != null)
                {
                    key.PCKey = PCKey;
                    key.ControlKey = modifierKey;
                    key.BrewKey = BrewKeysComboBox.SelectedItem.ToString();
                    _needSave = true;
                }
                else
                {
                    if (BrewKeysComboBox.Text != string.Empty)
                    {
                        key.PCKey = PCKey;
                        key.ControlKey = modifierKey;
                        key.BrewKey = BrewKeysComboBox.Text;
                        _needSave = true;
                    }
                }

            }
        }

        private void _deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Removing the row also drops it from the next saved file, because SaveKeysMapping
            // rebuilds the Key elements from this collection.
            KeyMap key = _keysmappingDataGrid.SelectedItem as KeyMap;
            if (key != null)
            {
                _keysMappingViewModel.KeysMapping.Remove(key);
                _needSave = true;
            }
        }

        /// <summary>
        /// Must run on the UI thread because it touches the text box. The build worker reaches it
        /// through Dispatcher.BeginInvoke with LogMessageDelegate. LineDown scrolls down by one
        /// line after each message.
        /// </summary>
        private void UpdateLog(string outputMessage)
        {
            _logWindow.AppendText(outputMessage + "\r\n");
            _logWindow.LineDown();
        }

        /// <summary>
        /// handler for the background worker's DoWork event; executes the build work on a background thread
        /// </summary>
        /// <param name="sender">the background worker</param>
        /// <param name="e"></param>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the BackgroundWorker object we need it to
            // report progress and check for cancellation.
            BackgroundWorker worker = sender as BackgroundWorker;
            // Runs on a worker thread and saves first if the profile is dirty. It then compiles
            // the .mxml with mxmlc in swf\src, copies the .swf and profile files into
            // Release\<name>, and zips the Release folder into <name>.bdpp beside the profile.
            // Progress values drive the bar: 10 after the save, 60 after compiling, 100 after
            // zipping, and -1 for a handled failure, which also logs and returns.
            if (worker == null)
            {
                return;
            }

            if ((_profileDirectory != String.Empty) && (_needSave == true))
            {
                //If the user hasn't updated the profile, Update Profile files.
                this.Dispatcher.Invoke(new VoidVoidDelegate(UpdateProfile), null);
                // Dispatcher.Invoke blocks until UpdateProfile finishes on the UI thread, so the
                // flag read here reflects the outcome of that save.
                if (_needSave == true)
                {
                    // The save failed and logged why, so the old files are not built.
                    worker.ReportProgress(-1);
                    return;
                }
            }

            worker.ReportProgress(10);

            LogMessageDelegate logMessage = new LogMessageDelegate(UpdateLog);

            // The PATH check decides only whether to compile at all. The process below is started
            // by the bare name "mxmlc.exe".
            string mxmlPath = FindFileInExePath("mxmlc.exe");
            // Checked before compiling, because swf\src is the process's working directory and
            // must exist.
            if (System.IO.Directory.Exists(_profileDirectory + "\\swf\\src") == false)
            {
                worker.ReportProgress(-1);
                //Spits out error message
                this.Dispatcher.BeginInvoke(logMessage, "the directory opened does not contain valid profile project.");
                return;
            }

            if (mxmlPath != null)
            {
                // runs the mxmlc compiler
                Process process = new Process();
                process.StartInfo.FileName = "mxmlc.exe";
                // With swf\src as the working directory, the .mxml is found by name, and ..\libs
                // points at the swf\libs folder that New_Executed fills. The copy below expects
                // <name>.swf in that same folder.
                process.StartInfo.Arguments = _profileName + ".mxml -include-libraries=..\\libs\\BrewMPDeviceSkinUtilities4.0.0.swc";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WorkingDirectory = _profileDirectory + "\\swf\\src";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                // Standard error is read in the background and standard output to the end before
                // waiting. Waiting first could block once either pipe fills.
                System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                String output = process.StandardOutput.ReadToEnd();

                process.WaitForExit();
                // errors.Result waits for the standard error read to finish. The combined text is
                // logged whether or not the compile succeeded.
                output += errors.Result;
                worker.ReportProgress(60);
                this.Dispatcher.BeginInvoke(logMessage, output);
                if (process.ExitCode != 0)
                {
                    // A failed compile leaves any earlier swf in place, so nothing is packed.
                    worker.ReportProgress(-1);
                    this.Dispatcher.BeginInvoke(logMessage, "Error! mxmlc failed with exit code " + process.ExitCode + ".");
                    return;
                }

                //copy the release files out
                //if the Release directory doesn't exist - make a new directory
                string outputfolder = _profileDirectory + "\\Release\\" + _profileName;
                // Release\<name> may already hold files that UpdateProfile copied for rooted
                // mappings. The copies below overwrite files with the same names.
                if (Directory.Exists(outputfolder) == false)
                {
                    Directory.CreateDirectory(outputfolder);
                }

                // if error on copying files
                try
                {
                    // Only FileNotFoundException is handled here. Other I/O errors end DoWork with
                    // an exception, which RunWorkerCompleted reports through e.Error. Every listed
                    // file must exist in the profile directory, including map.csv and
                    // keysmapping.ini, even for a non-extended keyboard.
                    string swffile =  _profileName + ".swf";
                    System.IO.File.Copy(_profileDirectory + "\\swf\\src\\" + swffile, outputfolder + "\\" + swffile, true);
                    System.IO.File.Copy(_profileDirectory + "\\swf\\src\\assets\\KeysMapping.xml", outputfolder + "\\KeysMapping.xml", true);
                    System.IO.File.Copy(_profileDirectory + "\\settings.ini", outputfolder + "\\settings.ini", true);
                    System.IO.File.Copy(_profileDirectory + "\\Netsim.dat", outputfolder + "\\Netsim.dat", true);
                    System.IO.File.Copy(_profileDirectory + "\\BREWSim.dat", outputfolder + "\\BREWSim.dat", true);
                    System.IO.File.Copy(_profileDirectory + "\\collectionsettings.ini", outputfolder + "\\collectionsettings.ini", true);
                    System.IO.File.Copy(_profileDirectory + "\\map.csv", outputfolder + "\\map.csv", true);
                    System.IO.File.Copy(_profileDirectory + "\\keysmapping.ini", outputfolder + "\\keysmapping.ini", true);                    
                    System.IO.File.Copy(_profileDirectory + "\\" + _profileName + ".profile.xml", outputfolder + "\\" + _profileName + ".profile.xml", true);
                } catch (FileNotFoundException ex)
                {
                    worker.ReportProgress(-1);
                    this.Dispatcher.BeginInvoke(logMessage, ex.FileName + " is missing.");
                    return;
                }

                // zip up the profile
                FastZip fastZip = new FastZip();
                // CreateZip packs the whole Release folder recursively (the true argument) with no
                // file filter. Anything else under Release, such as files from earlier builds, is
                // included too.
                fastZip.CreateZip(_profileDirectory + "\\" + _profileName + ".bdpp", _profileDirectory + "\\Release", true, null);
                worker.ReportProgress(100);
                this.Dispatcher.BeginInvoke(logMessage, "profile built at " + _profileDirectory + "\\" + _profileName + ".bdpp");

                // after build, put it to readonly. On opening, put it to writable.
                string propertiespath = _profileDirectory + "\\swf\\.actionScriptProperties";
                File.SetAttributes(propertiespath, System.IO.FileAttributes.Normal);
            }
            else
            {
                MessageBox.Show("Must have Flex 3.0 or above SDK and Java runtime installed and add the flex SDK\\bin and Java runtime\\bin directory to the path.", "Error, Can't Compile", MessageBoxButton.OK);
                worker.ReportProgress(-1);
                this.Dispatcher.BeginInvoke(logMessage, "Error! Missing Flex SDK or Java run time in the environment variable path.");
            }
        }

        /// <summary>
        /// Override of the RunWorkerCompleted handler for the build worker; any cleanup code goes here but the UI updates from this
        /// thread must go through the DispatchService.
        /// </summary>
        /// <param name="sender">the background worker</param>
        /// <param name="e"></param>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once DoWork ends, whether it succeeded or failed. e.Error is
            // set only when DoWork threw; a handled failure has already turned the bar red through
            // ReportProgress(-1). The controls that BuildMenuItem_Click disabled are re-enabled
            // and the glow is hidden in both cases.
            if (e.Error != null)
            {
                // The build work threw, so the build failed.
                _progressBar.Foreground = System.Windows.Media.Brushes.Red;
                _progressBar.Value = 100;
                UpdateLog("Error! Build failed: " + e.Error.Message);
            }
            _buildMenuitem.IsEnabled = true;
            btnBuild.IsEnabled = true;
            _detailsTabControl.IsEnabled = true;
            SetPulse(false);
        }

        /// <summary>
        /// Shows or hides the progress bar's PART_GlowRect template part. If the template is not
        /// applied or lacks that part, FindName returns null and nothing changes.
        /// </summary>
        private void SetPulse(bool isVisible)
        {
            FrameworkElement FlashingElement = this._progressBar.Template.FindName("PART_GlowRect", this._progressBar) as FrameworkElement;

            if (FlashingElement != null)
            {
                if (isVisible)
                {
                    FlashingElement.Visibility = Visibility.Visible;                    
                }
                else
                {
                    FlashingElement.Visibility = Visibility.Hidden;
                }
            }     
        }

        /// <summary>
        /// Override of the ProgressChanged handler of the build worker. Since this method is on the main UI thread, we can update the UI elements
        /// without going through the DispatchService.
        /// </summary>
        /// <param name="sender">the background worker</param>
        /// <param name="e"></param>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // We can update the user interface directly from here, because we are running on the main UI thread
            if (e.ProgressPercentage > 0)
            {
                // Positive values below 100 turn the bar green and set its value. 100 sets the
                // value and keeps the current colour. Zero or a negative value marks a failure as
                // a full red bar.
                if (e.ProgressPercentage < 100)
                {
                    _progressBar.Foreground = System.Windows.Media.Brushes.Green;
                }

                _progressBar.Value = e.ProgressPercentage;
            }
            else
            {
                _progressBar.Foreground = System.Windows.Media.Brushes.Red;
                _progressBar.Value = 100;
            }
        }

        /// <summary>
        /// Disables build and editing so that the worker's save reads UI values that do not change
        /// under it; RunWorkerCompleted re-enables them. With these controls disabled, a second
        /// RunWorkerAsync cannot be started from them while the worker is busy.
        /// </summary>
        private void BuildMenuItem_Click(object sender, RoutedEventArgs e)
        {
            btnBuild.IsEnabled = false;
            _buildMenuitem.IsEnabled = false;
            _detailsTabControl.IsEnabled = false;
            _isExtendedKeyboard = _supportExtendedKeyBoard.IsChecked.Value;
            SetPulse(true);
            _worker.RunWorkerAsync();
        }
        /// <summary>
        /// Searches the system environment path for a specified file
        /// </summary>
        /// <param name="file">the file to search for, including the extension</param>
        /// <returns>the directory it exists in, else null</returns>
        private static string FindFileInExePath(string file)
        {
            // Splits PATH on ';' and tests each non-empty entry for the file. It adds '/' when the
            // entry contains a forward slash and '\' otherwise, unless the entry already ends in a
            // separator. It returns the matching directory with its trailing separator, not the
            // file path: "C:\sdk\bin" gives "C:\sdk\bin\". Exceptions are swallowed and give null,
            // the same result as no match.
            try
            {
                var values = Environment.GetEnvironmentVariable("path");
                if (values != null && values.Length > 0)
                {
                    char[] charSeparators = new char[] { ';' };

                    // Split the values to see if path is an absolute path already, otherwise use current dir
                    string[] allPaths = values.Split(charSeparators);
                    foreach (string dirPath in allPaths)
                    {
                        if (dirPath.Length == 0)
                        {
                            continue;
                        }

                        // We potentially expect both '/' and '\' so try each and escape when we see one;
                        // avoid ending up with two separators in a row as we just skip if last char is separator type
                        var separator = "";
                        if (dirPath[dirPath.Length - 1] != '/' && dirPath[dirPath.Length - 1] != '\\')
                        {
                            separator = dirPath.Contains("/") ? "/" : @"\";
                        }

                        // File.Exists gives false for an entry that is no valid path, so the search
                        // goes on to the next entry.
                        if (File.Exists(dirPath + separator + file) == true)
                        {
                            return dirPath + separator;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// LogMessageDelegate lets the worker thread pass UpdateLog and its message to
        /// Dispatcher.BeginInvoke. VoidVoidDelegate wraps UpdateProfile for the blocking
        /// Dispatcher.Invoke.
        /// </summary>
        public delegate void LogMessageDelegate(string message);
        private delegate void VoidVoidDelegate();

        /// <summary>
        /// Change and delete are enabled only while a row is selected.
        /// </summary>
        private void _keysmappingDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_keysmappingDataGrid.SelectedItem != null)
            {
                _changeButton.IsEnabled = true;
                _deleteButton.IsEnabled = true;
            }
            else
            {
                _deleteButton.IsEnabled = false;
                _changeButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// AddPathWindow receives this window and a flag that is false here and true in
        /// _addDirectoryButton_Click. It is shown without blocking the main window.
        /// </summary>
        private void _addFileButton_Click(object sender, RoutedEventArgs e)
        {
            AddPathWindow addPathWindow = new AddPathWindow(this, false);
            addPathWindow.Show();
        }

        private void _deleteFileButton_Click(object sender, RoutedEventArgs e)
        {
            // UpdateProfile starts from the template profile on every save, so removing a mapping
            // that the template itself contains does not remove it from the generated profile XML.
            FileMapping fileMap = _fileMappingDataGrid.SelectedItem as FileMapping;
            if (fileMap != null)
            {
                _fileMappingCollection.Remove(fileMap);
                _needSave = true;
            }
        }

        private void _addDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            AddPathWindow addPathWindow = new AddPathWindow(this, true);
            addPathWindow.Show();
        }

        /// <summary>
        /// Requires &lt;name&gt;.profile.xml in the profile directory, and logs and returns false
        /// when it is missing. The first Platform element's source sets the version combo text. The
        /// file map is then replaced by the children of the Platform elements, in document order.
        /// </summary>
        private bool LoadPlatformContent()
        {
            string profileXmlPath = this._profileDirectory + "\\" + this._profileName + ".profile.xml";
            if (File.Exists(profileXmlPath) == false)
            {
                UpdateLog("Error! This is not a valid profile directory.");
                return false;
            }
            FileStream fileStream = new FileStream(profileXmlPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(fileStream);
            fileStream.Close();
            // The heap size is read back, so that a save keeps it.
            XmlNode heapNode = xmlDoc.SelectSingleNode("/DeviceProfile/DeviceSettings/Heap");
            if ((heapNode != null) && (heapNode.Attributes["TotalSize"] != null))
            {
                _ramSizeTextBox.Text = heapNode.Attributes["TotalSize"].Value;
            }
            XmlNodeList platformNodes = xmlDoc.SelectNodes("/DeviceProfile/PlatformFiles/Platform");

            if (platformNodes.Count > 0)
            {
                if (platformNodes[0].Attributes["source"] != null)
                {
                    _platformVersionComboBox.Text = platformNodes[0].Attributes["source"].Value;
                }
                // Cleared once the version is set, so the selection change sees the old list
                // and the profile's own entries are all that remain.
                _fileMappingCollection.Clear();
                foreach (XmlNode platformNode in platformNodes)
                {
                    foreach (XmlNode node in platformNode.ChildNodes)
                    {
                        string sourcePath = node.Attributes["source"].Value;
                        string destinationPath = node.Attributes["destination"].Value;
                        this._fileMappingCollection.Add(new FileMapping(sourcePath, destinationPath));
                    }
                }
            }
            else
            {
                _fileMappingCollection.Clear();
            }
            return true;
        }

        /// <summary>
        /// With an empty file map, as at window load, it fills the map from the selected version's
        /// template profile, looking first in the profile directory and then beside the executable.
        /// Otherwise it only adjusts the security mod mapping for the chosen version. Either way
        /// the profile is marked dirty; during window load no save prompt follows, because the
        /// profile directory is still empty.
        /// </summary>
        private void _platformVersionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_fileMappingCollection.Count == 0)
            {
                //This event get called when we are populating the ComboBox
                string templateProfileName = "Template.profile.xml";
                // This uses SelectedItem, because during a selection change Text can still hold
                // the previous item's text.
                if (Convert.ToString(_platformVersionComboBox.SelectedItem).StartsWith("1.0.3"))
                {
                    templateProfileName = "Template103.profile.xml";
                }
                else if (Convert.ToString(_platformVersionComboBox.SelectedItem).StartsWith("1.0.4"))
                {
                    templateProfileName = "Template104.profile.xml";
                }

                // While the profile directory is empty, as during window load, this path becomes
                // "\Template.profile.xml" on the current drive before the executable's
                // ProfileTemplate is tried.
                String templateProfilePath = _profileDirectory + "\\" + templateProfileName;
                if (File.Exists(templateProfilePath) == false)
                {
                    templateProfilePath = FileSystem.ResolvePath(System.Windows.Forms.Application.ExecutablePath, "./ProfileTemplate/" + templateProfileName);
                }
                if (File.Exists(templateProfilePath) == true)
                {
                    FileStream fs = new FileStream(templateProfilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(fs);
                    fs.Close();
                    XmlNodeList platformNodes = xmlDoc.SelectNodes("/DeviceProfile/PlatformFiles/Platform");
                    foreach (XmlNode platformNode in platformNodes)
                    {
                        foreach (XmlNode node in platformNode.ChildNodes)
                        {
                            string sourcePath = node.Attributes["source"].Value;
                            string destinationPath = node.Attributes["destination"].Value;
                            this._fileMappingCollection.Add(new FileMapping(sourcePath, destinationPath));
                        }
                    }
                }
                else
                {
                    UpdateLog("Error, can't find the profile.xml file for this platform.");
                }
            }
            else
            {
                // Version 1.0.2 drops the security mod mapping. Later versions, or no selected
                // version, add it if it is missing.
                if (Convert.ToString(_platformVersionComboBox.SelectedItem).StartsWith("1.0.2"))
                {
                    // The loop breaks right after Remove, because changing an ObservableCollection
                    // during foreach makes the next step throw. Only the first matching mapping is
                    // removed.
                    foreach (FileMapping _file in _fileMappingCollection)
                    {
                        if (_file.SourcePath.Contains(@"platform\Security\mod") == true)
                        {
                            _fileMappingCollection.Remove(_file);
                            break;
                        }
                    }
                }
                else
                {
                    FileMapping userfilemap = null;
                    foreach (FileMapping _file in _fileMappingCollection)
                    {
                        if (_file.SourcePath.Contains(@"platform\Security\mod") == true)
                        {
                            userfilemap = _file;
                            break;
                        }
                    }

                    // A missing security mod mapping is added with the destination
                    // {FS_ROOT}\sys\mod.
                    if (userfilemap == null)
                    {
                        userfilemap = new FileMapping(@"platform\Security\mod", @"{FS_ROOT}\sys\mod");
                        _fileMappingCollection.Add(userfilemap);
                    }
                }
                _fileMappingDataGrid.ItemsSource = _fileMappingCollection;
            }
            _needSave = true;
        }

        /// <summary>
        /// Switching keyboard type copies ExtendedKeysMapping.xml or 12KeysMapping.xml from the
        /// profile directory over swf\src\assets\KeysMapping.xml and reloads the grid, discarding
        /// edits to the current key rows. If that default file is missing, the existing
        /// KeysMapping.xml is reloaded unchanged. The map.csv and keysmapping.ini file mappings
        /// follow the choice through UpdateKeyboardFileMapping.
        /// </summary>
        private void _supportExtendedKeyBoard_Click(object sender, RoutedEventArgs e)
        {
            _needSave = true;
            string defaultKeysMapPath = this._profileDirectory + "\\12KeysMapping.xml";
            if (_supportExtendedKeyBoard.IsChecked == true)
            {
                defaultKeysMapPath = this._profileDirectory + "\\ExtendedKeysMapping.xml";
                UpdateKeyboardFileMapping(true);
            }
            else
            {
                UpdateKeyboardFileMapping(false);
            }

            if (File.Exists(defaultKeysMapPath) == true)
            {
                string keyMappingPath = this._profileDirectory + "\\swf\\src\\assets\\KeysMapping.xml";
                File.Copy(defaultKeysMapPath, keyMappingPath, true);
            }

            PopulateKeysMapping(false);
        }

        /// <summary>
        /// Candy bar has no flip event, so the flip event box is cleared and disabled. The other
        /// form factors check and enable it.
        /// </summary>
        private void FormFactorClicked(object sender, RoutedEventArgs e)
        {
            if (_candyBarCheckBox.IsChecked == true)
            {
                _flip.IsChecked = false;
                _flip.IsEnabled = false;
            }
            else
            {
                _flip.IsChecked = true;
                _flip.IsEnabled = true;
            }

            _needSave = true;
        }

        /// <summary>
        /// The delete button for file mappings is enabled only while a row is selected.
        /// </summary>
        private void _fileMappingDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_fileMappingDataGrid.SelectedItem != null)
            {
                _deleteFileButton.IsEnabled = true;
            }
            else
            {
                _deleteFileButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The second-screen text boxes are enabled only while the box is checked. Their text is
        /// kept when it is unchecked, but UpdateProfile and SaveFormFactor then write zeros.
        /// </summary>
        private void _supportSecondScreenCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (_supportSecondScreenCheckBox.IsChecked == true)
            {
                _screen2WidthTextBox.IsEnabled = true;
                _screen2HeightTextBox.IsEnabled = true;
                _screen2TouchPointsTextBox.IsEnabled = true;
            }
            else
            {
                _screen2WidthTextBox.IsEnabled = false;
                _screen2HeightTextBox.IsEnabled = false;
                _screen2TouchPointsTextBox.IsEnabled = false;
            }
            _needSave = true;
        }

        /// <summary>
        /// Copies the selected row into the combo boxes, so the change button starts from the row's
        /// current values.
        /// </summary>
        private void _keysmappingDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            KeyMap key = _keysmappingDataGrid.SelectedItem as KeyMap;
            if (key != null)
            {
                PCKeysComboBox.Text = key.PCKey;
                ModifierKeysComboBox.Text = key.ControlKey;
                BrewKeysComboBox.Text = key.BrewKey;
            }
        }

        /// <summary>
        /// Whether the mappings are present is judged by map.csv alone: when map.csv is already
        /// mapped, keysmapping.ini is neither checked nor added. Removal looks for both by exact
        /// source text and removes whichever are found.
        /// </summary>
        private void UpdateKeyboardFileMapping(bool isExtended)
        {
            if (isExtended == true)
            {
                // check if the default map.csv and keysmapping.ini already in the file map, if not add them
                bool foundFile = false;
                foreach (FileMapping file in this._fileMappingCollection)
                {
                    if (file.SourcePath == "map.csv")
                    {
                        foundFile = true;
                        break;
                    }
                }

                if (foundFile == false)
                {
                    this._fileMappingCollection.Add(new FileMapping("map.csv", "{FS_ROOT}"));
                    this._fileMappingCollection.Add(new FileMapping("keysmapping.ini", "{FS_ROOT}\\sys\\mod\\brewmp_keysmapping"));
                }

            }
            else
            {
                // default keyboard should not have map.csv and keysmapping.ini, so remove them.
                FileMapping mapFile = null;
                FileMapping keysmappingFile = null;
                foreach (FileMapping file in this._fileMappingCollection)
                {
                    if (file.SourcePath == "map.csv")
                    {
                        mapFile = file;
                    }
                    else if (file.SourcePath == "keysmapping.ini")
                    {
                        keysmappingFile = file;
                    }
                }
                if (mapFile != null)
                {
                    this._fileMappingCollection.Remove(mapFile);
                }
                if (keysmappingFile != null)
                {
                    this._fileMappingCollection.Remove(keysmappingFile);
                }
            }

        }

        /// <summary>
        /// A width edit only marks the profile dirty. The value is not checked until a save.
        /// </summary>
        private void _screenWidthTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            _needSave = true;
        }

        /// <summary>
        /// Toggling the memory card event only marks the profile dirty. The event element is built
        /// from the checkbox state at save time.
        /// </summary>
        private void _mmcCardCheckBox_Click(object sender, RoutedEventArgs e)
        {
            _needSave = true;
        }
    }
}
