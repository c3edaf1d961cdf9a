/*
 * Tests the generator executable end to end: each test copies it into a fresh temporary app
 * folder, runs it under mono with chosen arguments, and inspects its printed output and the
 * AutoUpdater.config XML it leaves. Run returns the captured standard output, and LocalFiles
 * flattens the LocalFile entries for comparison. The constructor builds the folders and Dispose
 * removes the whole tree recursively.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TeldeVia.AutoUpdate.Gen.Tests
{
    // Each test gets its own folder with a copy of the exe in app/, since the config is written beside it.
    public class GenTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path keeps each test instance's tree separate, so deleting
        /// it cannot touch another test's files.
        /// </summary>
        private readonly String dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly String app;
        private readonly String config;

        public GenTests()
        {
            app = Path.Combine(dir, "app");
            config = Path.Combine(app, "AutoUpdater.config");
            // Creating app/sub also creates app and dir; the sub folder gives the first test a
            // nested file.
            Directory.CreateDirectory(Path.Combine(app, "sub"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "AutoUpdate.Gen.exe"), Path.Combine(app, "AutoUpdate.Gen.exe"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private String Run(params String[] args)
        {
            // The working directory is the parent folder, not app, so the relative paths checked
            // in the first test are taken against the exe's folder, not the current directory.
            ProcessStartInfo psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true, WorkingDirectory = dir };
            psi.ArgumentList.Add(Path.Combine(app, "AutoUpdate.Gen.exe"));
            foreach (String arg in args)
                psi.ArgumentList.Add(arg);
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a full pipe buffer cannot block the
                // child while the test waits on it.
                String output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        // Each LocalFile as "path lastver size", sorted, since file order is not fixed.
        private String[] LocalFiles(XElement cfg)
        {
            return cfg.Descendants("LocalFile")
                .Select(f => f.Attribute("path").Value + " " + f.Attribute("lastver").Value + " " + f.Attribute("size").Value)
                .OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void NoArgumentsListsOwnFolderWithRelativePaths()
        {
            File.WriteAllText(Path.Combine(app, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(app, "sub", "b.dll"), "xy");
            long exeSize = new FileInfo(Path.Combine(app, "AutoUpdate.Gen.exe")).Length;

            Run();
            // A rerun does not list the config that the first run wrote.
            Run();

            XElement cfg = XElement.Load(config);
            Assert.Equal("true", cfg.Element("Enabled").Value);
            Assert.Equal("http://" + System.Net.Dns.GetHostName() + "/AutoupdateService.xml", cfg.Element("ServerUrl").Value);
            // Sizes are byte counts: "hello" gives 5 and "xy" gives 2; ordinal order puts the
            // uppercase exe name first, and the nested path uses a forward slash.
            Assert.Equal(new[] { "AutoUpdate.Gen.exe 1.0.0.0 " + exeSize, "a.txt 1.0.0.0 5", "sub/b.dll 1.0.0.0 2" }, LocalFiles(cfg));
        }

        [Fact]
        public void FolderAndServerUrlReplaceEarlierConfig()
        {
            String data = Path.Combine(dir, "data");
            Directory.CreateDirectory(Path.Combine(data, "n"));
            File.WriteAllText(Path.Combine(data, "c.txt"), "12345");
            File.WriteAllText(Path.Combine(data, "n", "d.txt"), "q");
            Run();
            Assert.True(File.Exists(config));

            String output = Run(data, "http://localhost/update.xml");

            Assert.Contains("Create Finish: " + data, output);
            XElement cfg = XElement.Load(config);
            Assert.Equal("http://localhost/update.xml", cfg.Element("ServerUrl").Value);
            // With a folder argument the entries carry full paths, and only that folder's files
            // appear.
            Assert.Equal(new[] { Path.Combine(data, "c.txt") + " 1.0.0.0 5", Path.Combine(data, "n", "d.txt") + " 1.0.0.0 1" }, LocalFiles(cfg));
        }

        [Fact]
        public void MissingFolderPrintsPathErrorAndWritesNothing()
        {
            String output = Run(Path.Combine(dir, "missing"));

            Assert.Contains("Path Error!", output);
            // A bad path must leave no config behind.
            Assert.False(File.Exists(config));
        }
    }
}
