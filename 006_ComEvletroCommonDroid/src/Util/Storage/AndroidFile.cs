/*
 * Implements file storage for the shared IFile contract on top of System.IO, building every path
 * as root folder, then relative path, then file name. GetRootPath picks the root from
 * FileStorageType on each call, so changing that property redirects all later operations.
 * WriteTextToFile, WriteBytesToFile and MoveFile create missing folders themselves, while the
 * other writers expect the folders to exist. CreateFile, CreateFolders and MoveFile log exceptions
 * and return false, while the stream, read and delete methods let exceptions reach the caller.
 * MoveFolder is a standalone helper that works on Java file objects instead.
 */
using Android.App;
using Android.Content;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Com.Evletro.Common.Droid.Util.Storage
{
    public class AndroidFile : IFile
    {
        public FileStorageType FileStorageType { get; set; }

        public AndroidFile()
        {
            FileStorageType = FileStorageType.Internal;
        }

        /// <summary>
        /// External gives the app-specific external files folder with the package name appended as
        /// a subfolder, ExternalFiles gives that folder itself, and Internal gives the Personal
        /// special folder. Any other value yields null, which makes the Path.Combine calls in
        /// callers throw.
        /// </summary>
        public string GetRootPath()
        {
            if (FileStorageType == FileStorageType.External)
            {
                //ExternalStoragePublicDataDir is not accessible in Android 10
                return Application.Context.GetExternalFilesDir("").AbsolutePath + "/" + Xamarin.Forms.Forms.Context.ApplicationContext.PackageName;
            }
            else if (FileStorageType == FileStorageType.ExternalFiles)
            {
                //ExternalStoragePublicDataDir is not accessible in Android 10
                return Application.Context.GetExternalFilesDir(null).AbsolutePath;
            }
            else if (FileStorageType == FileStorageType.Internal)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return null;
        }

        /// <summary>
        /// Moves a file or folder tree by copying and deleting. Folders are created at the
        /// destination and each child is moved recursively, while files are copied in 1024-byte
        /// chunks. A failed copy is logged and returns early, so that source file is kept. A source
        /// is deleted only after its copy or its children are done, and a folder whose children
        /// were not all removed stays, since deleting a non-empty directory fails.
        /// </summary>
        public static void MoveFolder(Java.IO.File source, Java.IO.File destination)
        {
            if (source.IsDirectory)
            {
                if (!destination.Exists())
                    destination.Mkdirs();

                string[] children = source.List();
                foreach (string child in children)
                {
                    Java.IO.File aSource = new Java.IO.File(source, child);
                    Java.IO.File aDestination = new Java.IO.File(destination, child);
                    MoveFolder(aSource, aDestination);
                }
            }
            else
            {
                Java.IO.InputStream sourceStream = null;
                Java.IO.OutputStream targetStream = null;

                try
                {
                    sourceStream = new Java.IO.FileInputStream(source);
                    targetStream = new Java.IO.FileOutputStream(destination);
                    byte[] buffer = new byte[1024];
                    int length;
                    // Java's Read returns -1 at end of stream, which ends the loop just as 0 does.
                    while ((length = sourceStream.Read(buffer)) > 0)
                    {
                        targetStream.Write(buffer, 0, length);
                    }
                }
                catch (Exception ex)
                {
                    EvletroLogger.e(ex);
                    return;
                }
                finally
                {
                    // Each close is guarded on its own, so a failing close of the input still lets
                    // the output close.
                    try
                    {
                        sourceStream?.Close();
                    }
                    catch (Java.IO.IOException) { }

                    try
                    {
                        targetStream?.Close();
                    }
                    catch (Java.IO.IOException) { }
                }
            }

            // THIS SNIPPET DELETES THE SOURCE (MOVE INSTEAD OF COPY)
            source.Delete();
        }


        /// <summary>
        /// Adds the text and a line terminator at the end of the file. Append mode creates the file
        /// if it is absent, but the folder must already exist.
        /// </summary>
        public void AppendToTextFile(string relativePath, string filenameInclExt, string stringToAppend)
        {
            var directory = Path.Combine(GetRootPath(), relativePath);

            using (StreamWriter sw = new StreamWriter(OpenFileForAppend(relativePath, filenameInclExt), Encoding.UTF8))
            {
                sw.AutoFlush = true;
                sw.WriteLine(stringToAppend);
            }
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream OpenFileForAppend(string relativePath, string filenameInclExt)
        {
            return File.Open(Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt), FileMode.Append);
        }


        public bool CreateFile(string relativePath, string filenameInclExt, bool recreate)
        {
            try
            {
                var filePath = Path.Combine(GetRootPath(), relativePath);
                filePath = Path.Combine(filePath, filenameInclExt);

                // With recreate, File.Create truncates an existing file to zero length; Close
                // releases the handle that File.Create returns open.
                if (recreate || !File.Exists(filePath))
                    File.Create(filePath).Close();
                return true;
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
            return false;
        }

        public bool CreateFolders(string relativePath)
        {
            try
            {
                Directory.CreateDirectory(Path.Combine(GetRootPath(), relativePath));
                return true;
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
            return false;
        }

        /// <summary>
        /// Creates the target folder if needed. File.Move fails when the source is missing or the
        /// target exists, and that failure is logged and reported as false.
        /// </summary>
        public bool MoveFile(string sourcePath, string sourceFileName, string targetPath, string targetFileName)
        {
            try
            {
                string sourceDirectory = Path.Combine(GetRootPath(), sourcePath);
                string targetDirectory = Path.Combine(GetRootPath(), targetPath);
                if (!Directory.Exists(targetDirectory))
                    Directory.CreateDirectory(targetDirectory);

                string source = Path.Combine(sourceDirectory, sourceFileName);
                string target = Path.Combine(targetDirectory, targetFileName);

                File.Move(source, target);
                return true;
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
            return false;
        }

        /// <summary>
        /// File.Delete ignores a missing file but throws when the folder itself is missing.
        /// </summary>
        public void DeleteFile(string relativePath, string filenameInclExt)
        {
            File.Delete(Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt));
        }


        public bool FileExists(string relativePath, string filenameInclExt)
        {
            if (File.Exists(Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt)))
            {
                return true;
            }

            return false;
        }

        public string GetAbsoluteFilePath(string relativePath)
        {
            return Path.Combine(GetRootPath(), relativePath);
        }

        public string GetAbsoluteFilePath(string relativePath, string filenameInclExt)
        {
            return Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt);
        }

        /// <summary>
        /// Returns names relative to relativePath, cutting each absolute entry after the folder
        /// path and its separator: with root /r and relativePath logs, /r/logs/a.txt becomes a.txt.
        /// With includeSubfolders, each subfolder is listed recursively and its names are prefixed,
        /// so b.txt in logs/old comes back as old/b.txt. Any exception, such as a missing folder,
        /// yields an empty list.
        /// </summary>
        public List<string> GetFiles(string relativePath, bool includeSubfolders)
        {
            try
            {
                // Trimming a trailing slash keeps the length used by Substring pointing at the
                // separator before each name.
                var absolutePath = GetAbsoluteFilePath(relativePath).TrimEnd('/');
                var absolutPathFiles = Directory.GetFiles(absolutePath);
                List<string> returnStrings = new List<string>();
                foreach (var file in absolutPathFiles)
                {
                    returnStrings.Add(file.Substring(absolutePath.Length + 1)); //+1 for the '/'
                }
                if (includeSubfolders)
                {
                    var subfolders = GetFolders(relativePath);
                    foreach (var subfolder in subfolders)
                    {
                        // Subfolder names are joined to relativePath with a separator. The files
                        // found there are prefixed with the subfolder, so they stay relative to relativePath.
                        foreach (var subFile in GetFiles(Path.Combine(relativePath, subfolder), true))
                            returnStrings.Add(Path.Combine(subfolder, subFile));
                    }
                }
                return returnStrings;
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
            return new List<string>();
        }

        /// <summary>
        /// Uses the same relative naming as GetFiles but does not recurse or catch errors, so a
        /// missing folder throws.
        /// </summary>
        public List<string> GetFolders(string relativePath)
        {
            var absolutePath = GetAbsoluteFilePath(relativePath).TrimEnd('/');

            var absolutPathFolders = Directory.GetDirectories(absolutePath);
            List<string> returnStrings = new List<string>();
            foreach (var folder in absolutPathFolders)
            {
                returnStrings.Add(folder.Substring(absolutePath.Length + 1)); //+1 for the '/'
            }
            return returnStrings;
        }

        public DateTime GetLastAccessTime(string relativePath, string filenameInclExt)
        {
            return File.GetLastAccessTime(GetAbsoluteFilePath(relativePath, filenameInclExt));
        }

        public Stream OpenFileForRead(string relativePath, string filenameInclExt)
        {
            return File.OpenRead(Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt));
        }

        /// <summary>
        /// Copies the file into memory in 16 KiB blocks; an empty file returns the zero-length
        /// array created at the start.
        /// </summary>
        public byte[] ReadBytesFromFile(string relativePath, string filenameInclExt)
        {
            byte[] buf = new byte[0];

            int bytesRead;
            byte[] block = new byte[16 * 1024];
            using (Stream stream = File.OpenRead(Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt)))
            using (MemoryStream ms = new MemoryStream())
            {
                while ((bytesRead = stream.Read(block, 0, block.Length)) > 0)
                {
                    ms.Write(block, 0, bytesRead);
                }
                if (ms.Length > 0)
                {
                    buf = ms.ToArray();
                }
            }

            return buf;
        }

        /// <summary>
        /// File.OpenWrite creates a missing file and otherwise writes from the start without
        /// truncating, so bytes beyond the new content remain.
        /// </summary>
        public Stream OpenFileForWrite(string relativePath, string filenameInclExt)
        {
            return File.OpenWrite(Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt));
        }

        public string ReadTextFromFile(string relativePath, string filenameInclExt, Encoding encoding = null)
        {
            return File.ReadAllText(Path.Combine(Path.Combine(GetRootPath(), relativePath), filenameInclExt), encoding ?? Encoding.Default);
        }

        /// <summary>
        /// Reads from the app's bundled assets, not from the storage root, so relativePath is
        /// relative to the assets folder and FileStorageType has no effect; the default encoding
        /// here is UTF-8.
        /// </summary>
        public string ReadTextFromAssetFile(string relativePath, string filenameInclExt, Encoding encoding = null)
        {
            var assetFilePath = Path.Combine(relativePath, filenameInclExt);

            using (var sr = new StreamReader(Application.Context.Assets.Open(assetFilePath), encoding ?? Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Creates the folder first, then writes the text, replacing any existing file.
        /// </summary>
        public void WriteTextToFile(string relativePath, string filenameInclExt, string content)
        {
            var directory = Path.Combine(GetRootPath(), relativePath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            var filePath = Path.Combine(directory, filenameInclExt);

            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// Rename a file
        /// </summary>
        /// <param name="relativePath">the relative path</param>
        /// <param name="oldFilename">old filename</param>
        /// <param name="newFilename">new filename</param>
        public void RenameFile(string relativePath, string oldFilename, string newFilename)
        {
            var directory = Path.Combine(GetRootPath(), relativePath);

            try
            {
                // The move is attempted only when the old name exists and the new name is free, so
                // an existing file is not overwritten; otherwise the method only logs. Exceptions
                // are logged and then thrown on to the caller.
                if (File.Exists(Path.Combine(directory, oldFilename)) && !File.Exists(Path.Combine(directory, newFilename)))
                    File.Move(Path.Combine(directory, oldFilename), Path.Combine(directory, newFilename));
                else
                    EvletroLogger.e("Could not move file: " + oldFilename);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);

                throw ex;
            }
        }

        public void WriteBytesToFile(string relativePath, string filenameInclExt, byte[] content)
        {
            var directory = Path.Combine(GetRootPath(), relativePath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            var filePath = Path.Combine(directory, filenameInclExt);

            File.WriteAllBytes(filePath, content);
        }

        public void DeleteFolder(string relativePath, bool deleteFilesAndSubfolders)
        {
            try
            {
                var path = Path.Combine(GetRootPath(), relativePath);
                // A missing folder is skipped. With deleteFilesAndSubfolders false,
                // Directory.Delete fails on a non-empty folder, and that error, like any other, is
                // only logged.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, deleteFilesAndSubfolders);
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
        }

        /// <summary>
        /// Deletes all files with an extension in a folder
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="extension"></param>
        public void DeleteAllFilesWithExtension(string relativePath, string extension)
        {
            try
            {
                // Without a relative path the files lie in the root folder itself.
                var path = Path.Combine(GetRootPath(), relativePath ?? "");
                if (Directory.Exists(path))
                {
                    // The pattern is built as *.extension, so the extension is passed without its
                    // dot, e.g. log gives *.log.
                    var files = Directory.EnumerateFiles(path, $"*.{extension}");
                    foreach (var file in files)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
        }

        public bool FolderExists(string relativePath)
        {
            var path = Path.Combine(GetRootPath(), relativePath);

            return Directory.Exists(path);
        }
    }
}
