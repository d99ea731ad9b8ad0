using System;
using System.Drawing;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>A command a plug-in adds to the Tools menu (and, with an image, to the toolbar).</summary>
    public interface IPlugInTool
    {
        string MenuItemName { get; }
        string ToolTip { get; }
        Image ToolbarImage { get; }
        void ExecuteTool(object sender, EventArgs e);
    }

    public class PlugInTool : IPlugInTool
    {
        private readonly string menuItemName;
        private readonly string toolTip;
        private readonly Image toolbarImage;
        private readonly EventHandler handler;

        public PlugInTool(string menuItemName, string toolTip, Image toolbarImage, EventHandler handler)
        {
            this.menuItemName = menuItemName;
            this.toolTip = toolTip;
            this.toolbarImage = toolbarImage;
            this.handler = handler;
        }

        public string MenuItemName { get { return menuItemName; } }
        public string ToolTip { get { return toolTip; } }
        public Image ToolbarImage { get { return toolbarImage; } }

        public void ExecuteTool(object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }
    }

    /// <summary>Fetches images from a source (a camera); the host opens each in a viewer.</summary>
    public delegate System.Collections.Generic.List<IsiImage> DownloadHandler();

    /// <summary>An entry of File ▸ Download (and, with an image, a toolbar button).</summary>
    public interface IDownloadSource
    {
        string MenuItemName { get; }
        string ToolTip { get; }
        Image ToolbarImage { get; }
        DownloadHandler DownloadHandler { get; }
    }
}
