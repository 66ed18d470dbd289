/*
 * Runs a modal message dialog and acts as the data context its window binds to. ShowCustomMessage
 * and ShowConfirmation each build a MenuWindow, bind a fresh DialogHelper to it, show it and
 * return either the number of the custom button pressed or whether OK was pressed. When either is
 * called off the application's dispatcher thread, it packs its arguments into a request object,
 * runs the same method on the dispatcher with a blocking Invoke and returns the result the request
 * captured. A positive timeout makes ShowDialog disable the buttons and start a countdown thread
 * that rewrites TimeoutText each second, and CloseWithResult ignores clicks until that thread
 * re-enables them. Each instance also starts a thread that fills AnnouncementText from
 * LauncherApp.GetLatestVersion.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

public sealed class DialogHelper : DialogWindowBase
{
    public const int ModeOne = 1;

    public const int ModeTwo = 2;

    public const int ModeThree = 3;

    private string title;

    private string text;

    private string timeoutText;

    private bool buttonsEnabled;

    /// <summary>
    /// Seconds the buttons stay disabled once ShowDialog runs; zero or a negative value means no
    /// countdown.
    /// </summary>
    private int timeoutSeconds;

    private bool okClicked;

    private bool showOkButton;

    private bool showCancelButton;

    private string okButtonText;

    private string cancelButtonText;

    private MessageBoxImage image;

    private bool isCritical;

    private string customButton1Text;

    private string customButton2Text;

    private string customButton3Text;

    /// <summary>
    /// Number taken from a custom button's command parameter; it stays 0 when the dialog closes
    /// without a custom button.
    /// </summary>
    private int selectedButton;

    private string announcementText;

    private ICommand okCommand;

    private ICommand cancelCommand;

    private ICommand copyMessageCommand;

    private ICommand customButtonCommand;

    /// <summary>
    /// Sets up the commands and default button state, then starts a thread for LoadAnnouncement, so
    /// AnnouncementText may be set after the constructor returns and from that thread.
    /// </summary>
    public DialogHelper(Window view) : base(view)
    {
        okCommand = new RelayCommand(OnOk);
        cancelCommand = new RelayCommand(OnCancel);
        copyMessageCommand = new RelayCommand(OnCopyMessage, CanCopyMessage);
        customButtonCommand = new RelayCommand(OnCustomButton);
        showOkButton = true;
        showCancelButton = false;
        okButtonText = Module.dq<string>(1811901432u);
        cancelButtonText = Module.dn<string>(2601753778u);
        timeoutText = Module.dr<string>(1798834131u);
        buttonsEnabled = true;
        StartThread(CreateThread(LoadAnnouncement));
    }

    public string AnnouncementText
    {
        get
        {
            return announcementText;
        }

        set
        {
            announcementText = value;
            RaisePropertyChanged(Module.dr<string>(888815623u));
            RaisePropertyChanged(Module.ds<string>(3536555602u));
        }
    }

    public bool HasAnnouncement
    {
        get
        {
            // Null, empty or whitespace-only text counts as no announcement.
            return !IsBlank(AnnouncementText);
        }
    }

    public string Title
    {
        get
        {
            return title;
        }

        set
        {
            title = value;
            RaisePropertyChanged(Module.dn<string>(29294862u));
        }
    }

    public string Text
    {
        get
        {
            return text;
        }

        set
        {
            text = value;
            RaisePropertyChanged(Module.dq<string>(3517136664u));
        }
    }

    public string TimeoutText
    {
        get
        {
            return timeoutText;
        }

        set
        {
            timeoutText = value;
            RaisePropertyChanged(Module.ds<string>(74188481u));
        }
    }

    public bool AreButtonsEnabled
    {
        get
        {
            return buttonsEnabled;
        }

        set
        {
            buttonsEnabled = value;
            RaisePropertyChanged(Module.dp<string>(1348643372u));
            RaisePropertyChanged(Module.ds<string>(745254861u));
        }
    }

    /// <summary>
    /// Always the inverse of AreButtonsEnabled.
    /// </summary>
    public bool AreButtonsDisabled
    {
        get
        {
            return !AreButtonsEnabled;
        }
    }

    public bool WasOkButtonClicked
    {
        get
        {
            return okClicked;
        }

        set
        {
            okClicked = value;
            RaisePropertyChanged(Module.dp<string>(1338594102u));
        }
    }

    public bool ShowOkButton
    {
        get
        {
            return showOkButton;
        }

        set
        {
            showOkButton = value;
            RaisePropertyChanged(Module.dn<string>(756190490u));
        }
    }

    public bool ShowCancelButton
    {
        get
        {
            return showCancelButton;
        }

        set
        {
            showCancelButton = value;
            RaisePropertyChanged(Module.ds<string>(208354269u));
        }
    }

    public string OkButtonText
    {
        get
        {
            return okButtonText;
        }

        set
        {
            okButtonText = value;
            RaisePropertyChanged(Module.dn<string>(1612258415u));
        }
    }

    public string CancelButtonText
    {
        get
        {
            return cancelButtonText;
        }

        set
        {
            cancelButtonText = value;
            RaisePropertyChanged(Module.ds<string>(3328896040u));
        }
    }

    public string HookVersion
    {
        get
        {
            return LauncherApp.AssemblyVersionText;
        }
    }

    public MessageBoxImage Image
    {
        get
        {
            return image;
        }

        // Raises no change notification, so the static entry points set the image before the
        // window gets its data context.
        set
        {
            image = value;
        }
    }

    public bool ShowInformationIcon
    {
        get
        {
            // Asterisk shares its value with MessageBoxImage.Information, as Exclamation does with
            // Warning and Hand does with Error, so either name of each pair selects the icon.
            return Image == MessageBoxImage.Asterisk;
        }
    }

    public bool ShowWarningIcon
    {
        get
        {
            return Image == MessageBoxImage.Exclamation;
        }
    }

    public bool ShowErrorIcon
    {
        get
        {
            return Image == MessageBoxImage.Hand;
        }
    }

    public bool IsCritical
    {
        get
        {
            return isCritical;
        }

        set
        {
            isCritical = value;
            RaisePropertyChanged(Module.dq<string>(3608850028u));
        }
    }

    public string CustomButton1Text
    {
        get
        {
            return customButton1Text;
        }

        set
        {
            customButton1Text = value;
            RaisePropertyChanged(Module.ds<string>(3362437487u));
            RaisePropertyChanged(Module.dn<string>(4180462190u));
        }
    }

    public string CustomButton2Text
    {
        get
        {
            return customButton2Text;
        }

        set
        {
            customButton2Text = value;
            RaisePropertyChanged(Module.dn<string>(2558569108u));
            RaisePropertyChanged(Module.dr<string>(3301164281u));
        }
    }

    public string CustomButton3Text
    {
        get
        {
            return customButton3Text;
        }

        set
        {
            customButton3Text = value;
            RaisePropertyChanged(Module.dr<string>(3030222925u));
            RaisePropertyChanged(Module.ds<string>(409602951u));
        }
    }

    public bool ShowCustomButton1
    {
        get
        {
            // Only null hides a custom button; an empty string still shows it.
            return customButton1Text != null;
        }
    }

    public bool ShowCustomButton2
    {
        get
        {
            return customButton2Text != null;
        }
    }

    public bool ShowCustomButton3
    {
        get
        {
            return customButton3Text != null;
        }
    }

    public ICommand OkCommand
    {
        get
        {
            return okCommand;
        }

        private set
        {
            okCommand = value;
            RaisePropertyChanged(Module.dp<string>(75768132u));
        }
    }

    public ICommand CancelCommand
    {
        get
        {
            return cancelCommand;
        }

        private set
        {
            cancelCommand = value;
            RaisePropertyChanged(Module.dp<string>(871104301u));
        }
    }

    public ICommand CopyMessageCommand
    {
        get
        {
            return copyMessageCommand;
        }

        private set
        {
            copyMessageCommand = value;
        }
    }

    public ICommand CustomButtonCommand
    {
        get
        {
            return customButtonCommand;
        }

        private set
        {
            customButtonCommand = value;
            RaisePropertyChanged(Module.ds<string>(4100586761u));
        }
    }

    /// <summary>
    /// Returns the custom button's number, or 0 when the window closes any other way, because the
    /// OK and Cancel buttons are hidden on this path.
    /// </summary>
    internal static int ShowCustomMessage(string text, string title, string button1Text, string button2Text, string button3Text, MessageBoxImage image, int timeout = 0, bool isCritical = false)
    {
        DialogHelper dialog = null;
        var request = new ShortDialogRequest();
        request.Text = text;
        request.Title = title;
        request.Button1Text = button1Text;
        request.Button2Text = button2Text;
        request.Button3Text = button3Text;
        request.Image = image;
        request.Timeout = timeout;
        request.IsCritical = isCritical;
        request.Result = 0;
        // Off the dispatcher thread the window can't be created here, so request.Show re-enters
        // this method on the dispatcher, and Invoke blocks until Result has been set.
        if (GetCurrentThread() != GetDispatcherThread(GetDispatcher(GetApplication())))
        {
            InvokeOnDispatcher(GetDispatcher(GetApplication()), request.Show);
            return request.Result;
        }

        MenuWindow window = new MenuWindow();
        dialog = new DialogHelper(window);
        dialog.Text = request.Text;
        dialog.Title = request.Title;
        dialog.timeoutSeconds = request.Timeout;
        // These fields are set directly, before the data context is assigned, so no change
        // notification is needed for the view to read them.
        dialog.showOkButton = false;
        dialog.showCancelButton = false;
        dialog.customButton1Text = request.Button1Text;
        dialog.customButton2Text = request.Button2Text;
        dialog.customButton3Text = request.Button3Text;
        dialog.image = request.Image;
        dialog.isCritical = request.IsCritical;
        SetDataContext(window, dialog);
        dialog.ShowDialog();
        return dialog.selectedButton;
    }

    /// <summary>
    /// Returns true only when the OK command closed the dialog while its buttons were enabled.
    /// </summary>
    internal static bool ShowConfirmation(string text, string title, MessageBoxButton buttons, MessageBoxImage image, int timeout = 0, bool isCritical = false)
    {
        MenuWindow window = null;
        DialogHelper dialog = null;
        var request = new ButtonDialogRequest();
        request.Text = text;
        request.Title = title;
        request.Buttons = buttons;
        request.Image = image;
        request.Timeout = timeout;
        request.IsCritical = isCritical;
        if (GetCurrentThread() != GetDispatcherThread(GetDispatcher(GetApplication())))
        {
            // This preset stays the answer if the dispatcher call never assigns Result.
            request.Result = false;
            InvokeOnDispatcher(GetDispatcher(GetApplication()), request.Show);
            return request.Result;
        }

        window = new MenuWindow();
        dialog = new DialogHelper(window);
        dialog.Text = request.Text;
        dialog.Title = request.Title;
        dialog.timeoutSeconds = request.Timeout;
        // OK shows only the OK button, OKCancel shows both, and YesNo shows both with their
        // captions replaced. YesNoCancel throws NotImplementedException and any other value throws
        // ArgumentOutOfRangeException, both after the window and dialog already exist.
        switch (request.Buttons)
        {
            case MessageBoxButton.OK:
                dialog.showOkButton = true;
                dialog.showCancelButton = false;
                break;

            case MessageBoxButton.YesNoCancel:
                throw CreateNotImplementedException();

            case MessageBoxButton.OKCancel:
                dialog.showOkButton = true;
                dialog.showCancelButton = true;
                break;

            case MessageBoxButton.YesNo:
                dialog.showOkButton = true;
                dialog.showCancelButton = true;
                dialog.okButtonText = Module.dq<string>(4283135669u);
                dialog.cancelButtonText = Module.dq<string>(1809215779u);
                break;

            default:
                throw CreateArgumentOutOfRangeException(Module.dp<string>(3645541226u));
        }

        dialog.image = request.Image;
        dialog.isCritical = request.IsCritical;
        SetDataContext(window, dialog);
        dialog.ShowDialog();
        return dialog.okClicked;
    }

    /// <summary>
    /// For example, with timeoutSeconds 3, TimeoutText shows "3" right away, then "2" and "1" at
    /// one-second steps. After about three seconds it is back to the saved text and the buttons are
    /// enabled.
    /// </summary>
    public override bool? ShowDialog()
    {
        var counter = new TimeoutCounter();
        counter.Dialog = this;
        if (timeoutSeconds > 0)
        {
            // The counter restores this text when the countdown ends.
            counter.OriginalText = timeoutText;
            timeoutText = timeoutSeconds.ToString();
            // The buttons stay disabled until the counter thread sets AreButtonsEnabled to true.
            buttonsEnabled = false;
            StartThread(CreateThread(counter.Run));
        }

        return base.ShowDialog();
    }

    /// <summary>
    /// While buttons are disabled every command that closes the dialog is ignored. Otherwise the
    /// result is stored before the view closes, so callers read it after ShowDialog returns.
    /// </summary>
    private void CloseWithResult(bool result)
    {
        if (!buttonsEnabled)
        {
            return;
        }

        WasOkButtonClicked = result;
        CloseWindow(View);
    }

    private void CopyMessage()
    {
        CopyToClipboard(Text);
    }

    private void OnOk(object parameter)
    {
        CloseWithResult(true);
    }

    private void OnCancel(object parameter)
    {
        CloseWithResult(false);
    }

    private void OnCopyMessage(object parameter)
    {
        CopyMessage();
    }

    private bool CanCopyMessage(object parameter)
    {
        // Only null or empty text disables copying; whitespace-only text can still be copied.
        return !IsEmpty(Text);
    }

    /// <summary>
    /// The parameter must be a string holding an integer, for example "2" gives 2, or int.Parse
    /// throws. The number is stored before CloseWithResult checks whether buttons are enabled, so a
    /// click during the countdown records it even though the window stays open.
    /// </summary>
    private void OnCustomButton(object parameter)
    {
        var button = int.Parse((string)parameter);
        selectedButton = button;
        CloseWithResult(false);
    }

    /// <summary>
    /// Runs on the thread started by the constructor, so the property setter and its notifications
    /// run off the UI thread.
    /// </summary>
    private void LoadAnnouncement()
    {
        AnnouncementText = LauncherApp.GetLatestVersion(false);
    }

    /// <summary>
    /// Small wrappers over framework calls used above; a Thread made here is a foreground thread,
    /// the framework default.
    /// </summary>
    internal static Thread CreateThread(ThreadStart start)
    {
        return new Thread(start);
    }

    internal static void StartThread(Thread thread)
    {
        thread.Start();
    }

    internal static bool IsBlank(string value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    internal static Thread GetCurrentThread()
    {
        return Thread.CurrentThread;
    }

    internal static Application GetApplication()
    {
        return Application.Current;
    }

    internal static global::System.Windows.Threading.Dispatcher GetDispatcher(global::System.Windows.Threading.DispatcherObject source)
    {
        return source.Dispatcher;
    }

    internal static Thread GetDispatcherThread(global::System.Windows.Threading.Dispatcher dispatcher)
    {
        return dispatcher.Thread;
    }

    internal static void InvokeOnDispatcher(global::System.Windows.Threading.Dispatcher dispatcher, Action action)
    {
        // Dispatcher.Invoke runs the action synchronously on the dispatcher's thread and blocks
        // the caller until it returns.
        dispatcher.Invoke(action);
    }

    internal static void SetDataContext(FrameworkElement element, object dataContext)
    {
        element.DataContext = dataContext;
    }

    internal static NotImplementedException CreateNotImplementedException()
    {
        return new NotImplementedException();
    }

    internal static ArgumentOutOfRangeException CreateArgumentOutOfRangeException(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName);
    }

    internal static void CloseWindow(Window window)
    {
        window.Close();
    }

    internal static void CopyToClipboard(string value)
    {
        // Reached through CopyMessageCommand, whose CanExecute rules out null or empty Text.
        Clipboard.SetText(value);
    }

    internal static bool IsEmpty(string value)
    {
        return string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Carries ShowCustomMessage's arguments across the dispatcher call; Show re-enters it on the
    /// dispatcher thread, where it takes the direct path.
    /// </summary>
    private sealed class ShortDialogRequest
    {
        public string Text;

        public string Title;

        public string Button1Text;

        public string Button2Text;

        public string Button3Text;

        public MessageBoxImage Image;

        public int Timeout;

        public bool IsCritical;

        public int Result;

        public void Show()
        {
            Result = DialogHelper.ShowCustomMessage(Text, Title, Button1Text, Button2Text, Button3Text, Image, Timeout, IsCritical);
        }
    }

    /// <summary>
    /// Carries ShowConfirmation's arguments across the dispatcher call in the same way, so the
    /// answer comes back through Result.
    /// </summary>
    private sealed class ButtonDialogRequest
    {
        public string Text;

        public string Title;

        public MessageBoxButton Buttons;

        public MessageBoxImage Image;

        public int Timeout;

        public bool IsCritical;

        public bool Result;

        public void Show()
        {
            Result = DialogHelper.ShowConfirmation(Text, Title, Buttons, Image, Timeout, IsCritical);
        }
    }

    /// <summary>
    /// Runs on its own thread and writes through the dialog's properties, so each change raises its
    /// notification.
    /// </summary>
    private sealed class TimeoutCounter
    {
        public DialogHelper Dialog;

        public string OriginalText;

        public void Run()
        {
            // With 3 seconds, remaining goes 2, 1, 0: after each one-second sleep the text becomes
            // "2", then "1", then the saved text, and the loop ends at -1.
            var remaining = Dialog.timeoutSeconds - 1;
            while (remaining >= 0)
            {
                Sleep(1000);
                // The final pass, when remaining is 0, restores the saved text instead of showing
                // "0".
                Dialog.TimeoutText = remaining > 0 ? remaining.ToString() : OriginalText;
                remaining--;
            }

            // Re-enabling here is what lets CloseWithResult accept clicks again.
            Dialog.AreButtonsEnabled = true;
        }

        internal static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
