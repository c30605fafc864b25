/*
 * Wires a control event to a command in code. When the named event fires on source, the command
 * runs with a parameter read one-way from path on source.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{    
    /// <summary>
    /// Utility object includes predefined method calls.
    /// </summary>
    public static class Utility
    {
        public static void AddInvokeCommandBehavior(DependencyObject source, string eventName, ICommand cmd, string path, IValueConverter converter=null)
        {
            InvokeCommandAction a = new InvokeCommandAction();
            a.Command = cmd;
            Binding b; 
            // The two branches build the same one-way binding on source, and only the first adds
            // the converter.
            if (converter != null)
            {
                b = new Binding(path);
                b.Mode = BindingMode.OneWay;
                b.Source = source;
                b.Converter = converter;
            }
            else
            {
                b = new Binding(path);
                b.Mode = BindingMode.OneWay;
                b.Source = source;
            }
            
            BindingOperations.SetBinding(a, InvokeCommandAction.CommandParameterProperty, b);


            // Attaching the trigger to source and adding the action makes each raise of eventName
            // on source invoke cmd with the bound parameter.
            System.Windows.Interactivity.EventTrigger t = new System.Windows.Interactivity.EventTrigger(eventName);
            t.Attach(source);
            t.Actions.Add(a);            
        }
        
    }
}
