/*
 * Code-behind that gets an AboutViewModel from the factory in the application's service container
 * and sets it as the window's DataContext for binding.
 */
using System.Windows;
using Armour.Factories;
using Armour.MVVM.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Armour.MVVM.Views
{
    public partial class AboutWindow : Window
    {
        private AboutViewModel viewModel;
        
        public AboutWindow()
        {
            InitializeComponent();
            viewModel = App.Self.Services.GetService<IViewModelFactory>().CreateAboutViewModel();
            this.DataContext = viewModel;
        }
    }
}
