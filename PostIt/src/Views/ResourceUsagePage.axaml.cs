/*
 * A page whose content is loaded from its Avalonia markup during construction.
 */
using Avalonia.Controls;

namespace PostIt.Views
{
    public class ResourceUsagePage : ContentPage
    {
        public ResourceUsagePage()
        {
            InitializeComponent(true);
        }

        /// <summary>
        /// Passing false skips the markup load.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
