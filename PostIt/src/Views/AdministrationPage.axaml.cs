/*
 * Page code-behind; the constructor builds its controls from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PostIt.Views;

public partial class AdministrationPage : ContentPage
{
    public AdministrationPage()
    {
        this.InitializeComponent();
    }
}
