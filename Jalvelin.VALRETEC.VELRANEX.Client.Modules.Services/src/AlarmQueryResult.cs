/*
 * Holds the outcome of an alarm query task: the description that identifies the query, the alarm
 * list it produced and the tree node it was issued for, all fixed at construction.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    internal class AlarmQueryResult
    {
        #region Properties
        public AlarmQueryDescription Description { get; private set; }
        public List<IAlarm> Alarms { get; private set; }
        public IObjectIdTreeNode TreeNode { get; private set; }

        #endregion

        #region Constructors / destructors

        public AlarmQueryResult(AlarmQueryDescription description, List<IAlarm> alarms, IObjectIdTreeNode token)
        {
            Description = description;
            Alarms = alarms;
            TreeNode = token;
        }

        #endregion
    }
}
