/*
 * Abstract observable base shared by the tool models, holding the header, trigger, description and
 * image path plus the selected, enabled and pro flags. Each setter goes through Set, which assigns
 * the field and raises PropertyChanged only when the value differs, so bindings refresh without
 * extra calls.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight;

namespace Obvabex.Application.Modules.EditingTools
{
    public abstract class ToolModelBase : ObservableObject
    {
        private string _header;
        private bool _isSelected;
        private string _trigger;
        private string _description;
        /// <summary>
        /// Tools start enabled; every other field starts at its default, null or false.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isPro;
        private string _imgPath;

        public string Header
        {
            get => _header;
            set => Set(() => Header, ref _header, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(() => IsSelected, ref _isSelected, value);
        }

        public string Trigger
        {
            get => _trigger;
            set => Set(() => Trigger, ref _trigger, value);
        }

        public string Description
        {
            get => _description;
            set => Set(() => Description, ref _description, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(() => IsEnabled, ref _isEnabled, value);
        }

        public bool IsPro
        {
            get => _isPro;
            set => Set(() => IsPro, ref _isPro, value);
        }

        public string ImgPath
        {
            get => _imgPath;
            set => Set(() => ImgPath, ref _imgPath, value);
        }

        /// <summary>
        /// The constructor is protected, so only derived tool models can be created.
        /// </summary>
        protected ToolModelBase() { }
    }
}
