using System;

namespace EPM2AlertList
{
    public class AlertListParam : MarshalByRefObject
    {
        public delegate void AlertListUpdateHandler();
        public static AlertListUpdateHandler AlertListUpdater;

        public AlertListParam()
        {

        }

        /// <summary>
        /// Set target device 
        /// </summary>
        public void SetTargetDevice()
        {
            if (AlertListUpdater != null)
            {
                AlertListUpdater();
            }
        }
    }
}
