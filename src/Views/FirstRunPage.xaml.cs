/*
 * Shows the first-run screen bound to the view model it is given.
 */
using BrimeVik.ViewModels;

namespace BrimeVik.Views;

public partial class FirstRunPage : ContentPage
{
    public FirstRunPage(FirstRunViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
