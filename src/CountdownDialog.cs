/*
 * Backs a dialog whose accept label counts down from "2" to empty on a separate thread, about one
 * second per step, and then sets CanAccept to true. The accept and exit commands store the choice
 * in hasAccepted and close the View window held by the base class. Each property setter raises a
 * change notification so bound controls update.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;

public sealed class CountdownDialog : DialogWindowBase
{
    bool hasAccepted;
    bool canAccept;
    string acceptText;
    ICommand acceptCommand;
    ICommand exitCommand;

    public CountdownDialog(Window window) : base(window)
    {
        hasAccepted = false;
        AcceptCommand = new RelayCommand(OnAcceptCommand);
        ExitCommand = new RelayCommand(OnExitCommand);
        // Starting label; RunCountdown later replaces it with "1" and then "".
        AcceptText = "2";

        // The countdown runs on its own thread, so the constructor returns at once instead of
        // sleeping for two seconds.
        Thread t = CreateThread(RunCountdown);
        StartThread(t);
    }

    public bool HasAccepted
    {
        get
        {
            return hasAccepted;
        }
        set
        {
            hasAccepted = value;
            RaisePropertyChanged(nameof(HasAccepted));
        }
    }

    public bool CanAccept
    {
        get
        {
            return canAccept;
        }
        set
        {
            canAccept = value;
            RaisePropertyChanged(nameof(CanAccept));
        }
    }

    public string AcceptText
    {
        get
        {
            return acceptText;
        }
        set
        {
            acceptText = value;
            RaisePropertyChanged(nameof(AcceptText));
        }
    }

    public string HookVersion
    {
        get
        {
            return LauncherApp.AssemblyVersionText;
        }
    }

    public ICommand AcceptCommand
    {
        get
        {
            return acceptCommand;
        }
        set
        {
            acceptCommand = value;
            RaisePropertyChanged(nameof(AcceptCommand));
        }
    }

    public ICommand ExitCommand
    {
        get
        {
            return exitCommand;
        }
        set
        {
            exitCommand = value;
            RaisePropertyChanged(nameof(ExitCommand));
        }
    }

    void Accept()
    {
        // Writes the field directly, so no HasAccepted change notification is raised before the
        // window closes.
        hasAccepted = true;
        CloseWindow(View);
    }

    void Decline()
    {
        hasAccepted = false;
        CloseWindow(View);
    }

    void OnAcceptCommand(object parameter)
    {
        Accept();
    }

    void OnExitCommand(object parameter)
    {
        Decline();
    }

    void RunCountdown()
    {
        // Runs twice: after one second the label becomes "1", and after two seconds remaining is 0
        // and the label becomes "".
        for (int remaining = 1; remaining >= 0; remaining--)
        {
            Pause(1000);
            AcceptText = remaining > 0 ? remaining.ToString() : "";
        }

        // Set only once the loop ends, about two seconds after construction.
        CanAccept = true;
    }

    internal static Thread CreateThread(ThreadStart start)
    {
        return new Thread(start);
    }

    internal static void StartThread(Thread thread)
    {
        thread.Start();
    }

    internal static void CloseWindow(Window window)
    {
        window.Close();
    }

    internal static void Pause(int milliseconds)
    {
        Thread.Sleep(milliseconds);
    }
}
