/*
 * Base for observable objects: property change events are always raised on the application's
 * dispatcher thread. Reflection helpers read a property by name and run a named command when it
 * can execute.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

public class ObservableBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged(string propName)
    {
        // On another thread, Invoke blocks while this method runs again on the UI thread and takes
        // this branch there.
        if (Application.Current.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
        {
            // Copying the delegate first keeps a handler removed between the check and the call
            // from causing a null invocation.
            var evnt = this.PropertyChanged;
            if (evnt != null) // if it wasn't null when we read it
            {
                var args = new PropertyChangedEventArgs(propName);
                evnt(this, args);
            }
        }
        else
        {
            Application.Current.Dispatcher.Invoke(new Action<string>(this.RaisePropertyChanged), propName);
        }
    }

    internal T GetPropertyValue<T>(string propName)
    {
        // Public and non-public instance properties are searched; an unknown name yields
        // default(T).
        var property = this.GetType().GetProperty(propName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        if (property == null) return default(T);

        // The cast throws if the property holds something other than T.
        return (T)property.GetValue(this);
    }

    internal void InvokeCommand(string commandName, object parameter = null)
    {
        ICommand command = null;

        // A failed lookup or cast is swallowed and leaves command null, so a bad name silently
        // does nothing.
        try
        {
            command = this.GetPropertyValue<ICommand>(commandName);
        }
        catch (Exception)
        { }

        // The command runs only if CanExecute accepts the same parameter.
        if (command != null && command.CanExecute(parameter))
        {
            command.Execute(parameter);
        }
    }
}
