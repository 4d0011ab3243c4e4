/*
 * Creates a page whose content comes entirely from its paired XAML markup, loaded when
 * constructed.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using PostIt.ViewModels;

namespace PostIt.Views;

public partial class BillingQueryDetailsPage : ContentPage
{
    public BillingQueryDetailsPage()
    {
        // Loads the XAML, so its controls exist only after this call.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
