/*
 * Code-behind for the ID tab view; it only loads its markup.
 */
using System.Windows.Controls;

namespace ConfigurationApp.Views.Tabs;

public partial class IdTabView : UserControl
{
    public IdTabView()
    {
        InitializeComponent();
    }
}
