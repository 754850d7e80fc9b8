// Stand-in for the Obdatra shell: the application, controller and pane bases, the menu builder,
// the pane request and the application and menu ids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.Enumerations;
using Torrimex.Obdatra.Common.SettingsPanel;
using Torrimex.Obdatra.Common.Theme;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.UI;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.Common.SettingsPanel
{
    /// <summary>The host's request for a pane.</summary>
    public class ChangePaneContentsEventArgs : EventArgs
    {
    }
}

namespace Torrimex.Obdatra.Common.Enumerations
{
    /// <summary>The kinds of application the shell hosts.</summary>
    public enum ApplicationType
    {
        USBCamera
    }
}

namespace Torrimex.Obdatra.UI
{
    /// <summary>Ids of application menus in Menus.xml.</summary>
    public enum ApplicationMenu
    {
        ApplicationMenu_USBVideoCapture
    }

    /// <summary>Ids of dialog menus in Menus.xml.</summary>
    public enum ApplicationDialogMenu
    {
        ApplicationDialogMenu_NameFileToRecord,
        ApplicationDialogMenu_ChooseVideoSource,
        ApplicationDialogMenu_SetupArea
    }
}

namespace Torrimex.Obdatra.Applications.Common
{
    /// <summary>An application the shell loads.</summary>
    public abstract class ApplicationBase
    {
        /// <summary>Called by the shell at start up.</summary>
        public abstract void Initialise();

        /// <summary>Makes the application's pane.</summary>
        protected abstract PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs);

        /// <summary>The host's call: gets the pane and has its controller set up the menu, then the dialogs.</summary>
        public PaneBaseControl LoadPane(ChangePaneContentsEventArgs paneArgs)
        {
            SingletonApplicationContext.SetGuiThread();
            PaneBaseControl pane = DeliverPaneChild(paneArgs);
            MenuController menuController = new MenuController();
            pane.Controller.SetUpApplicationMenu(menuController);
            pane.Controller.SetUpDialogs(menuController);
            return pane;
        }
    }

    /// <summary>Base of an application's controller.</summary>
    public abstract class ControllerBase : IDisposable
    {
        /// <summary>Sets up the pane's application menu.</summary>
        public virtual void SetUpApplicationMenu(MenuController menuController)
        {
        }

        /// <summary>Sets up the pane's dialogs.</summary>
        public virtual void SetUpDialogs(MenuController menuController)
        {
        }

        /// <summary>Disposes the controller.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Releases the controller's resources.</summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>Builds menus from Menus.xml beside the program.</summary>
    public class MenuController
    {
        /// <summary>An application menu; each button calls delegates[Handler].</summary>
        public NavMenu GetMenu(ApplicationMenu menu, ArrayList delegates)
        {
            return BuildMenu(menu.ToString(), delegates);
        }

        /// <summary>A dialog menu; each button calls delegates[Handler].</summary>
        public NavMenu GetMenu(ApplicationDialogMenu menu, ArrayList delegates, string key)
        {
            return BuildMenu(menu.ToString(), delegates);
        }

        private NavMenu BuildMenu(string id, ArrayList delegates)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Menus.xml"));
            NavMenu navMenu = new NavMenu();
            foreach (XmlElement panel in document.SelectNodes("/Menus/Menu[@Id='" + id + "']/Panel"))
            {
                foreach (XmlElement node in panel.SelectNodes("Button"))
                {
                    MultiButton button = new MultiButton();
                    button.Name = node.GetAttribute("Name");
                    button.Text = LT.Get(node.GetAttribute("Text"));
                    button.Handler = (Delegate)delegates[int.Parse(node.GetAttribute("Handler"))];
                    navMenu.AddButton(panel.GetAttribute("Name"), button);
                }
            }
            return navMenu;
        }
    }

    /// <summary>Base of an application's pane: menu area, borders, dialogs.</summary>
    public class PaneBaseControl : UserControl
    {
        #region Fields

        /// <summary>The pane's main panel.</summary>
        protected Panel pnlPane;
        /// <summary>Holds the application menu.</summary>
        protected Panel pnlMenus;
        /// <summary>Top border.</summary>
        protected Panel pnlBorderTop;
        /// <summary>Bottom border.</summary>
        protected Panel pnlBorderBottom;
        /// <summary>Left border.</summary>
        protected Panel pnlBorderLeft;
        /// <summary>Right border.</summary>
        protected Panel pnlBorderRight;
        /// <summary>The pane's help provider.</summary>
        protected HelpProvider _HelpProvider;
        /// <summary>The theme in use.</summary>
        protected NavTheme _currentTheme = new NavTheme();
        /// <summary>The kind of application of this pane.</summary>
        protected ApplicationType _ApplicationType;

        private readonly Dictionary<string, NavDialog> _Dialogs = new Dictionary<string, NavDialog>();
        private NavDialog _OpenDialog;
        private NavMenu _ApplicationMenu;

        #endregion

        /// <summary>Makes the panels, then lets the derived pane initialise.</summary>
        public PaneBaseControl()
        {
            pnlPane = new Panel();
            pnlPane.Dock = DockStyle.Fill;
            pnlMenus = new Panel();
            pnlMenus.Dock = DockStyle.Right;
            pnlMenus.Width = 140;
            pnlBorderTop = MakeBorder(DockStyle.Top);
            pnlBorderBottom = MakeBorder(DockStyle.Bottom);
            pnlBorderLeft = MakeBorder(DockStyle.Left);
            pnlBorderRight = MakeBorder(DockStyle.Right);
            pnlPane.Controls.AddRange(new Control[] { pnlMenus, pnlBorderTop, pnlBorderBottom, pnlBorderLeft, pnlBorderRight });
            this.Controls.Add(pnlPane);
            _HelpProvider = new HelpProvider();
            InitialisePaneChild();
        }

        private static Panel MakeBorder(DockStyle dock)
        {
            Panel border = new Panel();
            border.Size = new System.Drawing.Size(4, 4);
            border.Dock = dock;
            return border;
        }

        #region Public

        /// <summary>The pane's controller.</summary>
        public ControllerBase Controller { get; set; }

        /// <summary>The application menu, shown in the menu area.</summary>
        public NavMenu ApplicationMenu
        {
            get { return _ApplicationMenu; }
            set
            {
                _ApplicationMenu = value;
                pnlMenus.Controls.Clear();
                value.Dock = DockStyle.Fill;
                pnlMenus.Controls.Add(value);
            }
        }

        /// <summary>Keeps a dialog by its key, hidden until opened.</summary>
        public void RegisterDialog(NavDialog dialog)
        {
            _Dialogs[dialog.Key] = dialog;
            dialog.Visible = false;
            dialog.Dock = DockStyle.Fill;
            this.Controls.Add(dialog);
        }

        /// <summary>Shows the dialog of that key over the pane.</summary>
        public void OpenDialog(string key)
        {
            CloseDialog();
            _OpenDialog = _Dialogs[key];
            _OpenDialog.Visible = true;
            _OpenDialog.BringToFront();
        }

        /// <summary>Hides the open dialog.</summary>
        public void CloseDialog()
        {
            if (_OpenDialog != null)
            {
                _OpenDialog.Visible = false;
                _OpenDialog = null;
            }
        }

        /// <summary>Shows a message box.</summary>
        public DialogResult ShowMessageReturn(string message, string title)
        {
            return MessageBox.Show(message, title);
        }

        /// <summary>Whether the pane shows full screen.</summary>
        public virtual bool IsFullScreen()
        {
            return false;
        }

        /// <summary>The host left full screen.</summary>
        public virtual void ReturnFromFullScreen()
        {
        }

        /// <summary>The host asks to pause.</summary>
        public virtual void PausePlaybackIfPlaying()
        {
        }

        /// <summary>The host asks to resume.</summary>
        public virtual void ResumePlaybackIfPaused()
        {
        }

        /// <summary>The host mutes or unmutes.</summary>
        public virtual void SetMute(bool muteOn)
        {
        }

        /// <summary>The pane becomes the active one.</summary>
        public virtual void ActivatePane()
        {
        }

        /// <summary>The pane stops being the active one.</summary>
        public virtual void DeactivatePane()
        {
        }

        /// <summary>Shows the test values form.</summary>
        public virtual void ShowTestValuesInputform()
        {
        }

        #endregion

        #region Protected

        /// <summary>Called once by the base constructor.</summary>
        protected virtual void InitialisePaneChild()
        {
        }

        /// <summary>Applies _currentTheme; called once when loaded.</summary>
        protected virtual void RefreshTheme()
        {
        }

        /// <summary>Applies the theme.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshTheme();
        }

        #endregion
    }
}
