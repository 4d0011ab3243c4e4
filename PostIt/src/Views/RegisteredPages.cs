// Pages and dialogs the service graph registers; their screens are not part of this program.
using Avalonia.Controls;

namespace PostIt.Views
{
    /// <summary>
    /// Declared with no body, this page adds nothing to ContentPage, and the same holds for every
    /// page here; resolving one yields an empty ContentPage of that type.
    /// </summary>
    public class SettingsPage : ContentPage;
    public class AboutPage : ContentPage;
    public class HomePage : ContentPage;
    public class SignaturePage : ContentPage;
    public class CirclesPage : ContentPage;
    public class ActivitiesPage : ContentPage;
    public class MyFilesPage : ContentPage;
    public class UserProfilePage : ContentPage;
    public class PerformerConfigurationPage : ContentPage;
    /// <summary>
    /// This dialog and PostAclDialog derive from Window rather than ContentPage, so each is a
    /// top-level window of its own.
    /// </summary>
    public class AddCircleMemberDialog : Window;
}

namespace PostIt.Views.Blogs
{
    public class BlogsPage : ContentPage;
    public class PostAclDialog : Window;
}

namespace PostIt.Views.Chat
{
    public class ChatPage : ContentPage;
}

namespace PostIt.Views.Commands
{
    public class CommandFormsPage : ContentPage;
    public class RdvPage : ContentPage;
}

namespace PostIt.Views.Invoice
{
    public class BillingQueriesPage : ContentPage;
    public class EstimateEditionPage : ContentPage;
    public class EstimateListPage : ContentPage;
    public class EstimateValidationPage : ContentPage;
}

namespace PostIt.ViewModels
{
    /// <summary>
    /// The view models here have no base type and no members, so each offers only the implicit
    /// parameterless constructor.
    /// </summary>
    public class AboutPageViewModel;
    public class HomePageViewModel;
    public class UserProfilePageViewModel;
    public class PerformerConfigurationPageViewModel;
    public class SignaturePageViewModel;
    public class CirclesPageViewModel;
    public class ActivitiesPageViewModel;
    public class BlogsViewModel;
}

namespace PostIt.ViewModels.Chat
{
    public class ChatViewModel;

    /// <summary>
    /// Gives objects a read-only label; the tests build a RelayCheckCommand with a label and read
    /// it back through this interface.
    /// </summary>
    public interface IWithLabel
    {
        string Label { get; }
    }
}
