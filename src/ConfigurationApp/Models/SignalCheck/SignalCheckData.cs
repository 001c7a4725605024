using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigurationApp.Models.SignalCheck
{
    /// <summary>
    /// Signal check result model
    /// </summary>
    public class SignalCheckResult
    {
        /// <summary>
        /// Collection of check data
        /// </summary>
        public ObservableCollection<SignalCheckData> Data { get; set; } = new();
    }

    /// <summary>
    /// Signal check data item
    /// </summary>
    public partial class SignalCheckData : ObservableObject
    {
        /// <summary>
        /// DID/SDID combination string
        /// </summary>
        [ObservableProperty]
        private string didSdid = string.Empty;

        /// <summary>
        /// Data count
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayData))]
        private int? data;

        /// <summary>
        /// Display formatted data for UI
        /// </summary>
        public string DisplayData => (Data ?? -1) switch
        {
            0 => "Not used",
            1 => "Used", 
            255 => "-",
            _ => "-"
        };

        /// <summary>
        /// The backing fields are set directly, so no change notifications are raised during
        /// construction.
        /// </summary>
        public SignalCheckData(string didSdid, int? data)
        {
            this.didSdid = didSdid;
            this.data = data;
        }

        public SignalCheckData()
        {
        }
    }
}
