/*
 * Collects files under a folder that match semicolon-separated name patterns, minus files matching
 * exclude patterns. It optionally walks subfolders, skipping folders that match folder exclude
 * patterns. Each match is returned with its path, size and last write time. The recursive walker
 * passes every found path to a callback, which GetAllFiles uses to fill a list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace RENMETIX.Client.Utils
{
    public static class FileSearcher
    {
        public static FileSourceFileInfo[] GetAllFiles(string path, string searchPattern, string excludePatterns, bool recursive, string excludeFolderPatterns)
        {
            // Only searchPattern is checked here. Path and the exclude strings may be null or
            // empty, and empty excludes mean nothing is excluded.
            if (searchPattern == null) throw new ArgumentNullException("searchPattern");

            var files = new List<string>();
            ApplyAll(path, searchPattern, excludePatterns, recursive, excludeFolderPatterns, file => files.Add(file));

            return files.Select(file =>
                {
                    // Size and time are read from the file system after the walk has finished.
                    var info = new FileInfo(file);
                    return new FileSourceFileInfo
                    {
                        Path = file,
                        Size = info.Length,
                        LastWriteTime = info.LastWriteTime
                    };
                }).ToArray();
        }

        private static void ApplyAll(string path, string searchPattern, string excludePatterns, bool recursive, string excludeFolderPatterns, Action<string> fileAction)
        {
            // For example, "*.txt; *.csv" is split into "*.txt" and " *.csv". These are trimmed
            // and searched one after the other in this folder only.
            IEnumerable<string> fileList = searchPattern
                .Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(pattern => Directory.EnumerateFiles(path, pattern.Trim()));

            if (!String.IsNullOrEmpty(excludePatterns))
            {
                foreach (string excludePattern in excludePatterns.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Except compares full path strings, because both sides come from the same
                    // folder. Evaluation is deferred until the loop below.
                    fileList = fileList.Except(Directory.EnumerateFiles(path, excludePattern.Trim()));
                }
            }
            foreach (var file in fileList)
            {
                // Files of this folder are handed over before any subfolder is visited.
                fileAction(file);
            }

            if (recursive)
            {
                var dirList = Directory.EnumerateDirectories(path);
                if (!String.IsNullOrEmpty(excludeFolderPatterns))
                {
                    // Folder exclude patterns match only the subfolders of the current folder, so
                    // each level applies them again to its own children.
                    foreach (string excludePattern in excludeFolderPatterns?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[]{})
                    {
                        dirList = dirList.Except(Directory.EnumerateDirectories(path, excludePattern.Trim()));
                    }
                }
                foreach (string folder in dirList)
                {
                    try
                    {
                        // The same patterns and exclusions are passed down, so every level is
                        // filtered the same way.
                        ApplyAll(folder, searchPattern, excludePatterns, recursive, excludeFolderPatterns, fileAction);
                    }
                    catch (Exception ex)
                    {
                        // A failing subfolder is traced and skipped. Its siblings are still
                        // searched, and files it passed on before failing stay in the result.
                        Trace.TraceError(String.Format("Upload of folder {0} failed: {1}", path, ex));
                    }
                }
            }
        }
    }
}
