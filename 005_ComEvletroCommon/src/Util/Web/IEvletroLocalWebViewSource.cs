/*
 * Declares building local web view paths from a root folder type, a file name and nested folder
 * names.
 */
using System;

namespace Com.Evletro.Common.Util.Web
{
    public interface IEvletroLocalWebViewSource
    {
        string Get(RootFolderType folderType, String filename, params string[] folderStructure);
        string GetBaseURL(RootFolderType folderType);
    }
}
