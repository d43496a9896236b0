/*
 * Exposes a DesignedDeviceApplication's localized name for editing under one property grid
 * category, and rejects a new name that the ToolDocument already resolves to a device. The adapter
 * subscribes to the static LocalizationProvider events and raises PropertyChanged for DeviceName
 * when the add-in or culture changes, so bound views re-read the text. Because those events are
 * static, they hold a reference to this instance until Dispose detaches the handlers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ToolTree
{
    /// <summary>
    ///     Provides a convenient WPF adapter class for exposing
    ///     <see cref="DesignedDeviceApplication" /> properties to the <see cref="ToolPropertyGrid" />.
    /// </summary>
    public class DevicePropertiesAdapter : IDisposable, INotifyPropertyChanged
    {
        private const string DevicePropertiesCategoryName = "Device Properties";
        private readonly DesignedDeviceApplication _designedDeviceApplication;
        private readonly ToolDocument _toolDocument;

        public DevicePropertiesAdapter(DesignedDeviceApplication designedDeviceApplication, ToolDocument toolDocument)
        {
            this._designedDeviceApplication = designedDeviceApplication;
            this._toolDocument = toolDocument;

            LocalizationProvider.LocalizationAddInChanged += LocalizationProvider_LocalizationAddInChanged;
            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
        }

        #region IDisposable Members

        public void Dispose()
        {
            LocalizationProvider.LocalizationAddInChanged -= LocalizationProvider_LocalizationAddInChanged;
            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
        }

        #endregion

        [Category(DevicePropertiesCategoryName)]
        [DisplayName("Name")]
        public LocalizedString DeviceName
        {
            get { return this._designedDeviceApplication.Name.LocalizedName; }
            set
            {
                // Assigning the current name returns without validation, so committing an unedited
                // value never throws.
                if (!this._designedDeviceApplication.Name.LocalizedName.Equals(value))
                {
                    // The name is applied only when a document is present and it has no device by
                    // that name; in every other case an ArgumentException is thrown with the
                    // rejected name's default text.
                    if ((this._toolDocument != null) && AllowToolDeviceNameChange(value))
                        this._designedDeviceApplication.Name.LocalizedName = value;
                    else
                        throw new ArgumentException(String.Format("Another device is already named {0}. Please try a different name.",
                                                                  value.DefaultText));
                }
            }
        }

        bool AllowToolDeviceNameChange(LocalizedString nameToValidate)
        {
            // Lookup uses the string form of the localized name, and a null result means no device
            // in the document uses it.
            return this._toolDocument.GetDeviceName (nameToValidate.ToString()) == null;
        }

        /// <summary>
        /// The name text can depend on the active add-in, so the grid is told to re-read
        /// DeviceName.
        /// </summary>
        void LocalizationProvider_LocalizationAddInChanged(bool addInAssigned)
        {
            SignalPropertyChanged(() => DeviceName);
        }

        void LocalizationProvider_CurrentCultureChanged(CultureInfo culture)
        {
            SignalPropertyChanged(() => DeviceName);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips notification when nothing is subscribed; the lambda names the
        /// property being reported.
        /// </summary>
        void SignalPropertyChanged(Expression<Func<object>> property)
        {
            if (PropertyChanged != null)
                PropertyChanged.Notify(property);
        }

        #endregion
    }
}
