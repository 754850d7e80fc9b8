using Torrimex.Obdatra.Applications.Common;
using System.Windows.Forms;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.SettingsPanel;
using Torrimex.Toolkit.SettingsPanel;

namespace Torrimex.Obdatra.Applications.USBCamera
{
    #region USB Camera Application Class

    public sealed class USBCameraApplication : ApplicationBase
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public USBCameraApplication():base()
        {
        }

        /// <summary>
        /// SEP feature relies on intialisation rapidly on stratup, this will hit bootup perf
        /// </summary>
        public override void Initialise()
        {
        }

        /// <summary>
        /// Each pane gets its own view and controller. The controller is given both the view and
        /// this application.
        /// </summary>
        protected override PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs)
        {
            USBCameraPaneForm view = new USBCameraPaneForm();
            view.Controller = new USBCameraController(view, this);

            return view;
        }
    }


    #endregion
    
    
}
