/*
 * Code-behind for the Advanced tab view; it only loads its markup.
 */
using System.Windows.Controls;

namespace ConfigurationApp.Views.Tabs;

public partial class AdvancedTabView : UserControl
{
    public AdvancedTabView()
    {
        InitializeComponent();
    }
}
