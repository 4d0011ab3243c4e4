/*
 * Code-behind for a page whose controls are built from its markup when the page is constructed.
 */
namespace PostIt.Views;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using PostIt.Controls;
using PostIt.Services;
using PostIt.Views.Invoice;
using Yavsc.Api.Client;

public partial class ProviderOngoingRequestsPage : ContentPage
{
    public ProviderOngoingRequestsPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// AvaloniaXamlLoader populates this instance from the page's markup.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
