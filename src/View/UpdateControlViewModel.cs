/*
 * Bindable texts and ignore-button visibility for the update panel. Each setter raises a change
 * notification with the property's own name, so bindings refresh.
 */
using System.Windows;

using ZwUpdateHost.ViewModel;

namespace ZwUpdateHost.View
{
    public class UpdateControlViewModel : ViewModelBase
    {
        public string VersionNumber
        {
            get { return this.versionNumber; }
            set
            {
                this.versionNumber = value;
                this.NotifyPropertyChanged("VersionNumber");
            }
        }

        public string VersionInfo
        {
            get { return this.versionInfo; }
            set
            {
                this.versionInfo = value;
                this.NotifyPropertyChanged("VersionInfo");
            }
        }

        public Visibility IgnoreUpdateButtonVisibility
        {
            get { return this.ignoreUpdateButtonVisibility; }
            set
            {
                this.ignoreUpdateButtonVisibility = value;
                this.NotifyPropertyChanged("IgnoreUpdateButtonVisibility");
            }
        }

        private string versionNumber = "";
        private string versionInfo = "";
        /// <summary>
        /// The ignore button starts visible and the texts start empty rather than null until
        /// something sets them.
        /// </summary>
        private Visibility ignoreUpdateButtonVisibility = Visibility.Visible;
    }
}
