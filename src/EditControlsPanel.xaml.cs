/*
 * Keeps a WPF panel in step with an AutomapServerATL object in both directions. Server events are
 * queued onto the control's dispatcher. Their handlers patch or rebuild the parameter list, move
 * the selection, or open the tray. User input goes back through SetPreference, for tagged text
 * boxes, the mode combo and list selection, and through SetKeystroke for shortcut capture.
 * UpdateAll then rereads preferences to refill the combo, text boxes, labels and visibility.
 * AutomapServer must be set before server events arrive, and OnLoaded must tag the controls before
 * UpdateTextBoxes can fill any of them.
 */
#pragma warning disable 1591

namespace AutomapServerGUI
{
    public partial class EditControlsPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backing field that stays null until the property is set; the refresh and selection
        /// methods return early while it is null.
        /// </summary>
        private AutomapServerATLLib.AutomapServerATL _AutomapServer;
        /// <summary>
        /// Setting the property subscribes the four event handlers on the new object; assigning
        /// null throws at the first subscription because the value is dereferenced.
        /// </summary>
        public AutomapServerATLLib.AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set
            {
                _AutomapServer = value;
                _AutomapServer.ShowEditPanel += _AutomapServer_ShowEditPanel;
                _AutomapServer.EditMappingParameterChanged += _AutomapServer_EditMappingParameterChanged;
                _AutomapServer.EditMappingParameterSelectionChanged += _AutomapServer_EditMappingParameterSelectionChanged;
                _AutomapServer.EditMappingParameterListChanged += _AutomapServer_EditMappingParameterListChanged;
            }
        }
        /// <summary>
        /// bShow is an int used as a boolean: nonzero expands the tray and zero collapses it.
        /// IsExpanded is written only when it differs. An nTab of -1 or less leaves the current tab
        /// selected.
        /// </summary>
        void _AutomapServer_ShowEditPanel(int bShow, int nTab)
        {
            if (ControlsTrayExpander.IsExpanded != System.Convert.ToBoolean(bShow))
                ControlsTrayExpander.IsExpanded = System.Convert.ToBoolean(bShow);
            if (nTab > -1)
                EditTabControl.SelectedIndex = nTab; // switch mode tab
        }

        /// <summary>
        /// Finds the item whose Tag equals nIndex and counts its position y. A match is removed
        /// and, if sParamName is nonempty, replaced at the same position, so a rename keeps the
        /// order and an empty name deletes the entry. With no match nothing changes, so new
        /// parameters are not added here. Example: tags 0, 2, 5 and nIndex 5 give y = 2.
        /// </summary>
        void OnParameterChanged(int nIndex, string sParamName)
        {
            bool bFound = false;
            System.Windows.Controls.ListViewItem fItem = null;
            int y = 0;
            foreach (System.Windows.Controls.ListViewItem item in ParameterListView.Items)
            {
                // Every item needs an int Tag or this unboxing cast throws; the items built here
                // and in ParameterListChanged always get their enumerator index.
                int tag = (int)item.Tag;
                if (tag == nIndex)
                {
                    fItem = item;
                    bFound = true;
                    break;
                }
                y++;
            }
            if (bFound)
            {
                ParameterListView.Items.Remove(fItem);
                if (sParamName.Length > 0)
                {
                    System.Windows.Controls.ListViewItem newItem = new System.Windows.Controls.ListViewItem();
                    newItem.Content = sParamName;
                    newItem.Tag = nIndex;
                    ParameterListView.Items.Insert(y, newItem);
                }
            }
        }

        /// <summary>
        /// Queues the update on the control's dispatcher instead of touching ParameterListView from
        /// the event directly.
        /// </summary>
        void _AutomapServer_EditMappingParameterChanged(int nIndex, string sParamName)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<System.Int32, string>(OnParameterChanged), nIndex, new object[] {sParamName});
        }

        /// <summary>
        /// Last index received from the server; starts at -1, so a first notification of -1 only
        /// refreshes the text boxes.
        /// </summary>
        int _CurrentParameterIndex = -1;
        /// <summary>
        /// A changed index is stored raw and then clamped below -1 to -1. The item with that tag is
        /// selected and scrolled into view; if none matches, the selection is cleared. Since tags
        /// start at 0, -1 always clears. UpdateAll follows. Example: -3 is stored, -1 is searched,
        /// the selection is cleared. A repeated index only rereads the boxes and labels.
        /// </summary>
        void ParameterListSelectionChanged(int nIndex)
        {
            if (_CurrentParameterIndex != nIndex)
            {
                _CurrentParameterIndex = nIndex;
                if (nIndex < -1)
                    nIndex = -1;
                bool bFound = false;
                foreach (System.Windows.Controls.ListViewItem item in ParameterListView.Items)
                {
                    int tag = (int)item.Tag;
                    if (tag == nIndex)
                    {
                        // Changing SelectedItem raises the ListView's SelectionChanged event.
                        ParameterListView.SelectedItem = item;
                        bFound = true;
                        break;
                    }
                }
                if (bFound)
                    ScrollToSelectedItem();
                else
                    ParameterListView.SelectedIndex = -1;
                UpdateAll();
            }
            else
                UpdateTextBoxes(null);
        }

        /// <summary>
        /// Called after a matching item has been selected, so SelectedItem refers to a real row.
        /// </summary>
        public void ScrollToSelectedItem()
        {
            ParameterListView.ScrollIntoView (ParameterListView.SelectedItem);
        }

        /// <summary>
        /// Dispatcher marshalling, as for the other server events.
        /// </summary>
        void _AutomapServer_EditMappingParameterSelectionChanged(int nIndex)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<System.Int32>(ParameterListSelectionChanged), nIndex);
        }

        /// <summary>
        /// Rebuilds the whole list; an argument that is not a string enumerator leaves the list
        /// untouched. Each nonempty string becomes an item tagged with its enumerator position, so
        /// tags can have gaps: "A", "", "C" give tags 0 and 2. The old SelectedIndex is restored by
        /// row position, not by tag, before UpdateAll runs.
        /// </summary>
        void ParameterListChanged(object pIUnknown)
        {
            AutomapServerATLLib.AutomapStringEnumerator enu = pIUnknown as AutomapServerATLLib.AutomapStringEnumerator;
            if (enu == null)
                return;
            int nCount = enu.GetCount();
            int nCurSelIndex = ParameterListView.SelectedIndex;
            ParameterListView.Items.Clear();
            for (int y = 0; y < nCount; y++)
            {
                string sVal = enu.GetString(y);
                if (sVal.Length > 0)
                {
                    System.Windows.Controls.ListViewItem newItem = new System.Windows.Controls.ListViewItem();
                    newItem.Content = sVal;
                    newItem.Tag = y;
                    ParameterListView.Items.Add(newItem);
                }
            }
            ParameterListView.SelectedIndex = nCurSelIndex;
            UpdateAll();
        }

        /// <summary>
        /// Queues the rebuild on the dispatcher with the raw COM object.
        /// </summary>
        void _AutomapServer_EditMappingParameterListChanged(object pIUnknown)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<object>(ParameterListChanged), pIUnknown);
        }


        public EditControlsPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Filters case-insensitively by lowering both the search text and each item's Content and
        /// testing for a substring; "vol" matches "Master Volume". Entries that are not
        /// ListViewItems always pass, and empty text removes the filter. The filter is rebuilt on
        /// every text change.
        /// </summary>
        private void OnSearchTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string filterString = SearchFilterText.Text;
            if(filterString.Length > 0)
            {
                string filterStringLower = filterString.ToLower();
                ParameterListView.Items.Filter = delegate (object item)
                    {
                        bool retVal = true;
                        System.Windows.Controls.ListViewItem Li = item as System.Windows.Controls.ListViewItem;
                        if (Li != null)
                        {
                            string sVal = (string)Li.Content;
                            retVal = sVal.ToLower().Contains(filterStringLower);
                        }
                        return retVal; 
                    };
            }
            else
                ParameterListView.Items.Filter = null;
        }

        /// <summary>
        /// Only Return confirms a numeric edit; other keys pass through untouched.
        /// </summary>
        private void OnEditKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.Controls.TextBox textbox = sender as System.Windows.Controls.TextBox;
                if (textbox != null)
                    ConfirmEdit ( textbox );
            }
        }

        /// <summary>
        /// Checks each typed fragment alone, not the resulting box text. Float boxes accept
        /// anything that parses as a float, "-" or the current culture's decimal separator; int
        /// boxes accept anything that parses as an int, or "-". Other input is marked handled,
        /// which blocks it. Boxes without a UIItemID tag accept everything.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {

            System.Windows.Controls.TextBox ed = sender as System.Windows.Controls.TextBox;
            if (ed == null)
                return;
            UIItemID id = ed.Tag as UIItemID;
            if (id == null)
                return;
            if (id.IsFloat)
            {
                float fVal;
                if (!float.TryParse(e.Text, out fVal) &&(e.Text != "-") && (e.Text != System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                int nVal;
                if (!int.TryParse(e.Text, out nVal) && (e.Text != "-"))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Float boxes send their text unparsed as sValue with nValue 0. Other boxes convert the
        /// text to an int and leave sValue null. If conversion throws, for "", "-" or "12.5", a
        /// message box appears and nothing is sent.
        /// </summary>
        private void ConfirmEdit(System.Windows.Controls.TextBox Edit)
        {
            UIItemID id = Edit.Tag as UIItemID;
            if (id == null)
                return;
            int nType = (int)id.ControlValueType;
            int nValue = 0;
            string sValue = null;
            try
            {
                if (id.IsFloat)
                    sValue = Edit.Text;
                else
                    nValue = System.Convert.ToInt32(Edit.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("The parameter was not set, this parameter can only accept numerical values.", "Value cannot be entered");
                return;
            }
            _AutomapServer.SetPreference (nType, nValue, sValue);
        }

        /// <summary>
        /// Sends the box text as typed, with value 0 and no validation, under the box's value
        /// preference.
        /// </summary>
        private void ConfirmTextEdit(System.Windows.Controls.TextBox Edit)
        {
            UIItemID id = Edit.Tag as UIItemID;
            if (id == null)
                return;
            int nType = (int)id.ControlValueType;

            _AutomapServer.SetPreference (nType, 0, Edit.Text);
        }

        /// <summary>
        /// Each control's UIItemID links it to two preferences. ControlValueType fills or receives
        /// the value, and ControlShowType decides visibility. Label and box pairs share a
        /// ControlShowType, so they show and hide together. StepTextBox and DivisionsTextBox both
        /// follow Pref_ShowPalette.
        /// </summary>
        void InitEditTags()
        {
            MinLabel.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_MinLabel, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowMin };
            MinTextBox.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_MinInput, ControlShowType=AutomapServerATLLib.PreferenceType.Pref_ShowMin, IsFloat = true };

            FromLabel.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_RampFromLabel, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowRamp};
            FromTextBox.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_From, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowRamp, IsFloat = true };

            StepLabel.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_PaletteDivisionsLabel, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowPalette };
            StepTextBox.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_Step, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowPalette, IsFloat = true };
            DivisionsTextBox.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_Divisions, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowPalette, IsFloat = true };

            ToLabel.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_RampToLabel, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowRampTo };
            ToTextBox.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_To, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowRampTo, IsFloat = true };

            MaxLabel.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_MaxLabel, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowMax };
            MaxTextBox.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_MaxInput, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_ShowMax, IsFloat = true };

            QwertyShortcutTextBox.Tag = new UIItemID() { ControlValueType = AutomapServerATLLib.PreferenceType.Pref_Keystroke, ControlShowType = AutomapServerATLLib.PreferenceType.Pref_Keystroke };
        }

        /// <summary>
        /// Tags are set before the first refresh because UpdateTextBoxes skips untagged children.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InitEditTags();
            UpdateAll();
        }

        /// <summary>
        /// UpdateTextBoxes runs after UpdateModeCombo, so its keystroke check can hide the mode
        /// controls that the combo update made visible.
        /// </summary>
        void UpdateAll()
        {
            UpdateModeCombo();
            UpdateTextBoxes(null);
            UpdateEditAssignmentText();
        }

        /// <summary>
        /// Shows the selected item's Content after the fixed prefix, or blank text when nothing is
        /// selected.
        /// </summary>
        void UpdateEditAssignmentText()
        {
            System.Windows.Controls.ListViewItem fItem = ParameterListView.SelectedItem as System.Windows.Controls.ListViewItem;
            if (fItem == null)
            {
                EditAssignmentText.Text = "";
                return;
            }
            EditAssignmentText.Text = "Edit Assignment: " + fItem.Content;
        }

        /// <summary>
        /// Returns without changes if there is no server or GetEditTypes gives no enumerator.
        /// Otherwise the combo is cleared. When Pref_ShowParameterMode is zero, the label and combo
        /// are hidden and the combo stays empty. Else each edit type is added and preference 26
        /// selects one, with -1 mapped to 0.
        /// </summary>
        void UpdateModeCombo()
        {
            if (_AutomapServer == null)
                return;
            AutomapServerATLLib.AutomapStringEnumerator enu = _AutomapServer.GetEditTypes() as AutomapServerATLLib.AutomapStringEnumerator;
            if (enu == null)
                return;
            ModeComboBox.Items.Clear();
            string sVal;
            // The int returned by GetPreference is the value, and nonzero converts to true; the
            // string out parameter is unused here.
            bool hasModeSelection = System.Convert.ToBoolean(_AutomapServer.GetPreference(System.Convert.ToInt32(AutomapServerATLLib.PreferenceType.Pref_ShowParameterMode), out sVal));
            if (hasModeSelection)
            {
                ModeLabel.Visibility = ModeComboBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                ModeLabel.Visibility = ModeComboBox.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            int nCount = enu.GetCount();
            for (int y = 0; y < nCount; y++)
            {
                string sVal2 = enu.GetString(y);
                 System.Windows.Controls.ComboBoxItem newItem = new System.Windows.Controls.ComboBoxItem();
                newItem.Content= sVal2;
                ModeComboBox.Items.Add( newItem);
            }
            
            int nIndex = _AutomapServer.GetPreference(26, out sVal);
            if (nIndex == -1)
                nIndex = 0;
            // Setting SelectedIndex raises the combo's SelectionChanged event.
            ModeComboBox.SelectedIndex = nIndex;
        }

        /// <summary>
        /// Tagged text boxes get the int return as text, or for float boxes the string out value.
        /// Tagged TextBlocks get the string value. Each tagged element is Visible when its
        /// ControlShowType preference returns more than 0, else Hidden, which keeps its space.
        /// Untagged children are untouched.
        /// </summary>
        void UpdateTextBoxes(System.Windows.Controls.TextBox Sender)
        {
            if (_AutomapServer == null)
                return;
            string sVal;
            foreach (System.Windows.UIElement element in EditContainer.Children)
            {
                System.Windows.Controls.TextBox edit = element as System.Windows.Controls.TextBox;
                UIItemID iDedit = null;
                // A non-null Sender is left unchanged; every call shown passes null, so all tagged
                // boxes are rewritten.
                if ((edit != null) && (edit != Sender))
                {
                    iDedit = edit.Tag as UIItemID;
                    if (iDedit == null)
                        continue;
                    int nType = (int)iDedit.ControlValueType;
                    if (iDedit.IsFloat)
                    {
                        _AutomapServer.GetPreference(nType, out sVal);
                        edit.Text = sVal;
                    }
                    else
                        edit.Text = System.Convert.ToString(_AutomapServer.GetPreference(nType, out sVal));

                }
                System.Windows.Controls.TextBlock label = element as System.Windows.Controls.TextBlock;
                if (label != null)
                {
                    iDedit = label.Tag as UIItemID;
                    if (iDedit == null)
                        continue;
                    int nType = (int)iDedit.ControlValueType;
                    _AutomapServer.GetPreference(nType, out sVal);
                    label.Text = sVal;
                }
                // iDedit stays null for children that are neither a tagged TextBox nor a tagged
                // TextBlock, so their visibility is not touched.
                if (iDedit != null)
                {
                    if (_AutomapServer.GetPreference((int)iDedit.ControlShowType, out sVal) > 0)
                        element.Visibility = System.Windows.Visibility.Visible;
                    else
                       element.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            _AutomapServer.GetPreference(System.Convert.ToInt32(AutomapServerATLLib.PreferenceType.Pref_Keystroke), out sVal);
            QwertyShortcutTextBox.Text = sVal;
            // A nonempty shortcut overrides the loop's visibility and hides the mode and "To"
            // controls.
            if(sVal.Length >0) // for keystroke visible
            {
                ModeLabel.Visibility = ModeComboBox.Visibility = System.Windows.Visibility.Hidden;
                ToTextBox.Visibility = ToLabel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Writes the combo index to preference 26, the same number UpdateModeCombo reads; a
        /// cleared combo sends -1.
        /// </summary>
        void OnModeComboSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_AutomapServer == null)
                return;
            _AutomapServer.SetPreference(26, ModeComboBox.SelectedIndex, null);
        }

        /// <summary>
        /// true restores visibility from preferences through UpdateTextBoxes. false collapses every
        /// child except the mode label and combo, so they also give up their layout space, unlike
        /// Hidden.
        /// </summary>
        void ShowAllControls(bool IsOn)
        {
            if (IsOn)
                UpdateTextBoxes(null);
            else
            {
                foreach (System.Windows.UIElement element in EditContainer.Children)
                {
                    if (element != ModeLabel && element != ModeComboBox)
                    {
                        if (IsOn)
                            element.Visibility = System.Windows.Visibility.Visible;
                        else
                            element.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the selected item's tag, its enumerator index, as preference 27; no selection or
        /// no server sends nothing.
        /// </summary>
        void OnParameterListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ListViewItem fItem = ParameterListView.SelectedItem as System.Windows.Controls.ListViewItem;
            if ((fItem == null) || (_AutomapServer == null))
                return;
            if (fItem.Tag == null)
                return;
            int nTag = (int)fItem.Tag;
            _AutomapServer.SetPreference(27, nTag, null);
        }

        /// <summary>
        /// Enter sends the free text and then rereads all boxes, which OnEditKeyUp does not do
        /// after a numeric edit.
        /// </summary>
        private void OnEditTextKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.Controls.TextBox textbox = sender as System.Windows.Controls.TextBox;
                if (textbox != null)
                {
                    ConfirmTextEdit(textbox);
                    UpdateTextBoxes(null);
                }
            }
        }

        /// <summary>
        /// Returns true for events from outside the shortcut box, auto-repeats and modifier keys
        /// pressed alone. A shortcut is therefore recorded only for a real key, with any modifiers
        /// held at that moment.
        /// </summary>
        bool IgnoreKey(System.Windows.Input.KeyEventArgs e)
        {
            if (e.OriginalSource != QwertyShortcutTextBox)
                return true;

            if (e.IsRepeat)   //****  don't respond if key is being held down
                return true;

            switch (e.Key)     // ignore key codes by themselves
            {
                case System.Windows.Input.Key.LWin:
                case System.Windows.Input.Key.RWin:
                case System.Windows.Input.Key.LeftShift:
                case System.Windows.Input.Key.RightShift:
                case System.Windows.Input.Key.LeftCtrl:
                case System.Windows.Input.Key.RightCtrl:
                case System.Windows.Input.Key.LeftAlt:
                case System.Windows.Input.Key.RightAlt:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Keys the shortcut box captures stop in the preview phase; everything else gets the
        /// normal base handling. KeyUp still fires for them, and OnQwertyTextKeyUp records the
        /// shortcut.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if(IgnoreKey(e))
            {
                base.OnPreviewKeyDown (e);
                return;
            }
            e.Handled = true;   //****  don't pass this event up to parent handlers
        }

        /// <summary>
        /// Records a shortcut on key release. It first reads KeyEventArgs' non-public IsExtendedKey
        /// by reflection, then skips ignored keys. One flag bit is ORed in for each modifier in
        /// Keyboard.Modifiers at release time. Example: Ctrl+Shift+A gives flags 0x6 and the
        /// virtual key for A.
        /// </summary>
        private void OnQwertyTextKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
            bool IsExtendedKey = (bool)typeof(System.Windows.Input.KeyEventArgs).InvokeMember("IsExtendedKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, e, null);

            if (IgnoreKey(e))
                return;

			int dwFlags = 0x00000000;
			if ((int)(System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) > 0x0000)
				dwFlags |= 0x00000002;
			if ((int)(System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) > 0x0000)
				dwFlags |= 0x00000004;
			if ((int)(System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) > 0x0000)
				dwFlags |= 0x00000008;
			if ((int)(System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Windows) > 0x0000)
				dwFlags |= 0x01000000;
            // A Windows modifier and an extended key set the same bit.
            if (IsExtendedKey)
                dwFlags |= 0x01000000;

            int nKeyCode = System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key);
            // WPF reports Alt combinations as Key.System and puts the real key in SystemKey, so
            // that key is converted instead.
            if (e.Key == System.Windows.Input.Key.System)
                nKeyCode = System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.SystemKey);
			int nScanCode = System.Convert.ToInt32(KeyboardHelper.ToScanCode(e));
            // The dead-char argument is the low 16 bits of the virtual key code.
            int nDeadChar = (ushort)nKeyCode;

			_AutomapServer.SetKeystroke (nKeyCode, nDeadChar, dwFlags, nScanCode);    //**** pass kyboard shortcut definintion to automap server
			e.Handled = true;
			// Rereading lets the shortcut box show the server's text and lets a nonempty keystroke
			// hide the mode and "To" controls.
			UpdateAll();  // ***** refresh UI for mode combo changes
		}

        void OnClearAssignment(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends a fixed keystroke with no modifier flags, then rereads the panel as a set
            // keystroke does.
            _AutomapServer.SetKeystroke(8, 8, 0, 14);
            UpdateAll();
        }

        /// <summary>
        /// Confirms only a nonempty box, so leaving an empty box sends nothing and avoids the
        /// conversion error message.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox)
            {
                System.Windows.Controls.TextBox box = sender as System.Windows.Controls.TextBox;
                if (box.Text.Length > 0)
                    ConfirmEdit(box);
            }
        }
    }

    /// <summary>
    /// Descriptor kept in a control's Tag: the preference for its value, the preference for its
    /// visibility, and how the value is exchanged.
    /// </summary>
    class UIItemID
    {
        private AutomapServerATLLib.PreferenceType _ControlValueType;
        public AutomapServerATLLib.PreferenceType ControlValueType
        {
            get { return _ControlValueType; }
            set { _ControlValueType = value; }
        }

        private AutomapServerATLLib.PreferenceType _ControlShowType;
        public AutomapServerATLLib.PreferenceType ControlShowType
        {
            get { return _ControlShowType; }
            set { _ControlShowType = value; }
        }
        /// <summary>
        /// true exchanges the value as a string through the out parameter and sValue; false
        /// exchanges it as the int value. The default is false.
        /// </summary>
        private bool _IsFloat;
        public bool IsFloat
        {
            get { return _IsFloat; }
            set { _IsFloat = value; }
        }

    }
}
#pragma warning restore 1591
