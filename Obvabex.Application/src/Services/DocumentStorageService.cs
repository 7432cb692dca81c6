using System;
using System.Diagnostics;
using System.IO;

namespace Obvabex.Application.Services;

/// <summary>
/// The Welcome.pdf shipped beside the program, the user's copy of it in the app's documents
/// folder, and showing files in the file manager.
/// </summary>
public class DocumentStorageService : IDocumentStorageService
{
    private const string WelcomeFileName = "Welcome.pdf";

    private static string DocumentsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "Obvabex");

    /// <summary>
    /// local gives the shipped file, otherwise the user's copy.
    /// </summary>
    public string GetWelcomeFilePath(bool local = false)
    {
        return local
            ? Path.Combine(AppContext.BaseDirectory, WelcomeFileName)
            : Path.Combine(DocumentsFolder, WelcomeFileName);
    }

    /// <summary>
    /// Copies the shipped file to the user's copy, unless that exists already, so the user's
    /// changes to it are kept.
    /// </summary>
    public void CopyWelcomeFile()
    {
        var target = GetWelcomeFilePath();
        if (File.Exists(target))
        {
            return;
        }

        Directory.CreateDirectory(DocumentsFolder);
        File.Copy(GetWelcomeFilePath(true), target);
    }

    /// <summary>
    /// Opens the folder of the file with the file selected.
    /// </summary>
    public void OpenInFolder(string filePath)
    {
        Process.Start("explorer.exe", "/select, \"" + filePath + "\"");
    }
}
