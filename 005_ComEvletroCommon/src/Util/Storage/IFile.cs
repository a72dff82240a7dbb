/*
 * Declares file access under a root chosen by FileStorageType. Files are addressed by a path
 * relative to that root plus a file name with extension. The interface covers creating, moving,
 * renaming and deleting files and folders, listing them, opening read and write streams, and
 * reading, writing or appending bytes and text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Evletro.Common.Util.Storage
{
    public enum FileStorageType
    {
        Internal,
        External,
        ExternalFiles
    }

    public interface IFile
    {
        bool CreateFile(string relativePath, string filenameInclExt, bool recreate);

        bool CreateFolders(string relativePath);

        bool MoveFile(string sourcePath, string sourceFileName, string targetPath, string targetFileName);

        void DeleteAllFilesWithExtension(string relativePath, string extension);

        void DeleteFile(string relativePath, string filenameInclExt);

        void DeleteFolder(string relativePath, bool deleteFilesAndSubfolders);

        string GetAbsoluteFilePath(string relativePath);

        string GetAbsoluteFilePath(string relativePath, string filenameInclExt);

        List<string> GetFiles(string relativePath, bool includeSubfolders);

        List<string> GetFolders(string relativePath);

        string GetRootPath();

        DateTime GetLastAccessTime(string relativePath, string filenameInclExt);

        bool FileExists(string relativePath, string filenameInclExt);

        bool FolderExists(string relativePath);

        Stream OpenFileForRead(string relativePath, string filenameInclExt);

        Stream OpenFileForWrite(string relativePath, string filenameInclExt);

        byte[] ReadBytesFromFile(string relativePath, string filenameInclExt);

        /// <summary>
        /// encoding defaults to null, leaving the choice of text encoding to the implementation.
        /// </summary>
        string ReadTextFromFile(string relativePath, string filenameInclExt, System.Text.Encoding encoding = null);

        string ReadTextFromAssetFile(string relativePath, string filenameInclExt, System.Text.Encoding encoding = null);

        void WriteTextToFile(string relativePath, string filenameInclExt, string content);

        void WriteBytesToFile(string relativePath, string filenameInclExt, byte[] content);

        void AppendToTextFile(string relativePath, string filenameInclExt, string stringToAppend);

        void RenameFile(string relativePath, string oldFilename, string newFilename);

        /// <summary>
        /// The storage type can only be set, so the selected root cannot be read back through this
        /// interface.
        /// </summary>
        FileStorageType FileStorageType { set; }
    }
}
