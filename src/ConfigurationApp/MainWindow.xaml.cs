/*
 * Builds the main window and binds it to a new MainViewModel that uses the default services.
 */
using System.Windows;
using ConfigurationApp.ViewModels;

namespace ConfigurationApp;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = new MainViewModel();
    }
}
