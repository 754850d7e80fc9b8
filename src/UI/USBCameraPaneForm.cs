/*
 * Hosts a USB camera preview pane and hands its lifecycle events to the attached controller when
 * that controller is a USBCameraController. Resizing, activation, pause, resume, mute and a
 * private window message are each relayed to that controller. When no such controller is attached,
 * these calls do nothing. The pane also keeps an info status bar whose text and visibility can be
 * set from any thread. It opens a settings window over the controller's _MVS object, and disposes
 * that window and the controller when the pane is disposed. An interface for USB device add and
 * remove events is declared alongside.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using System.Management;

using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Common.Communications;
using Torrimex.Toolkit.SettingsPanel;
using Torrimex.Obdatra.Common;

namespace Torrimex.Obdatra.Applications.USBCamera
{
	/// <summary>
	/// Pane that hosts the USB camera preview.
	/// </summary>
	public sealed class USBCameraPaneForm : PaneBaseControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Holds the one open settings window; it is replaced by ShowTestValuesInputform and
        /// cleared when that window closes or the pane is disposed.
        /// </summary>
        private PropertiesForm _PropertiesForm = null;
        public System.Windows.Forms.StatusBarPanel pnlInfo;
        private InfoStatusBar _InfoBar;
		public System.Windows.Forms.Label lblNoVideoSources;

		public Panel pnlPreviewPane;
		#region Full Screen Methods

		private bool _fullScreen = false;
		/// <summary>
		/// Write-only; the value is read back through IsFullScreen and reset by
		/// ReturnFromFullScreen.
		/// </summary>
		public bool FullScreen
		{
			set
			{
				_fullScreen = value;
			}
		}

		/// <summary>
		/// returns the value of if the pane is in fullscreen mode or not.
		/// </summary>
		/// <returns></returns>
		public override bool IsFullScreen()
		{
			return _fullScreen;
		}

		/// <summary>
		/// Changes internal window state so program knows that we are not fullscreen anymore
		/// </summary>
		public override void ReturnFromFullScreen()
		{
			_fullScreen = false;
		}

		#endregion
		public USBCameraPaneForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            this.Cursor = Cursors.Cross;
            // Runs after InitializeComponent because pnlPreviewPane is created there.
            this.pnlPreviewPane.Cursor = this.Cursor;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// The inner area is the pane size minus the opposite border thicknesses; e.g. a
			// 592-wide pane with 4-pixel left and right borders leaves 584.
			int wWidth = pnlPane.Width - (this.pnlBorderRight.Width + this.pnlBorderLeft.Width);
			int wHeight = pnlPane.Height - (this.pnlBorderTop.Height + this.pnlBorderBottom.Height);
			
			// Clamped so a pane smaller than its borders yields zero-sized children rather than
			// negative sizes.
			if (wWidth < 0) 
				wWidth = 0;

			if (wHeight < 0) 
				wHeight = 0; 

			//Move Right Site Menus
			if(this.pnlBorderBottom != null)
			{
				// The bottom and right borders are moved to the far edges so they follow the new
				// pane size.
				this.pnlBorderBottom.Location =
					new System.Drawing.Point(0, this.pnlPane.Height - this.pnlBorderBottom.Height); 
			}
			if(this.pnlBorderRight != null)
			{
				this.pnlBorderRight.Location = new System.Drawing.Point(
					this.pnlPane.Width - this.pnlBorderRight.Width, 0); 
			}			
			//Set Controls Width
			if (_InfoBar != null)
				_InfoBar.Width = wWidth;
			
			if(lblNoVideoSources != null)
			{				
                this.lblNoVideoSources.Width = wWidth;                
                this.lblNoVideoSources.Height = wHeight;                
			}

			if(pnlPreviewPane != null)
			{
                this.pnlPreviewPane.Width = wWidth;                
                this.pnlPreviewPane.Height = wHeight;  	
			}

            // The info panel never shrinks below its MinWidth, even when the inner width is
            // smaller.
            if (pnlInfo != null)
                pnlInfo.Width = wWidth < pnlInfo.MinWidth ? pnlInfo.MinWidth : wWidth;

			// The controller is told about the resize only after the child controls have their new
			// sizes.
			USBCameraController uCon = this.Controller as USBCameraController;
			if (uCon == null) return;

			uCon.OnResize();
		}

		public override void PausePlaybackIfPlaying() 
		{
			USBCameraController uCon = this.Controller as USBCameraController;
			if (uCon == null) return;

			// Pausing also sends ExternalSetMute(false) to the controller through SetMute.
			uCon.Pause();
			this.SetMute(false);
		}
   
		public override void ResumePlaybackIfPaused()
		{
			USBCameraController uCon = this.Controller as USBCameraController;
			if (uCon == null) return;

			uCon.ResumeFromPause();
		}

		public override void SetMute (bool muteOn)
		{
			USBCameraController uCon = this.Controller as USBCameraController;
			if (uCon == null) return;

			uCon.ExternalSetMute(muteOn);
		}

		public override void ActivatePane()
		{
			base.ActivatePane();

			USBCameraController uCon = this.Controller as USBCameraController;
			if (uCon == null) return;

			// Capture is activated after the base class has activated the pane.
			uCon.ActivateCapture();
		}

		public override void DeactivatePane()
		{
			base.DeactivatePane();
			this.SetMute(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Exceptions from disposing the settings window are swallowed, and the field is
			// cleared either way.
			if( disposing )
			{
				if(_PropertiesForm != null)
				{
					try
					{
						_PropertiesForm.Dispose();
					}
					catch{}
					_PropertiesForm = null;
				}

				if(components != null) 
				{
					components.Dispose();
				}
			}

			// The controller is disposed whatever the disposing flag is, and it is nulled so the
			// relaying methods return early afterwards.
			if(this.Controller != null)
			{
				try
				{
					this.Controller.Dispose();
				}
				catch{}
				this.Controller = null;
			}

			base.Dispose( disposing );
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			USBCameraController uCon = this.Controller as USBCameraController;

			if(uCon != null)
			{
				// 0x8001 is WM_APP + 1, a private application message. It is given to the
				// controller and then still passed to the base WndProc.
				const int WM_GRAPHNOTIFY = 0x00008001;

				switch(m.Msg)
				{
					case WM_GRAPHNOTIFY:
					{
						uCon.OnGraphNotify();
						break;
					}
				}
			}

			base.WndProc (ref m);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._InfoBar = new InfoStatusBar();
            this.pnlInfo = new System.Windows.Forms.StatusBarPanel();
            this.pnlPane.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlInfo)).BeginInit();
            this.lblNoVideoSources = new System.Windows.Forms.Label();
            this.pnlPreviewPane = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // pnlPane
            // 
            this.pnlPane.Name = "pnlPane";
            this.pnlPane.Size = new System.Drawing.Size(592, 624);
            this.pnlPane.Controls.Add(this.pnlPreviewPane);
            this.pnlPane.Controls.Add(this.lblNoVideoSources);
            this.pnlPane.Controls.Add(this._InfoBar);
            this.pnlPane.Controls.SetChildIndex(this.pnlMenus, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderRight, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderTop, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderBottom, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderLeft, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlPreviewPane, 0);
            this.pnlPane.Controls.SetChildIndex(this.lblNoVideoSources, 0);
            this.pnlPane.Controls.SetChildIndex(this._InfoBar, 0);            
            // 
            // lblNoVideoSources
            // 
            this.lblNoVideoSources.BackColor = System.Drawing.Color.Black;
            this.lblNoVideoSources.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNoVideoSources.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNoVideoSources.ForeColor = System.Drawing.Color.White;
            this.lblNoVideoSources.Location = new System.Drawing.Point(0, 0);
            this.lblNoVideoSources.Name = "lblNoVideoSources";
            this.lblNoVideoSources.TabIndex = 0;
            this.lblNoVideoSources.Text = Toolkit.LanguageTranslation.LT.Get("No Video Sources");
            this.lblNoVideoSources.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // 
            // pnlPreviewPane
            // 
            this.pnlPreviewPane.Location = new System.Drawing.Point(4, 4);
            this.pnlPreviewPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPreviewPane.Name = "pnlPreviewPane";
            this.pnlPreviewPane.TabIndex = 15;
            // 
            // _InfoBar
            // 
            this._InfoBar.BorderColor = System.Drawing.Color.Transparent;
            this._InfoBar.BackColor = System.Drawing.Color.Transparent;
            this._InfoBar.ForeColor = System.Drawing.Color.Black;
            this._InfoBar.Dock = System.Windows.Forms.DockStyle.Top;
            this._InfoBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._InfoBar.LineAlignment = System.Drawing.StringAlignment.Center;
            this._InfoBar.Location = new System.Drawing.Point(4, 4);
            this._InfoBar.Name = "_InfoBar";
            this._InfoBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.pnlInfo});
            this._InfoBar.ShowPanels = true;
            this._InfoBar.Size = new System.Drawing.Size(588, 30);
            this._InfoBar.SizingGrip = false;
            this._InfoBar.StringAlignment = System.Drawing.StringAlignment.Center;
            this._InfoBar.StringFormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            this._InfoBar.StringTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._InfoBar.TabIndex = 16;
            // 
            // pnlInfo
            // 
            this.pnlInfo.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.pnlInfo.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.pnlInfo.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // PaneForm
            // 
            this.Name = "USBCameraPaneForm";
            this.pnlPane.Size = new System.Drawing.Size(592, 624);

            this._HelpProvider.SetShowHelp(this, false);
            this.pnlPane.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlInfo)).EndInit();
            this.ResumeLayout(false);
		}


		#endregion

		/// <summary>
		/// When called off the UI thread, the visibility change is marshalled to the bar's thread
		/// with Invoke; nothing happens if the bar is null.
		/// </summary>
		public void SetInfoBarVisibility(bool visible)
		{
			if(_InfoBar != null)
			{
				if(_InfoBar.InvokeRequired)
				{
					_InfoBar.Invoke(new SomeDelegate(
						delegate()
						{
							_InfoBar.Visible = visible;
						}

						), new object[0]);
				}
				else
					_InfoBar.Visible = visible;
			}


		}

        /// <summary>
        /// The cross-thread path goes through SingletonApplicationContext.Invoke instead of the
        /// control's own Invoke. Formatting with "{0}" turns a null info into an empty string.
        /// </summary>
        public void UpdateInfoBar(string info)
        {
            if (_InfoBar != null)
            {
                if (_InfoBar.InvokeRequired)
                {
                    if (pnlInfo != null)
                    {
                        SingletonApplicationContext.Invoke(new UpdateInfoBarDelegate(
                            delegate(string set)
                            {
                                // pnlInfo is checked again because the delegate runs later, on the
                                // UI thread.
                                if (pnlInfo != null)
                                    pnlInfo.Text = String.Format("{0}", set);
                            }
                        ), true, new object[] { info });
                    }
                }
                else
                {
                    if (pnlInfo != null)
                        pnlInfo.Text = String.Format("{0}", info);
                }
            }
        }

        protected override void InitialisePaneChild()
        {
            base._ApplicationType = Torrimex.Obdatra.Common.Enumerations.ApplicationType.USBCamera;
        }

        protected override void RefreshTheme()
        {
            base.RefreshTheme();

            // The no-sources label takes the theme's status bar colours and font.
            this.lblNoVideoSources.ForeColor = _currentTheme.GetColor("StatusBarForeColor");
            this.lblNoVideoSources.BackColor = _currentTheme.GetColor("StatusBarBackColor");
            this.lblNoVideoSources.Font = _currentTheme.GetFont("StatusBarFont");

            
        }

		// Interface specifics relative to Test Values Response Screen
		public override void ShowTestValuesInputform()
		{
			// No settings window is opened unless the controller is a USBCameraController.
			USBCameraController uCon = this.Controller as USBCameraController;
			if (uCon == null) return;

			// add the embedded settings panel.
			if (_PropertiesForm != null)
				_PropertiesForm.Close();

			// Any earlier window has been closed just before this. Its Closed handler clears the
			// field, which is then set to the new window editing the controller's _MVS object.
			_PropertiesForm = new Torrimex.Toolkit.SettingsPanel.PropertiesForm(
				new object[]{uCon._MVS});
			_PropertiesForm.Closed += new EventHandler(_PropertiesForm_Closed);

			_PropertiesForm.Show();
			
		}

        private void _PropertiesForm_Closed(object sender, EventArgs e)
        {
            // Drops the reference so that Dispose and the next ShowTestValuesInputform call do not
            // touch a window that has already closed.
            _PropertiesForm = null;
        }

        private delegate void SomeDelegate();

        private delegate void UpdateInfoBarDelegate(string info);
	}


	/// <summary>
	/// Lets a component raise events when a USB device is added or removed.
	/// </summary>
	public interface IUSBDeviceListener
	{
		event DeviceRemoved USBDeviceRemoved;
		event DeviceAdded USBDeviceAdded;
	}

	public delegate void USBDeviceAction();
}
