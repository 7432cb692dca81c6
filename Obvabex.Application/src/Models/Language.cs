/*
 * Observable language entry with a display name, a short name and a selection flag; each setter
 * goes through MvvmLight's Set, which raises PropertyChanged only when the value changes.
 */
using GalaSoft.MvvmLight;

namespace Obvabex.Application.Models
{
    public class Language : ObservableObject
    {
        string _languageName;
        public string LanguageName
        {
            get =>_languageName;
            set =>Set(ref _languageName,value);
        }

        string _languageShortName;
        public string LanguageShortName
        {
            get => _languageShortName;
            set => Set(ref _languageShortName, value);
        }

        bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected,value);
        }
    }
}
