/*
 * Walks a directory tree, gathers every file beneath it, and saves an XML update manifest called
 * AutoUpdater.config in the running program's folder. Operate fills the shared static list through
 * the recursive ListFiles, turns that list into XML text with returnXmlStr, parses it into an
 * XmlDocument and saves it over any earlier config. The static webpath must be set before Operate
 * runs, because returnXmlStr writes it into ServerUrl. Each entry records a path relative to the
 * startup folder, a fixed version and the size in bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TeldeVia.AutoUpdate.Gen
{
    public static class DirectoryOperate
    {
        /// <summary>
        /// Shared accumulator that ListFiles appends to during Operate; being static, its entries
        /// stay for the life of the process.
        /// </summary>
        private static List<FileInfo> filelst= new List<FileInfo>();
        /// <summary>
        /// Server address copied into the ServerUrl element; Program assigns it before calling
        /// Operate.
        /// </summary>
        public static String webpath;
        public static void Operate(String path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            ListFiles(dir, filelst);
            XmlDocument xmlDoc = new XmlDocument();
            // The text from returnXmlStr is parsed here so that Save can write it to disk as a
            // document.
            xmlDoc.LoadXml(returnXmlStr(filelst));
            FileInfo cfg = new FileInfo(Application.StartupPath+Path.DirectorySeparatorChar+"AutoUpdater.config");
            if(cfg.Exists)
            {
                cfg.Delete();
            }
            xmlDoc.Save(Application.StartupPath + Path.DirectorySeparatorChar + "AutoUpdater.config");
        }
        /// <summary>
        /// 遍历指定目录下所有文件和子目录    
        /// </summary>    
        /// <param name="info">文件系统信息</param>    
        public static void ListFiles(FileSystemInfo info,List<FileInfo> filelst)
        {
            // Returns without adding anything when the path is missing or names a file, so only
            // directory contents are walked.
            if (!info.Exists) return;
            DirectoryInfo dir = info as DirectoryInfo;            //不是目录     
            if (dir == null) return;
            // Holds both files and subdirectories of this level; files are added at once and
            // directories recurse, giving a depth-first walk.
            FileSystemInfo[] files = dir.GetFileSystemInfos();
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i] as FileInfo;                //是文件     
                if (file != null)
                {
                    // The config file that this run replaces is not listed.
                    if (file.FullName == Application.StartupPath + Path.DirectorySeparatorChar + "AutoUpdater.config") continue;
                    filelst.Add(file);
                    // Echoes each listed file with its length in bytes.
                    Console.WriteLine(file.FullName + "\t " + file.Length);
                }                //对于子目录，进行递归调用     
                else
                    ListFiles(files[i], filelst);
            }
        }
        public static String returnXmlStr(List<FileInfo> lst)
        {
            // A null list gives an empty string instead of a document.
            if (lst == null)
            {
                return String.Empty;
            }
            StringWriter stream = new StringWriter();
            XmlTextWriter xml = new XmlTextWriter(stream);
            xml.WriteStartDocument();
            xml.WriteStartElement("Config");
            // The namespace declarations are written as plain attributes on the root Config
            // element.
            xml.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            xml.WriteAttributeString("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
            xml.WriteStartElement("Enabled");
            xml.WriteValue(true);
            xml.WriteEndElement();
            xml.WriteStartElement("ServerUrl");
            xml.WriteValue(webpath);
            xml.WriteEndElement();
            xml.WriteStartElement("UpdateFileList");            
            foreach (FileInfo d in lst)
            {
                xml.WriteStartElement("LocalFile");
                // With startup folder C:\App, C:\App\lib\a.dll becomes lib\a.dll, while a path
                // outside that folder keeps its full form.
                xml.WriteAttributeString("path",d.FullName.Replace(Application.StartupPath+Path.DirectorySeparatorChar, String.Empty));
                // Every entry receives the same version string whatever the file is.
                xml.WriteAttributeString("lastver", "1.0.0.0");
                xml.WriteAttributeString("size",d.Length.ToString());
                xml.WriteEndElement();

            }
            // Closes UpdateFileList and then Config, in reverse order of opening.
            xml.WriteEndElement();
            xml.WriteEndElement();
            // Closing ends the document and flushes the writer, so ToString returns the complete
            // text.
            xml.Close();
            return stream.ToString();//获取XML结构 
           
        }
    }
    
}
