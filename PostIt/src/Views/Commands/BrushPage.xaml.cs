/*
 * Page whose controls are declared in XAML and loaded at construction.
 */
using Avalonia.Controls;

namespace PostIt.Views.Commands;

public partial class BrushPage : ContentPage
{
    public BrushPage()
    {
        InitializeComponent();
    }
}
