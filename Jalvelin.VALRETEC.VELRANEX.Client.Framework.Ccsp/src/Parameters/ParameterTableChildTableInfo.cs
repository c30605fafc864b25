/*
 * Holds a child table's name and URI behind one lock object, for data binding. Readers take the
 * public Access lock. The assembly fills the fields through SetName and SetUri. A name change is
 * raised as a property change only once a binding exists, and then it runs through BeginInvoke. A
 * URI change is stored silently.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using System.Windows;


namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableChildTableInfo : NotifyPropertyChangedBase, IParameterTableChildTableInfo
    {
        protected String _uri;
        protected String _name;
        protected Object _access = new Object();

        public ParameterTableChildTableInfo()
        {
        }

        public Object Access
        {
            get
            {
                return _access;
            }
        }

        public String Uri
        {
            get
            {
                lock (Access)
                {
                    return _uri;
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

        internal void NotifyPropertyChanged(String propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Posts the delegate to the deployment's dispatcher when there is one. With no dispatcher,
        /// it runs the delegate at once on the calling thread through DynamicInvoke, so the write
        /// happens before BeginInvoke returns.
        /// </summary>
        internal void BeginInvoke(Delegate d, params Object[] args)
        {
            if (Deployment.Current != null && Deployment.Current.Dispatcher != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(d, args);
            }
            else
            {
                d.DynamicInvoke(args);
            }
        }

        internal void SetName(String name)
        {
            Action<ParameterTableChildTableInfo> dlg;
            lock (Access)
            {
                // When bound, the write and the notification run together inside this delegate, on
                // the dispatcher when one exists, so listeners see the new name when they are
                // told. When not bound, the field is written directly under the lock and no event
                // is raised.
                dlg = p =>
                {
                    p._name = name;
                    p.NotifyPropertyChanged(BindingDictionary.Parameter.Name);
                };
                if (HasBinding())
                {
                    BeginInvoke(dlg, this);
                }
                else
                {
                    _name = name;
                }
            }
        }

        internal void SetUri(String uri)
        {
            lock (Access)
            {
                _uri = uri;
            }
        }
    }
}
