/*
 * Command-line entry that chooses a directory and a server URL, then has DirectoryOperate write
 * the update manifest for that directory. The first argument names the directory and an optional
 * second replaces the default URL; with no arguments the program's own folder is scanned.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace TeldeVia.AutoUpdate.Gen
{
  internal class Program
    {
       
        /// <summary>
        /// 参数:path updateserver
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            String upath = null;
            // Default update server address on this machine's host name, used when no server URL is given.
            string servurl = String.Format("http://{0}/AutoupdateService.xml", System.Net.Dns.GetHostName());
            if (args.Length > 0)
            {
                upath = args[0];
                // A missing directory stops the run with a message before anything is written.
                if (!Directory.Exists(upath))
                {
                    System.Console.WriteLine("Path Error!");
                    return;
                }
                if(args.Length>1)
                { servurl = args[1]; }
                Console.WriteLine(upath);
            }
            else
            {
                upath = Application.StartupPath+Path.DirectorySeparatorChar;
            }
            try {
                System.Console.WriteLine(String.Format("Begin to create file list xml for: {0}",upath));
                // Must come before Operate, since returnXmlStr reads webpath while building
                // ServerUrl.
                DirectoryOperate.webpath = servurl;
                DirectoryOperate.Operate(upath);
                System.Console.WriteLine("Create Finish: {0}", upath);
            }catch(System.IO.IOException exp)
            {
                // Only IOException is caught and printed; other exceptions propagate out of Main.
                System.Console.WriteLine(exp.Message);
            }
            
        }
  }
}
