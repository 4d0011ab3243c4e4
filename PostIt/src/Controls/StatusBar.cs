using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PostIt.Controls;

/// <summary>A page's last message, an error or not.</summary>
public partial class Status : ObservableObject
{
    [ObservableProperty]
    private string? _message;

    [ObservableProperty]
    private bool _isError;

    public void Show(string message, bool isError = false)
    {
        Message = message;
        IsError = isError;
    }
}

/// <summary>Shows the <see cref="Status"/> it is given as DataContext; errors in red.</summary>
public class StatusBar : TextBlock
{
    public StatusBar()
    {
        TextWrapping = TextWrapping.Wrap;
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
        this[!TextProperty] = new Binding(nameof(Status.Message));
        this[!ForegroundProperty] = new Binding(nameof(Status.IsError))
        {
            Converter = new FuncValueConverter<bool, IBrush>(error => error ? Brushes.Firebrick : Brushes.DarkGreen),
        };
    }
}
