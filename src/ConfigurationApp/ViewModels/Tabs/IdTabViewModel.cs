/*
 * Exposes the shared EditData instance to the ID tab view and holds no state or logic of its own.
 */
using ConfigurationApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigurationApp.ViewModels.Tabs;

public partial class IdTabViewModel : ObservableObject
{
    private readonly EditData _editData;

    public EditData EditData => _editData;

    public IdTabViewModel(EditData editData)
    {
        _editData = editData;
    }
}
