/*
 * Code-behind for the About tab view; it only loads its markup.
 */
using System.Windows.Controls;

namespace ConfigurationApp.Views.Tabs;

public partial class AboutTabView : UserControl
{
    public AboutTabView()
    {
        InitializeComponent();
    }
}
