/*
 * Event data type for AlertListUpdated; it carries no values.
 */
using System;

namespace EPM2AlertList.Models
{
    public class AlertListUpdateEventArgs : EventArgs
    {
        public AlertListUpdateEventArgs()
        {
        }
    }
}
