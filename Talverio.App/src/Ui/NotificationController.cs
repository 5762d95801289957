/*
 * Shared entry point for user notifications. It passes each titled message to the tray icon as an
 * info, warning or error tip.
 */
namespace Talverio.App.Ui
{
    public class NotificationController
    {
        private static NotificationController instance;
        /// <summary>
        /// Set to TrayIconController.Default on construction. Replacing it sends every later
        /// notification to the new controller.
        /// </summary>
        public TrayIconController TrayIconController { get; set; }
       
        /// <summary>
        /// Built on first use. The second null check inside the lock stops two threads that both
        /// saw null from creating two instances.
        /// </summary>
        public static NotificationController Default
        {
            get
            {
                if (instance == null)
                {
                    lock (mutex)
                    {
                        if (instance == null)
                        {
                            instance = new NotificationController();
                        }
                    }
                }
                return instance;
            }
        }
       
        /// <summary>
        /// A static field initializer, so it is set before Default first reads it, though it is
        /// declared below.
        /// </summary>
        private static readonly object mutex = new object();

        public NotificationController()
        {
            TrayIconController = TrayIconController.Default;
        }

        public void Info(string title, string message)
        {
            TrayIconController.ShowInfoTip(title, message);
        }

        public void Warning(string title, string message)
        {
            TrayIconController.ShowWarningTip(title, message);
        }

        public void Error(string title, string message)
        {
            TrayIconController.ShowErrorTip(title, message);
        }
    }
}
