/*
 * Holds the user's choice of where processed files go and turns source paths into output paths for
 * that choice. The constructor restores the saved choice from application settings and falls back
 * to the original folder when a saved custom folder no longer exists. SetFileLocation, which the
 * command also calls, updates the choice, the folder and the saved settings together. The path
 * helpers join the chosen folder with the source file name, or keep the source path when the
 * original folder is chosen, and ConvertedFileLocation shows either the picked folder or the
 * choice's display text.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Obvabex.Application.Properties;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Extensions;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Application.Services.Conversion;

namespace Obvabex.Application.Modules.EditingTools {
    public class FileLocationSelectorViewModel : ViewModelBase {
        /// <summary>
        /// Output paths longer than this many characters fall back to the source folder in
        /// PopulateFileLocationAndPath.
        /// </summary>
        private const int MAX_PATH = 255;

        /// <summary>
        /// True only while a folder pick is being set up, so ConvertedFileLocation shows the
        /// choice's text instead of the old folder.
        /// </summary>
        private bool _isConvertedFileLocationSelecting;
        private readonly GenericToolViewModelBase _parent;

        private bool _isSaveOptionsVisible;
        private OutputType _outputType = OutputType.Duplicate;
        private FileLocationType _fileLocationType;
        private string _convertedFileLocation;
        public FileLocationSelectorViewModel(GenericToolViewModelBase parent, bool isSaveOptionsVisible = false) {
            _parent = parent;
            // The saved setting is an int cast back to the enum. For PickLocation the folder is
            // read straight from settings, because calling SetFileLocation with it would open the
            // folder dialog.
            FileLocationType = (FileLocationType)Settings.Default.ProcessedFileSelectedPath;
            if (FileLocationType == FileLocationType.PickLocation) {
                if (Directory.Exists(Settings.Default.CustomSelectedPath)) {
                    _convertedFileLocation = Settings.Default.CustomSelectedPath;
                }
                else
                {
                    // fallback to original folder if directory doesn't exist (deleting file, disconnecting an external drive
                    FileLocationType=FileLocationType.OriginalFolder;
                }

            } else {
                // For the other choices this fills the folder and saves the choice again; for
                // OriginalFolder the folder stays null.
                SetFileLocation(FileLocationType);
            }

            if (isSaveOptionsVisible) {
                IsSaveOptionsVisible = true;
            }

            SetFileLocationCommand = new RelayCommand<FileLocationType>(SetFileLocation);
        }

        public GenericToolViewModelBase Parent {
            get {
                return _parent;
            }
        }

        public bool IsSaveOptionsVisible {
            get {
                return _isSaveOptionsVisible;
            }
            set {
                Set(ref _isSaveOptionsVisible, value);
            }
        }

        public OutputType OutputType {
            get {
                return _outputType;
            }
            set {
                Set(ref _outputType, value);
            }
        }

        public FileLocationType FileLocationType {
            get {
                return _fileLocationType;
            }
            set {
                // ConvertedFileLocation is raised as well, since its text depends on this choice.
                Set(ref _fileLocationType, value);
                RaisePropertyChanged(()=>ConvertedFileLocation);
            }
        }

        public string ConvertedFileLocation {
            get {
                // A picked folder shows its path; every other choice, and a pick in progress,
                // shows the enum's display text.
                if (_fileLocationType == FileLocationType.PickLocation && !_isConvertedFileLocationSelecting) {
                    return _convertedFileLocation;
                }
                return _fileLocationType.EnumToString();
            }
        }

        public RelayCommand<FileLocationType> SetFileLocationCommand {get; }
 
        public void SetFileLocation(FileLocationType fileLocationType) 
        {
            // The earlier choice and folder are kept so a cancelled dialog can restore them.
            var previousType = FileLocationType;
            var lastLocation = _convertedFileLocation;

            switch (fileLocationType) {
                case FileLocationType.ObvabexFolder:
                    _convertedFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Obvabex");
                    // Creates the folder under Documents when absent; CreateDirectory does nothing
                    // if it already exists.
                    Directory.CreateDirectory(_convertedFileLocation);
                    break;
                case FileLocationType.Desktop:
                    _convertedFileLocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    break;
                case FileLocationType.PickLocation:
                    _isConvertedFileLocationSelecting = true;
                    // Setting the type while the flag is raised makes bindings show the choice's
                    // text before the dialog opens.
                    FileLocationType = fileLocationType;
                    var openFolderDialog = new OpenFolderDialog();
                    _isConvertedFileLocationSelecting = false;
                    if (!(openFolderDialog.ShowDialog() ?? false)) {
                        // On cancel, the earlier choice and its path are restored.
                        _convertedFileLocation = lastLocation;
                        FileLocationType = previousType;
                        return;
                    }
                    _convertedFileLocation = openFolderDialog.Folder;
                    // Only a confirmed pick is saved as the custom folder.
                    Settings.Default.CustomSelectedPath = openFolderDialog.Folder;
                    Settings.Default.Save();
                    break;
                case FileLocationType.OriginalFolder:
                    break;
            }

            FileLocationType = fileLocationType;
            // Each accepted choice is saved at once, so the next instance of this selector
            // restores it.
            Settings.Default.ProcessedFileSelectedPath = (int)fileLocationType;
            Settings.Default.Save();
        }

        public string GetConvertedFilePath(ConvertedDocument convertedDocument) {
            // Uses the document's own location type, not this selector's; e.g. folder C:\Out with
            // source D:\In\a.pdf gives C:\Out\a.pdf.
            return convertedDocument.FileLocationType == FileLocationType.OriginalFolder ? convertedDocument.SourceFilePath : _convertedFileLocation + "\\" + Path.GetFileName(convertedDocument.SourceFilePath);
        }

        public void PopulateFileLocationAndPath(ConvertedDocument convertedDocument) {
            convertedDocument.FileLocationType = FileLocationType;
            // The length check uses the full name with the _converted suffix and .pdf extension,
            // e.g. a.pdf becomes a_converted.pdf in the chosen folder.
            var defaultPath = GetConvertedFilePath(convertedDocument, ".pdf");

            // If too long, use path of original source
            if (defaultPath.Length > MAX_PATH) {
                // Switching the document to OriginalFolder makes the path be built beside the
                // source instead.
                convertedDocument.FileLocationType = FileLocationType.OriginalFolder;
                convertedDocument.ConvertedFilePath = GetConvertedFilePath(convertedDocument, ".pdf");
                return;
            }

            convertedDocument.ConvertedFilePath = defaultPath;
        }

        public string GetConvertedFilePath(string pdfFilePath, string tool) {
            var outputPath = FileLocationType == FileLocationType.OriginalFolder ? pdfFilePath : _convertedFileLocation + "\\" + Path.GetFileName(pdfFilePath);
            // Uses this selector's choice, then adds a timestamp to the second and the tool name
            // before the extension, e.g. C:\Out\a.pdf with tool compress becomes
            // C:\Out\a_yyyyMMddHHmmss_compress.pdf with the current time filled in.
            var outputPdf = Path.ChangeExtension(outputPath, null) + $"_{DateTime.Now:yyyyMMddHHmmss}_{tool}{Path.GetExtension(outputPath)}";
            
            // Overwrite returns the input path unchanged, so the tool writes over the source.
            return OutputType switch {
                OutputType.Overwrite => pdfFilePath,
                _                  => outputPdf
            };
        }

        /// <summary>
        /// Keeps the folder and base name of the document's output path and swaps in the suffix and
        /// extension, e.g. a.pdf with .docx gives a_converted.docx.
        /// </summary>
        public string GetConvertedFilePath(ConvertedDocument document, string extension, string suffix = "_converted") {
            var path = GetConvertedFilePath(document);
            var directory = Path.GetDirectoryName(path);
            var filename = Path.GetFileNameWithoutExtension(path);
            return Path.Combine(directory, $"{filename}{suffix}{extension}");
        }
        /// <summary>
        /// Applies the same folder rule to a bare name or path, without changing the file name.
        /// </summary>
        public string GetFilePath(string fileName) {
            return FileLocationType == FileLocationType.OriginalFolder ? fileName : _convertedFileLocation + "\\" + Path.GetFileName(fileName);
        }
    }
}
