/*
 * Appends analytics events as CSV rows to a local file, but only when that file already exists, so
 * creating the file turns logging on. The first write on a new day replaces the file with a fresh
 * header and one row, and later writes that day append.
 */
using CsvHelper;
using CsvHelper.Configuration;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ObvaBex.Desktop.Tracking.CSV
{
  public class CSVEventLogger : IEventLogger
  {
    private readonly string _filePath = Path.Combine(Constants.PathToLocalFolder, "events.csv");
    private readonly object _fileWriteLock = new object();

    public void Log(AnalyticsEvent message, string baseAddress)
    {
      // A missing file means logging is off, and this method never creates it.
      if (!ShouldLog())
      {
        return;
      }

      lock (_fileWriteLock)
      {
        var val = new CSVEventModel(message, baseAddress);
        if (ShouldOverwrite(_filePath))
        {
          using (var file = new StreamWriter(_filePath))
          using (var csv = new CsvWriter(file, CultureInfo.InvariantCulture, false))
          {
            csv.WriteHeader<CSVEventModel>();
            csv.NextRecord();
            csv.WriteRecord(val);
          }
        }
        else
        {
          var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false };
          using (var stream = File.Open(_filePath, FileMode.Append))
          using (var file = new StreamWriter(stream))
          using (var csv = new CsvWriter(file, config))
          {
            // Rows are written without a trailing newline, so each append first ends the previous
            // line.
            csv.NextRecord();
            csv.WriteRecord(val);
          }
        }
      }
    }

    private bool ShouldLog()
    {
      return File.Exists(_filePath);
    }

    private bool ShouldOverwrite(string filePath)
    {
      // Both dates are local, so a file last written yesterday at 23:59 is truncated by today's
      // first event.
      return File.GetLastWriteTime(filePath).Date < DateTime.Now.Date;
    }
  }
}
