using System;
using System.IO;
using System.Linq;
using MonitoringInput;
using MonitoringInput.Service;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    /// <summary>
    /// Logic beneath the dialogs. The update pack (PackMemberWrapper keeps ListCollectionViews), the
    /// template period editor (its view model keeps its window) and the ValidationRules (derived from
    /// WPF's ValidationRule) name WPF types, so Mono cannot load them.
    /// </summary>
    [Collection("ConfigHelper")]
    public class DialogTests
    {
        [Fact]
        public void TreeCheckFindsReportSendersMissingFromTheTree()
        {
            NewDataFolders();
            File.WriteAllText(ConfigHelper.TreeFullFileName,
                "<Members><Member Code=\"01\"><Member Code=\"0102\" RetroDate=\"2020-01-01T00:00:00\"/></Member></Members>");
            foreach (var code in new[] { "01", "0102", "03" })
                File.WriteAllText(Path.Combine(ConfigHelper.ReportFolder, code + ".rptm"),
                    $"<Report><SendingData><Sender Code=\"{code}\"/></SendingData></Report>");

            var vm = new CheckTreeViewModel();
            vm.CheckTreeCommand.Execute(null);
            // A removed node counts as missing.
            Assert.Equal(new[] { "0102", "03" }, vm.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1).OrderBy(a => a));

            // Codes typed into the text are checked against the tree read anew.
            vm.Text = "01, 05;0102";
            vm.CheckTree2Command.Execute(null);
            Assert.EndsWith("(шифры):;05;0102", vm.Text);
            vm.Text = "01";
            vm.CheckTree2Command.Execute(null);
            Assert.EndsWith("Все узлы дерева из перечисленных присутствуют.", vm.Text);
        }
    }
}
