/*
 * Builds a setup dialog area holding an Enable Audio check box and three list boxes, for captured
 * file type, video input and audio input. Each list box is fed from a two-column table that pairs
 * an enum value key with its display text. Changes on the child controls are re-raised as this
 * dialog's own events, with the dialog as sender. SetVideoInput and SetAudioInput replace a list's
 * choices and marshal to the control's thread with Invoke when needed, while SetMute and
 * SetFileType set values directly. OnResize stacks the four controls vertically in the available
 * region, each one tenth of its height.
 */
using System;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.Theme;
using System.Configuration;
using Torrimex.Obdatra.Common.UI;

namespace Torrimex.Obdatra.Applications.USBCamera
{
    public class NavAppDialogSetupArea : NavDialog
    {
        
        #region INPUT SOURCE INFO

        /// <summary>
        /// Each row is { key, label }, where the key is the enum value as a decimal string: S-Video
        /// is "0" and Composite is "1". Lookups match a selected value against column 0 and display
        /// column 1.
        /// </summary>
        private string[,] lbInputVideoSources = new string[2, 2] { { ((int)VideoInputTypeEnum.SVideo).ToString(), "S-Video" }, 
                                                                   { ((int)VideoInputTypeEnum.Composite).ToString(), "Composite Video" } };

        /// <summary>
        /// Audio input table in the same { key, label } form: Line In is "0" and Microphone is "1".
        /// </summary>
        private string[,] lbInputAudioSources = new string[2, 2] { { ((int)AudioInputTypeEnum.LineIn).ToString(), "Line In" }, 
                                                                   { ((int)AudioInputTypeEnum.Microphone).ToString(), "Microphone" } };
               
        /// <summary>
        /// Captured file type table in the same form: Avi is "0" and Wmv is "1".
        /// </summary>
        private string[,] lbInputCapturedFileTypes = new string[2, 2] { { ((int)CapturedFileTypeEnum.Avi).ToString(), "Avi" }, 
                                                                   { ((int)CapturedFileTypeEnum.Wmv).ToString(), "Wmv" } };

        #endregion
                
        #region UI Components

        private NavCheckBox _AudioEnabled;
        private NavListBox _InputVideoType;
        private NavListBox _InputAudioType;
        private NavListBox _InputCapturedFileType;

        #endregion

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Backing delegate for the explicit add and remove accessors. Raising has to go through
        /// this field, because an event with explicit accessors cannot be invoked by name.
        /// </summary>
        private InputTypeItemSelectedDelegate _InputVideoTypeItemSelectedEvents;
        public event InputTypeItemSelectedDelegate InputVideoTypeItemSelected
        {
            add { _InputVideoTypeItemSelectedEvents += value; }
            remove { _InputVideoTypeItemSelectedEvents -= value; }
        }

        private InputTypeItemSelectedDelegate _InputAudioTypeItemSelectedEvents;
        public event InputTypeItemSelectedDelegate InputAudioTypeItemSelected
        {
            add { _InputAudioTypeItemSelectedEvents += value; }
            remove { _InputAudioTypeItemSelectedEvents -= value; }
        }

        private AudioEnabledDelegate _AudioEnabledEvents;
        public event AudioEnabledDelegate AudioEnabled
        {
            add { _AudioEnabledEvents += value; }
            remove { _AudioEnabledEvents -= value; }
        }

        private InputCapturedFileTypeChangedDelegate _InputCapturedFileTypeChanged;
        public event InputCapturedFileTypeChangedDelegate InputCapturedFileTypeChanged
        {
            add { _InputCapturedFileTypeChanged += value; }
            remove { _InputCapturedFileTypeChanged -= value; }
        }

        #region DELEGATES

        public delegate void InputTypeItemSelectedDelegate(object sender, NavListboxItemSelectedArgs e);
        public delegate void AudioEnabledDelegate(object sender, NavCheckBoxStateChangedArgs e);
        public delegate void InputCapturedFileTypeChangedDelegate(object sender, NavListboxItemSelectedArgs e);

        /// <summary>
        /// Signature used to pass UpdateVideoInputTypesDirect or UpdateAudioInputTypesDirect
        /// through Control.Invoke with a table and a key.
        /// </summary>
        delegate void UpdateInputTypesDelegate(string[,] types, string selectedValue);

        #endregion

        /// <summary>
        /// Enum values double as list keys through ((int)value).ToString().
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum VideoInputTypeEnum
        {
            SVideo,
            Composite
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum AudioInputTypeEnum
        {
            LineIn,
            Microphone
        }

         [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum CapturedFileTypeEnum
        {
            Avi,
            Wmv
        }

        #region UPDATE VIDEO / AUDIO INPUT TYPES

        /// <summary>
        /// Finds the label whose key equals selectedValue and displays it, then installs the new
        /// table. An unmatched or null value leaves the content empty. For example, "1" with
        /// lbInputVideoSources shows "Composite Video". It must run on the control's thread, which
        /// SetVideoInput ensures.
        /// </summary>
        private void UpdateVideoInputTypesDirect(string[,] listKeyValues, string selectedValue)
        {
            if (_InputVideoType == null)
                return;

            string select = string.Empty;
            for (int i = 0; i < listKeyValues.GetLength(0); i++)
            {
                if (selectedValue == listKeyValues[i, 0])
                {
                    select = listKeyValues[i, 1];
                    break;
                }
            }

            _InputVideoType.Content = select;
            _InputVideoType.ListKeyValues = listKeyValues;
            
        }

        /// <summary>
        /// Same lookup and replacement as the video version, for the audio list. For example, "0"
        /// with lbInputAudioSources shows "Line In".
        /// </summary>
        private void UpdateAudioInputTypesDirect(string[,] listKeyValues, string selectedValue)
        {
            if (_InputAudioType == null)
                return;

            string select = string.Empty;
            for (int i = 0; i < listKeyValues.GetLength(0); i++)
            {
                if (selectedValue == listKeyValues[i, 0])
                {
                    select = listKeyValues[i, 1];
                    break;
                }
            }

            _InputAudioType.Content = select;
            _InputAudioType.ListKeyValues = listKeyValues;
         
        }

        #endregion

        #region CREATE UI HELPERS

        /// <summary>
        /// Create a list box with property(title/contents/listvalues and items selected handler)
        /// </summary>
        /// <param name="title"></param>
        /// <param name="listKeyValues"></param>
        /// <param name="handler"></param>
        /// <param name="selectedValue"></param>
        /// <returns></returns>
        private NavListBox CreateListBox(string title,
                                        string[,] listKeyValues,
                                        NavListboxItemSelectedEventHandler handler,
                                        string selectedValue)
        {
            // Same key lookup as the Update...Direct methods: for "1" against the audio table, the
            // loop stops at row 1 and the box starts out showing "Microphone".
            string select = string.Empty;
            for (int i = 0; i < listKeyValues.GetLength(0); i++)
            {
                if (selectedValue == listKeyValues[i, 0])
                {
                    select = listKeyValues[i, 1];
                    break;
                }
            }

            NavListBox component = new NavListBox();
            component.Title = title;
            component.Content = select;

            component.ListKeyValues = listKeyValues;
            // The handler passed in is one of this dialog's private forwarders, which re-raises
            // the selection through the matching public event.
            component.ItemSelected += handler;            

            return component;
        }

        /// <summary>
        /// The initial value is set before the handler is attached, so setting it cannot reach the
        /// handler.
        /// </summary>
        private NavCheckBox CreateCheckBox(string title, bool intialValue, NavCheckBoxStateChangedEventHandler handler)
        {
            NavCheckBox component = new NavCheckBox();
            component.Title = title;
            component.Checked = intialValue;

            component.StateChanged += handler;
                      
            return component;
        }  
      
        #endregion

        #region EVENT HANDLERS OF SUB COMPONENTS

        /// <summary>
        /// Invoke when changed the input video type.
        /// </summary>
        private void _InputVideoType_ItemSelected(object sender, NavListboxItemSelectedArgs e)
        {
            // Re-raises with this dialog as sender, so subscribers see the dialog rather than the
            // inner list box. Nothing is raised while no one is subscribed.
            if (_InputVideoTypeItemSelectedEvents != null)
                _InputVideoTypeItemSelectedEvents(this, e);
        }

        /// <summary>
        /// Invoke when changed the input audio type.
        /// </summary>
        private void _InputAudioType_ItemSelected(object sender, NavListboxItemSelectedArgs e)
        {
            // Same forwarding for audio input selections.
            if (_InputAudioTypeItemSelectedEvents != null)
                _InputAudioTypeItemSelectedEvents(this, e);
        }

        private void _AudioEnabled_StateChanged(object sender, NavCheckBoxStateChangedArgs e)
        {
            // Forwards check box changes as AudioEnabled, with the dialog as sender.
            if (_AudioEnabledEvents != null)
                _AudioEnabledEvents(this, e);
        }

        private void _InputCapturedFileType_ItemSelected(object sender, NavListboxItemSelectedArgs e)
        {
            // Forwards file type selections as InputCapturedFileTypeChanged.
            if (_InputCapturedFileTypeChanged != null)
                _InputCapturedFileTypeChanged(this, e);
        }

        #endregion

        #region PUBLIC FUCTIONS FOR OUTSIDE SETCONTROLS

        /// <summary>
        /// Update the input video type.
        /// </summary>
        /// <param name="types"></param>
        /// <param name="selectedValue"></param>
        public void SetVideoInput(string[,] types, string selectedValue)
        {
            // Ignored while the list box is null. When called off the control's thread, Invoke
            // runs the update synchronously on that thread; otherwise the update runs directly.
            if (_InputVideoType == null)
                return;

            if (_InputVideoType.InvokeRequired)
            {
                UpdateInputTypesDelegate update = new UpdateInputTypesDelegate(UpdateVideoInputTypesDirect);
                _InputVideoType.Invoke(update, new object[] { types, selectedValue });
            }
            else
                UpdateVideoInputTypesDirect(types, selectedValue);
        }
        
        /// <summary>
        /// Update the input audio type.
        /// </summary>
        /// <param name="types"></param>
        /// <param name="selectedValue"></param>
        public void SetAudioInput(string[,] types, string selectedValue)
        {
            // Audio counterpart of SetVideoInput, with the same null check and Invoke marshalling.
            if (_InputAudioType == null)
                return;

            if (_InputAudioType.InvokeRequired)
            {
                UpdateInputTypesDelegate update = new UpdateInputTypesDelegate(UpdateAudioInputTypesDirect);
                _InputAudioType.Invoke(update, new object[] { types, selectedValue });
            }
            else
                UpdateAudioInputTypesDirect(types, selectedValue);
        }

        /// <summary>
        /// Update the enable audio control input value.
        /// </summary>
        public void SetMute(bool mute)
        {
            // The check box means audio is enabled, so it holds the inverse of mute: SetMute(true)
            // unchecks it.
            if (_AudioEnabled != null)
                _AudioEnabled.Checked = !mute;
        }

        /// <summary>
        /// Update the file type control input value.
        /// </summary>
        public void SetFileType(string ext)
        {
            // Shows the given text as is, with no lookup in lbInputCapturedFileTypes and no
            // InvokeRequired check, unlike SetVideoInput.
            if (_InputCapturedFileType != null)
                _InputCapturedFileType.Content = ext;
        }

        #endregion

        /// <summary>
        /// Defaults are Composite video, Microphone audio and the Wmv file type, with audio
        /// enabled.
        /// </summary>
        public NavAppDialogSetupArea(string key)
            : base(key)
        {
            InitializeComponent();

            _AudioEnabled = CreateCheckBox("Enable Audio", true, _AudioEnabled_StateChanged);

            // create the list boxes
            _InputVideoType = CreateListBox("Video Input", lbInputVideoSources, _InputVideoType_ItemSelected, ((int)VideoInputTypeEnum.Composite).ToString());
            _InputAudioType = CreateListBox("Audio Input", lbInputAudioSources, _InputAudioType_ItemSelected, ((int)AudioInputTypeEnum.Microphone).ToString());
            // The two input-type lists are shown only when the appSettings value
            // USBCameraSetupInputSelectionEnable parses as true. A missing or unparsable value
            // leaves this false and hides both lists.
            bool inputChoice = false;
            bool.TryParse(ConfigurationManager.AppSettings["USBCameraSetupInputSelectionEnable"], out inputChoice);
            _InputAudioType.Visible = _InputVideoType.Visible = inputChoice;
            _InputCapturedFileType = CreateListBox("Captured File Type", lbInputCapturedFileTypes, _InputCapturedFileType_ItemSelected, ((int)CapturedFileTypeEnum.Wmv).ToString());

            //add all ui components to the back panel
            _backPanel.Controls.Add(_AudioEnabled);
            _backPanel.Controls.Add(_InputVideoType);
            _backPanel.Controls.Add(_InputAudioType);
            _backPanel.Controls.Add(_InputCapturedFileType);
        }

        /// <summary>
        /// Gives each control the full available width and 10% of its height; a 400-pixel-high
        /// region gives 40-pixel rows. Each control then starts at the previous one's bottom, in
        /// the order check box, file type, video input, audio input. Hidden lists still receive
        /// positions.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            SuspendLayout();

            //update the positions of internal controls
            if (_AudioEnabled != null)
            {
                _AudioEnabled.Location = _availableRegion.Location;
                _AudioEnabled.Size = new System.Drawing.Size(_availableRegion.Width, (int)(_availableRegion.Height * 0.1f));
            }

            if (_InputCapturedFileType != null)
            {
                _InputCapturedFileType.Location = new System.Drawing.Point(_AudioEnabled.Left, _AudioEnabled.Bottom);
                _InputCapturedFileType.Size = new System.Drawing.Size(_availableRegion.Width, (int)(_availableRegion.Height * 0.1f));
            }
            
            if (_InputVideoType != null)
            {
                _InputVideoType.Location = new System.Drawing.Point(_InputCapturedFileType.Left, _InputCapturedFileType.Bottom);
                _InputVideoType.Size = new System.Drawing.Size(_availableRegion.Width, (int)(_availableRegion.Height * 0.1f));
            }

            if (_InputAudioType != null)
            {
                _InputAudioType.Location = new System.Drawing.Point(_InputVideoType.Left, _InputVideoType.Bottom);
                _InputAudioType.Size = new System.Drawing.Size(_availableRegion.Width, (int)(_availableRegion.Height * 0.1f));
            }

            ResumeLayout();
        }

        /// <summary>
        /// Disposes the component container when one exists, then lets NavDialog release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }   
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// After the base refresh, pushes the dialog's current theme to each of the four child
        /// controls.
        /// </summary>
        protected override void RefreshTheme()
        {
            base.RefreshTheme();
            _AudioEnabled.CurrentTheme = _currentTheme;
            _InputVideoType.CurrentTheme = _currentTheme;
            _InputAudioType.CurrentTheme = _currentTheme;
            _InputCapturedFileType.CurrentTheme = _currentTheme;
        }

        /// <summary>
        /// Sets only the dialog's name and caption; the child controls are created in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
           this.Name = "NavAppDialogSetupArea";
           this.Text = "NavAppDialogSetupArea";
        }
    }
}
