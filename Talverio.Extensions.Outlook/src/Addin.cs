using System;
using System.Runtime.InteropServices;
using log4net;
using NetOffice.OfficeApi;
using NetOffice.OutlookApi;
using Talverio.Extensions.Outlook.Ui;
using Talverio.Extensions.Outlook.Util;

namespace Talverio.Extensions.Outlook
{
    /// <summary>
    /// The class Outlook loads: it starts the controller when the add-in connects, shows the
    /// welcome once Outlook is up, answers the ribbon's callbacks and disposes the controller at
    /// shutdown.
    /// </summary>
    [ComVisible(true)]
    public class Addin
    {
        private static readonly string RibbonResource = "Talverio.Extensions.Outlook.Ribbon.xml";
        private static ILog Logger = LogManager.GetLogger(typeof(Addin).Name);

        private AddinController controller;

        public void OnConnection(Application application)
        {
            try
            {
                Utils.SetupWindowsEvents();
            }
            catch (Exception)
            {
                // Creating the event source needs admin rights the first time; the add-in works
                // without it.
            }
            Utils.SetupLogger();

            controller = new AddinController(application);
        }

        public void OnStartupComplete()
        {
            controller.ShowWelcome();
        }

        public void OnDisconnection()
        {
            if (controller != null)
            {
                controller.Dispose();
                controller = null;
            }
        }

        #region Ribbon callbacks

        public string GetCustomUI(string ribbonId)
        {
            return Utils.ReadString(RibbonResource);
        }

        public void OnAction(IRibbonControl control)
        {
            AddinController.RibbonCommand cmd;
            if (Enum.TryParse(control.Id, out cmd))
            {
                controller.HandleRibbonAction(cmd);
            }
            else
            {
                Logger.Error("Unknown ribbon control: " + control.Id);
            }
        }

        public System.Drawing.Image GetImage(IRibbonControl control)
        {
            AddinController.RibbonCommand cmd;
            return Enum.TryParse(control.Id, out cmd) ? controller.GetRibbonButtonIcon(cmd) : null;
        }

        #endregion
    }
}
