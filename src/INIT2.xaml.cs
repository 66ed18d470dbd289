using System;
using System.Windows;
using System.Windows.Controls;

public class SplashWindow : Window, System.Windows.Markup.IComponentConnector
{
    internal System.Windows.Media.TranslateTransform SlideTransform;
    internal System.Windows.Controls.Grid FadeGrid;
    internal System.Windows.Media.ScaleTransform ZoomTransform;
    internal System.Windows.Controls.Grid ContentGrid;
    internal System.Windows.Controls.Image LogoImage;
    private bool _contentLoaded;

    public SplashWindow()
    {
        InitializeComponent();

        SetOpacity(FadeGrid, 0.0);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (false == _contentLoaded)
        {
            _contentLoaded = true;

            Uri resourceLocater = new Uri("INIT2.xaml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                this.SlideTransform = ((System.Windows.Media.TranslateTransform)(target));
                return;
            case 2:
                this.FadeGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 3:
                this.ZoomTransform = ((System.Windows.Media.ScaleTransform)(target));
                return;
            case 4:
                this.ContentGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 5:
                this.LogoImage = ((System.Windows.Controls.Image)(target));
                return;
        }
        this._contentLoaded = true;
    }

    internal static void SetOpacity(UIElement target, double value)
    {
        target.Opacity = value;
    }
}
