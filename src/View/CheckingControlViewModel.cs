/*
 * Holds the display state of the update-check view as properties whose setters raise change
 * notifications, so bound controls refresh on each assignment. SwitchcheckInfo turns a check
 * result into a message, an icon path and the visibility of the version line, writing through
 * those same setters. It never touches CheckVisible or CheckInfoVisible, so the caller has to
 * switch those itself to move from the checking display to the result display.
 */
using System.Windows;

using ZwUpdateHost.Model;
using static ZwUpdateHost.Model.Service;
using ZwUpdateHost.ViewModel;

namespace ZwUpdateHost.View
{
    public class CheckingControlViewModel : ViewModelBase
    {
        public Visibility CheckVisible
        {
            get { return this.checkVisible; }
            set
            {
                this.checkVisible = value;
                // The string passed must match the property name exactly, or listeners bound to
                // CheckVisible never refresh; the event is raised even when the new value equals
                // the old one.
                this.NotifyPropertyChanged("CheckVisible");
            }
        }

        public Visibility CheckInfoVisible
        {
            get { return this.checkInfoVisible; }
            set
            {
                this.checkInfoVisible = value;
                this.NotifyPropertyChanged("CheckInfoVisible");
            }
        }

        public string CheckInfoText
        {
            get { return checkInfoText; }
            set
            {
                this.checkInfoText = value;
                this.NotifyPropertyChanged("CheckInfoText");
            }
        }

        public string CheckInfoImagePath
        {
            get { return checkInfoImagePath; }
            set
            {
                this.checkInfoImagePath = value;
                this.NotifyPropertyChanged("CheckInfoImagePath");
            }
        }

        public string VersionInfoText
        {
            get { return this.versionInfoText; }
            set
            {
                this.versionInfoText = value;
                this.NotifyPropertyChanged("VersionInfoText");
            }
        }

        public Visibility VersionInfoVisible
        {
            get { return this.versionInfoVisible; }
            set
            {
                this.versionInfoVisible = value;
                this.NotifyPropertyChanged("VersionInfoVisible");
            }
        }

        /// <summary>
        /// Each known state sets the text from the language resources and picks the correct or
        /// error icon; a state outside the four cases falls through the switch and leaves every
        /// property as it was.
        /// </summary>
        public void SwitchcheckInfo(CheckState eCheckState)
        {
            switch (eCheckState)
            {
                case CheckState.NoUpdate:
                    {
                        CheckInfoText = ZwUpdateResourceManager.GetLanguageResource("ID_Info_LatestVersion");
                        CheckInfoImagePath = "../Resource/ZwUpdateCorrectMsg.ico";
                        VersionInfoVisible = Visibility.Visible;
                        // Only the no-update case fills VersionInfoText; the error cases keep
                        // whatever text was there but collapse the line, so stale text is not
                        // shown.
                        VersionInfoText = UpdateConfig.Instance.DisplayVersion;
                        break;
                    }
                case CheckState.InternetError:
                    {
                        CheckInfoText = ZwUpdateResourceManager.GetLanguageResource("ID_Error_InternetError");
                        CheckInfoImagePath = "../Resource/ZwUpdateErrorMsg.ico";
                        // Collapsed, unlike the initial Hidden state, so the version line takes no
                        // layout space.
                        VersionInfoVisible = Visibility.Collapsed;
                        break;
                    }
                case CheckState.ServerNotFound:
                    {
                        CheckInfoText = ZwUpdateResourceManager.GetLanguageResource("ID_Info_ServerBusy");
                        CheckInfoImagePath = "../Resource/ZwUpdateErrorMsg.ico";
                        VersionInfoVisible = Visibility.Collapsed;
                        break;
                    }
                case CheckState.DownLoadError:
                    {
                        CheckInfoText = ZwUpdateResourceManager.GetLanguageResource("ID_Error_DownloadInternetError");
                        CheckInfoImagePath = "../Resource/ZwUpdateErrorMsg.ico";
                        VersionInfoVisible = Visibility.Collapsed;
                        break;
                    }
            }
        }

        private Visibility checkVisible = Visibility.Visible;
        /// <summary>
        /// Together with checkVisible starting Visible, the checking part shows and the result part
        /// does not until a caller changes them.
        /// </summary>
        private Visibility checkInfoVisible = Visibility.Hidden;

        private string checkInfoText = "当前已是最新版本";
        private string checkInfoImagePath = "../Resource/correct.jpg";

        private string versionInfoText = "";

        private Visibility versionInfoVisible = Visibility.Hidden;
    }
}
