using CommunityToolkit.Mvvm.ComponentModel;
using PostIt.Controls;
using PostIt.Views;

namespace PostIt.ViewModels;

/// <summary>A screen's view model: the host that opened it, its status and its busy flag.</summary>
public abstract partial class PageViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isBusy;

    public MainView? Host { get; set; }

    public Status Status { get; } = new();

    /// <summary>Runs a call while busy; a failure is shown, not thrown.</summary>
    protected async Task RunAsync(Func<Task> action)
    {
        IsBusy = true;
        try
        {
            await action();
        }
        catch (Exception e)
        {
            ShowError($"Erreur : {e.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    protected virtual void ShowError(string message) => Status.Show(message, true);
}
