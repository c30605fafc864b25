/*
 * Describes one table column: an id, a display name, a group name and a preferred control type.
 * Every getter and every internal setter locks the same Access object. The enum, string and key
 * column types shown here inherit that lock. None of these setters raise change notifications. The
 * name and group name start as empty strings, while the id starts null.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableColumn : IParameterTableColumn
    {
        protected ControlType _preferControlType;
        protected String _id;
        protected String _name;
        protected String _groupName;

        protected Object _access = new Object();

        public ParameterTableColumn()
        {
            this._name = String.Empty;
            this._groupName = String.Empty;
        }

        /// <summary>
        /// Public so that a caller can hold this lock across several getters and read a consistent
        /// set of fields. The getters re-enter the lock on the same thread, which is allowed.
        /// </summary>
        public Object Access
        {
            get
            {
                return _access;
            }
        }
        public ControlType PreferControlType
        {
            get
            {
                lock (Access)
                {
                    return _preferControlType;
                }
            }
        }
        public String Id
        {
            get
            {
                lock (Access)
                {
                    return _id;
                }
            }
        }
        public String Name
        {
            get
            {
                lock (Access)
                {
                    return _name;
                }
            }
        }
        public String GroupName
        {
            get
            {
                lock (Access)
                {
                    return _groupName;
                }
            }
        }

        /// <summary>
        /// Setters are internal, so only this assembly fills a column after it is constructed.
        /// </summary>
        internal void SetPreferredControlType(ControlType type)
        {
            lock (Access)
            {
                _preferControlType = type;
            }
        }

        internal void SetId(String id)
        {
            lock (Access)
            {
                _id = id;
            }
        }

        internal void SetName(String name)
        {
            lock (Access)
            {
                _name = name;
            }
        }

        internal void SetGroupName(String name)
        {
            lock (Access)
            {
                _groupName = name;
            }
        }
    }
}
