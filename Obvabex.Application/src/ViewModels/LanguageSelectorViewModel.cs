/*
 * Lets the user pick the interface language from a fixed list and apply it. DataLoading marks the
 * entry that matches the current language. Between that and SetLanguage the IsSelected flags may
 * be changed from outside, and SetLanguage reads back the first flagged entry, switches the
 * translation culture and saves the short name to application settings. Both SetLanguage and
 * CloseLanguageSelectorWindow end by sending a CloseChildWindow message through the MVVM Light
 * messenger, so the window closes either way; only SetLanguage applies a choice. The list and its
 * flags are the only state the commands share.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Properties;
using ObvaBex.Desktop.Extensions;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Obvabex.Application.ViewModels
{
    public class LanguageSelectorViewModel:ViewModelBase

    {

        /// <summary>
        /// Each LanguageShortName is passed to CultureInfo when chosen, so it must be a culture
        /// name CultureInfo accepts; LanguageName is not read in this class. All entries start
        /// unselected until DataLoading runs.
        /// </summary>
        public ObservableCollection<Language> LanguageList { get; } = new()
        {
             new Language {LanguageName = "English",LanguageShortName="en",IsSelected=false},
             new Language {LanguageName = "Arabic",LanguageShortName="ar",IsSelected=false},
             new Language {LanguageName = "Chinese Simplified",LanguageShortName="zh-CN",IsSelected=false},
             new Language {LanguageName = "Chinese Traditional",LanguageShortName="zh-TW",IsSelected=false},
             new Language {LanguageName = "Dansk",LanguageShortName="da",IsSelected=false},
             new Language {LanguageName = "Nederlands",LanguageShortName="nl",IsSelected=false},
             new Language {LanguageName = "Français",LanguageShortName="fr",IsSelected=false},
             new Language {LanguageName = "Deutsch",LanguageShortName="de",IsSelected=false},
             new Language {LanguageName = "Hindi",LanguageShortName="hi-IN",IsSelected=false},
             new Language {LanguageName = "Bahasa Indonesia",LanguageShortName="id",IsSelected=false},
             new Language {LanguageName = "Italiano",LanguageShortName="it",IsSelected=false},
             new Language {LanguageName = "Japanese",LanguageShortName="ja",IsSelected=false},
             new Language {LanguageName = "Korean",LanguageShortName="ko",IsSelected=false},
             new Language {LanguageName = "Bahasa Malaysia",LanguageShortName="ms-MY",IsSelected=false},
             new Language {LanguageName = "Norsk (bokmål) ",LanguageShortName="nb",IsSelected=false},
             new Language {LanguageName = "Polski",LanguageShortName="pl",IsSelected=false},
             new Language {LanguageName = "Português",LanguageShortName="pt-BR",IsSelected=false},
             new Language {LanguageName = "Russian",LanguageShortName="ru",IsSelected=false},
             new Language {LanguageName = "Español",LanguageShortName="es",IsSelected=false},
             new Language {LanguageName = "Svenska",LanguageShortName="sv",IsSelected=false},
             new Language {LanguageName = "Thai",LanguageShortName="th",IsSelected=false},
             new Language {LanguageName = "Türkçe",LanguageShortName="tr",IsSelected=false},
             new Language {LanguageName = "Ukrainian",LanguageShortName="uk",IsSelected=false},
             new Language {LanguageName = "Tiếng Việt",LanguageShortName="vi",IsSelected=false},
                };


        /// <summary>
        /// The commands are created here so a bound view can invoke them; none of them takes a
        /// parameter.
        /// </summary>
        public LanguageSelectorViewModel()
        {
            DataLoadingCommand = new RelayCommand(DataLoading);
            SetLanguageCommand = new RelayCommand(SetLanguage);
            CloseLanguageSelectorWindowCommand = new RelayCommand(CloseLanguageSelectorWindow);
            
        } 


        public RelayCommand SetLanguageCommand { get; set; }
        public RelayCommand CloseLanguageSelectorWindowCommand { get; set; }
        public RelayCommand DataLoadingCommand { get; set; }

        private void SetLanguage()
        {
            // If several entries are flagged, the first in list order wins; for example, with
            // English and Dansk both flagged, English is applied.
            Language l = LanguageList.FirstOrDefault(l => l.IsSelected);

            // With nothing flagged, the current culture and the saved setting stay unchanged, but
            // the window is still closed below.
            if (l!=null)
            {
                // The culture is built from the short name, so "pt-BR" gives Portuguese (Brazil);
                // Save then writes MyLanguage so the choice is kept in settings storage.
                TranslationSource.Instance.CurrentCulture = new CultureInfo(l.LanguageShortName);
                Settings.Default.MyLanguage = l.LanguageShortName;
                Settings.Default.Save();
            }

            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
        }

        /// <summary>
        /// Compares each short name exactly with TranslationSource.MyLanguage, so at most one entry
        /// is selected because the short names are distinct. If the stored value matches none (for
        /// example "en-US" against "en"), every flag is cleared.
        /// </summary>
        private void DataLoading() {

            LanguageList.ForEach(l => {
                l.IsSelected = l.LanguageShortName == TranslationSource.MyLanguage;
            });


          
        }


        /// <summary>
        /// Closes without applying: flag changes made since DataLoading stay in LanguageList but
        /// are not written to the culture or the settings.
        /// </summary>
        private void CloseLanguageSelectorWindow()
        {
            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));

        }
    }
}
