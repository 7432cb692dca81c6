/*
 * Keeps a most-recent-first list of document paths, at most thirty, mirrored to a text file in the
 * local folder with one path per line. The list loads lazily on first access. Paths whose files no
 * longer exist are dropped and the file is rewritten. An empty result falls back to the welcome
 * file. Load and save notices from the messenger call Add, which moves the path to the front,
 * saves the list and broadcasts a reload notice. GetRecent reloads when any listed file has
 * vanished and then returns up to the requested count.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using ObvaBex.Desktop.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using FileInfo = Obvabex.Application.Messenger.FileInfo;

namespace Obvabex.Application.Services;

public class RecentFilesService : IRecentFilesService
{
    private const int MAX_FILES_INTERNAL = 30;
    private const string RECENT_DOCS_FILE_NAME = "SPdf_rd.tmp";

    private readonly IMessenger _messengerInstance;
    private readonly IDocumentStorageService _documentStorageService;

    /// <summary>
    /// The path is recomputed from the local folder on each read.
    /// </summary>
    private string _recentDocsFilePath => Path.Combine(Constants.PathToLocalFolder, RECENT_DOCS_FILE_NAME);
    /// <summary>
    /// The lock guards only the file read and write, not the in-memory list.
    /// </summary>
    private readonly object fileAccessLock = new object();

    private List<string> _recentFiles;
    private List<string> RecentFiles
    {
        // The first read loads from disk. Assigning a new list replaces it without touching the
        // file.
        get => _recentFiles ??= LoadRecentDocuments();
        set => _recentFiles = value;
    }

    public RecentFilesService(IMessenger messengerInstance, IDocumentStorageService documentStorageService, ILogger logger)
    {
        _messengerInstance = messengerInstance;
        _documentStorageService = documentStorageService;

        _messengerInstance.Register<MessengerNotification<FileInfo>>(this, DocChanged);
    }

    private void DocChanged(MessengerNotification<FileInfo> notificationMessage)
    {
        if (notificationMessage.Type == MessengerEnum.DocLoaded || notificationMessage.Type == MessengerEnum.DocSaved)
        {
            Add(notificationMessage.Content.FilePath);
        }
    }

    private List<string> LoadRecentDocuments()
    {
        var recentDocumentsList = new List<string>();

        // With no file yet, the list holds only the welcome entry and nothing is written.
        if (!File.Exists(_recentDocsFilePath))
        {
            recentDocumentsList.Add(_documentStorageService.GetWelcomeFilePath(true));
            return recentDocumentsList;
        }

        bool missingFiles = false;
        lock (fileAccessLock)
        {
            foreach (var filepath in File.ReadAllLines(_recentDocsFilePath).ToList())
            {
                if (File.Exists(filepath))
                {
                    recentDocumentsList.Add(filepath);
                }
                else
                {
                    missingFiles = true;
                }
            }
        }

        // This check runs after filtering, so a file whose paths have all vanished still yields
        // the welcome entry.
        if (recentDocumentsList.Count == 0)
        {
            recentDocumentsList.Add(_documentStorageService.GetWelcomeFilePath(true));
        }

        // The rewrite happens only when paths were dropped, and the saved lines may then include
        // the welcome entry added just above.
        if (missingFiles)
        {
            SaveRecentDocuments(recentDocumentsList.ToArray());
        }

        return recentDocumentsList;
    }

    public void Add(string fullPath)
    {
        AddNewInMem(fullPath);

        SaveRecentDocuments(RecentFiles.ToArray());

        _messengerInstance.Send<MessengerNotification<bool>>(new MessengerNotification<bool>(
            false, MessengerEnum.ReloadRecentFiles));
    }

    private void AddNewInMem(string fullPath)
    {
        if (fullPath == _documentStorageService.GetWelcomeFilePath(false))
        {
            RecentFiles.Remove(_documentStorageService.GetWelcomeFilePath(true));
        }
        
        // Removing before inserting keeps each path once. For example, [a, b, c] plus c becomes
        // [c, a, b].
        if (RecentFiles.Contains(fullPath))
        {
            var iExistingFile = RecentFiles.IndexOf(fullPath);
            if (iExistingFile != -1)
            {
                RecentFiles.RemoveAt(iExistingFile);
            }
        }
        RecentFiles.Insert(0, fullPath);
        // A 31st entry pushes out the last, oldest one, so the count stays at 30.
        if (RecentFiles.Count > MAX_FILES_INTERNAL)
        {
            RecentFiles.RemoveAt(RecentFiles.Count - 1);
        }
    }

    private void SaveRecentDocuments(string[] listToSave)
    {
        lock (fileAccessLock)
        {
            File.WriteAllLines(_recentDocsFilePath, listToSave);
        }
    }

    public IList<RecentFile> GetRecent(int maxFiles, bool forceReload = false)
    {
        if (forceReload)
        {
            RecentFiles = LoadRecentDocuments();
        }
        else
        {
            // We check if all files from the list exist, 
            // otherwise we reload the file list in order to exclude invalid files.
            var recentFilesCount = RecentFiles.Count;
            var existingFilesCount = 0;
            foreach (var filePath in RecentFiles)
            {
                if (File.Exists(filePath))
                {
                    existingFilesCount += 1;
                }
            }

            // Even one missing path triggers a reload, which also rewrites the file without it.
            if (existingFilesCount < recentFilesCount)
            {
                RecentFiles = LoadRecentDocuments();
            }
        }

        // A maxFiles equal to or above the count returns the whole list. For example, asking for 5
        // of 3 entries returns all 3.
        return (maxFiles > RecentFiles.Count ? RecentFiles : RecentFiles.GetRange(0, maxFiles))
                .Select(x => new RecentFile(x))
                .ToImmutableArray();
    }
}
