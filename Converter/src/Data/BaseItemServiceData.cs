/*
 * Adds file saving to data items: SaveToFile joins a folder with the subclass's FileName and
 * writes the item's XML there as UTF-8 text. The constants give the file extensions and a format
 * version string used by item types.
 */
using System;
using System.IO;
using System.Text;
using Contracts;
using Shared.Base;

namespace Converter.Data
{
    public abstract class BaseItemServiceData : BaseItemData
    {
        public const string MTEMPLATE_EXTENTION = ".mrpt";
        public const string MREPORT_EXTENTION = ".rptm";
        public const string MREQUEST_EXTENTION = ".mreq";
        public const string MRESPONSE_EXTENTION = ".mres";
        public const string MTICKET_EXTENTION = ".mtic";
        public const string USERINFO_EXTENTION = ".mufo";
        public const string XMLDATA_EXTENTION = ".mdata";
        public const string MREQUEST_ON_EMPTY_EXTENTION = ".mreqe";
        public const string MRESPONSE_ON_EMPTY_EXTENTION = ".mrespe";

        public const string VERSION = "1.0.0.8";
        public abstract string FileName { get; }
        public abstract string FileExtention { get; }
        public void SaveToFile(string path)
        {
            saveToFile(Path.Combine(path,FileName));
        }

        protected void saveToFile(string fileName)
        {
            var dir = Path.GetDirectoryName(fileName);
            // An empty directory part means a bare file name, which is then written relative to
            // the current directory.
            if(!String.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            // File.OpenWrite does not truncate an existing file, so deleting it first keeps a
            // longer old file from leaving trailing bytes after the new XML.
            if (File.Exists(fileName)) File.Delete(fileName);
            using(var fs = File.OpenWrite(fileName))
            {
                using (var sw = new StreamWriter(fs,Encoding.UTF8))
                {
                    sw.Write(ToXElement().ToString());
                }
            }
        }
    }
}
