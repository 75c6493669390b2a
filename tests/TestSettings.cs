using System;
using System.IO;
using System.Linq;
using MonitoringInput;
using MonitoringInput.Distribute;

// Mono's assembly loader can crash when several test threads at once fail to load the WPF assemblies
// that the program's classes name, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What several test classes set up: temp folders, ConfigHelper's folders under a new data root,
    /// a small organisation tree, documents with their checksum.
    /// </summary>
    static class Helpers
    {
        // A path under the temp folder that nothing uses yet.
        public static string NewPath() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public static string NewDir() => Directory.CreateDirectory(NewPath()).FullName;

        public static void NewDataFolders()
        {
            ConfigHelper.DataRoot = NewPath();
            ConfigHelper.InitFolders();
        }

        // A node named after its code.
        public static Member Node(string code, Member parent)
        {
            var m = new Member(Guid.NewGuid(), "Org " + code) { Code = code, Parent = parent };
            parent?.Children.Add(m);
            return m;
        }

        // 01 > (01.1 transit > 01.1.1), 01.2
        public static Member TransitTree()
        {
            var root = Node("01", null);
            Node("01.1", root).IsTransit = true;
            Node("01.1.1", root.Children[0]);
            Node("01.2", root);
            return root;
        }

        public static void SaveTree(string fileName, params Member[] roots) => Converter.Utils.WriteFile(fileName, Member.ToXElement(roots).ToString());

        // A node of the working tree, read anew.
        public static Member Find(string code) => Member.Find(Member.LoadCollection(), a => a.Code == code).Single();

        public static void WriteChecked(string fileName, string text)
        {
            Converter.Utils.WriteFile(fileName, text);
            Converter.Utils.SaveCheckSum(fileName);
        }
    }
}
