using System;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigurationApp.Models
{
    /// <summary>
    /// Settings data model with validation
    /// </summary>
    public partial class EditData : ObservableValidator
    {
        /// <summary>
        /// Target device ID
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomValidation(typeof(EditData), nameof(ValidateDeviceId))]
        private string id = string.Empty;

        /// <summary>
        /// Device name
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomValidation(typeof(EditData), nameof(ValidateName))]
        private string name = string.Empty;

        /// <summary>
        /// DID value
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "DID is required.")]
        private string did = string.Empty;

        /// <summary>
        /// SDID value
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "SDID is required.")]
        private string sdid = string.Empty;

        /// <summary>
        /// Enable ID mode
        /// </summary>
        [ObservableProperty]
        private bool enableIdAddition = true;

        /// <summary>
        /// SDI input equalizer
        /// </summary>
        [ObservableProperty]
        private bool sdiInputEqualizer = true;

        /// <summary>
        /// Validate the current state
        /// </summary>
        /// <returns>True if valid, false if invalid</returns>
        public bool IsValid()
        {
            // Force validation of all properties
            ValidateAllProperties();
            // HasErrors includes the Required checks on DID/SDID, but it does not check that they
            // are valid hex.
            return !HasErrors;
        }

        /// <summary>
        /// Get formatted DID/SDID string
        /// </summary>
        /// <returns>Formatted DID/SDID string</returns>
        public string GetFormattedDidSdid()
        {
            return $"{Did} / {Sdid}";
        }

        /// <summary>
        /// Get DID value as byte
        /// </summary>
        /// <returns>DID value as byte</returns>
        public byte GetDidByte()
        {
            // A trailing "h" or "H" is removed before parsing as hex, so "5Fh" gives 0x5F. Text
            // that is not hex, or a value above FF, throws.
            return Convert.ToByte(Did.Trim().TrimEnd('h', 'H'), 16);
        }

        /// <summary>
        /// Get SDID value as byte
        /// </summary>
        /// <returns>SDID value as byte</returns>
        public byte GetSdidByte()
        {
            return Convert.ToByte(Sdid.Trim().TrimEnd('h', 'H'), 16);
        }

        /// <summary>
        /// Validate device ID
        /// </summary>
        /// <param name="value">Device ID to validate</param>
        /// <param name="context">Validation context</param>
        /// <returns>Validation result</returns>
        public static ValidationResult ValidateDeviceId(string? value, ValidationContext context)
        {
            if (string.IsNullOrEmpty(value))
                return new ValidationResult("ID is required.");
            
            // Must be 1 to 16 characters, for example "CAM_01".
            if (value.Length < 1 || value.Length > 16)
                return new ValidationResult("ID must be 1-16 characters.");
            
            // Only uppercase letters are allowed; "cam1" fails.
            if (!System.Text.RegularExpressions.Regex.IsMatch(value, @"^[A-Z0-9_]+$"))
                return new ValidationResult("ID must be ASCII alphanumeric characters or underscores.");
                
            return ValidationResult.Success!;
        }

        /// <summary>
        /// Validate device name
        /// </summary>
        /// <param name="value">Device name to validate</param>
        /// <param name="context">Validation context</param>
        /// <returns>Validation result</returns>
        public static ValidationResult ValidateName(string? value, ValidationContext context)
        {
            // The name is optional, so empty or null passes.
            if (string.IsNullOrEmpty(value))
                return ValidationResult.Success!;
            
            var stringInfo = new System.Globalization.StringInfo(value!);
            // The length is counted in text elements, so a combined emoji counts as one. The UTF-8
            // limit of 80 bytes is checked on its own as well.
            if (stringInfo.LengthInTextElements > 20)
                return new ValidationResult("Name must not exceed 20 characters.");
            
            if (System.Text.Encoding.UTF8.GetByteCount(value!) > 80)
                return new ValidationResult("Name must not exceed 80 bytes in UTF-8 encoding.");
                
            return ValidationResult.Success!;
        }
    }
}
