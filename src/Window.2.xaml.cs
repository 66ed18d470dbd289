using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

public class MainWindow2 : Window, IComponentConnector
{
    internal Button FirstButton;

    internal Button SecondButton;

    internal Button ThirdButton;

    internal Button FourthButton;

    internal Button FifthButton;

    internal Grid RootGrid;

    internal ScaleTransform ZoomTransform;

    private bool _contentLoaded;

    public MainWindow2()
    {
        this.InitializeComponent();
    }

    private void Window_Loaded(object obj, RoutedEventArgs E)
    {
        IntPtr handle = new WindowInteropHelper(this).Handle;
        int num = NativeMethods.GetWindowLong(handle, -16);
        NativeMethods.SetWindowLong(handle, -16, num & -524289);
    }

    private void Window_Closing(object obj, CancelEventArgs E)
    {
        E.Cancel = !((ObservableBase)base.DataContext).GetPropertyValue<bool>("AllowExit");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        bool _contentLoaded = this._contentLoaded;
        if (!_contentLoaded)
        {
            this._contentLoaded = true;
            Uri resourceLocater = new Uri("/Launcher;component/window.2.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                ((MainWindow2)target).Loaded += this.Window_Loaded;
                ((MainWindow2)target).Closing += this.Window_Closing;
                ((MainWindow2)target).PreviewKeyDown += delegate (object o, KeyEventArgs e)
                {
                    if (e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        ((ObservableBase)this.DataContext).InvokeCommand("export.log", null);
                    }
                };
                return;
            case 2:
                this.FirstButton = (Button)target;
                return;
            case 3:
                this.SecondButton = (Button)target;
                return;
            case 4:
                this.ThirdButton = (Button)target;
                return;
            case 5:
                this.FourthButton = (Button)target;
                return;
            case 6:
                this.FifthButton = (Button)target;
                return;
            case 7:
                this.RootGrid = (Grid)target;
                return;
            case 8:
                this.ZoomTransform = (ScaleTransform)target;
                return;
            default:
                this._contentLoaded = true;
                return;
        }
    }
}
