/*
 * Wraps a delegate pair as a WPF ICommand: Execute runs the action, and CanExecute asks the
 * optional predicate or else returns true. When a watched object raises PropertyChanged for one of
 * the listed names, every command is told to recheck its state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

public class RelayCommand : ICommand
{
	private readonly Action<object> _executeCommand;

	private readonly Predicate<object> _canExecuteCommand;

	private readonly object _property;

	private readonly string[] _propertiesList;

	public RelayCommand(Action<object> execute)
		: this(execute, (Predicate<object>)null, (object)null, Array.Empty<string>())
	{
	}

	/// <summary>
	/// A property object that implements INotifyPropertyChanged gets subscribed here. With no names
	/// listed, none of its changes trigger a recheck.
	/// </summary>
	public RelayCommand(Action<object> execute, Predicate<object> canExecute, object property = null, params string[] propertiesList)
	{
		if (execute == null)
		{
			throw new ArgumentNullException(Module.dn<string>(3377485903u));
		}
		_executeCommand = execute;
		_canExecuteCommand = canExecute;
		_property = property;
		_propertiesList = propertiesList;
		if (property is INotifyPropertyChanged item)
		{
			item.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
		}
	}

	public event EventHandler CanExecuteChanged
	{
		add
		{
			CommandManager.RequerySuggested += value;
		}
		remove
		{
			CommandManager.RequerySuggested -= value;
		}
	}

	public bool CanExecute(object parameter)
	{
		if (_canExecuteCommand != null)
		{
			return _canExecuteCommand(parameter);
		}
		return true;
	}

	public void Execute(object parameter)
	{
		_executeCommand(parameter);
	}

	private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (_propertiesList.Contains(e.PropertyName))
		{
			// Marshalled to the UI thread because PropertyChanged may be raised elsewhere; Invoke
			// blocks the raising thread until the requery is queued.
			Application.Current.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
		}
	}
}
