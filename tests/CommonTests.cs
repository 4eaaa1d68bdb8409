/*
 * xUnit tests that drive each Common helper the way the form does: they pass in real controls and
 * then check the controls' text and read-only state. Helpers that pop message boxes run inside
 * CloseBoxes, which closes the boxes and returns their captions, so a test can count boxes and
 * check titles. File tests work in fresh temp folders and delete the backup folders they create
 * under the application base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TransportFeverEditor;
using Xunit;

namespace Editor.Tests
{
    /// <summary>
    /// 通过 Common 的公共方法测试每一项功能，按窗体调用的方式传入控件
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// The sample holds two cargo entries before loadSpeed inside transportVehicle, one of them
        /// split over two lines, and a GRAIN entry after the block; later tests show matching keeps
        /// only the first two while TcString collects all three.
        /// </summary>
        private const string Mdl = "transportVehicle = {\n    { type = \"COAL\", capacity = 20 },\n    { type = \"IRON_ORE\",\n      capacity = 12 },\n    loadSpeed = 5,\n},\n{ type = \"GRAIN\", capacity = 99 },\n";

        /// <summary>
        /// 运行会弹出消息框的操作，由计时器关闭弹出的窗体，返回它们的标题
        /// </summary>
        private static List<string> CloseBoxes(Action action)
        {
            List<string> captions = new List<string>();
            // A WinForms Timer ticks through the message loop that a modal box runs, so Tick fires
            // while the action is blocked on a box.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Closing a form removes it from OpenForms, so the loop runs backwards to keep the
                // indexes valid; every form closed adds one caption.
                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                {
                    captions.Add(Application.OpenForms[i].Text);
                    Application.OpenForms[i].Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is stopped even when the action throws, so it cannot close forms
                // opened later.
                timer.Stop();
            }
            return captions;
        }

        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call makes a new, unique
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), "mdl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void SettingIsSavedReplacedAndReadBack()
        {
            // 测试宿主的配置文件在测试后还原
            string configFile = Application.ExecutablePath + ".config";
            // The bytes are captured before any write and restored in finally, so the host config
            // is back in place even when an assert fails.
            byte[] before = File.ReadAllBytes(configFile);
            string folder = NewFolder();
            try
            {
                Common.UpdateConfig("testFolder", "first");
                // The second write to the same key must replace the first, so read-back returns
                // folder, not "first".
                Common.UpdateConfig("testFolder", folder);
                Assert.Equal(folder, Common.GetFolderPath("testFolder"));
                // A key that was never saved reads as null.
                Assert.Null(Common.GetFolderPath("neverSavedFolder"));
            }
            finally
            {
                File.WriteAllBytes(configFile, before);
            }
        }

        [Fact]
        public void GetDirsListsOnlyMdlFiles()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.mdl"), Mdl);
            // "b.mdl.txt" checks that only names ending in .mdl are listed.
            File.WriteAllText(Path.Combine(folder, "b.mdl.txt"), "");
            File.WriteAllText(Path.Combine(folder, "c.mdl"), Mdl);
            ListBox listBox = new ListBox();

            Common.GetDirs(folder, listBox);

            // The listing order is not asserted, so both sides are compared after sorting.
            Assert.Equal(new[] { Path.Combine(folder, "a.mdl"), Path.Combine(folder, "c.mdl") }, listBox.Items.Cast<string>().OrderBy(p => p));
        }

        [Fact]
        public void GetDirsOfMissingFolderShowsErrorAndAddsNothing()
        {
            ListBox listBox = new ListBox();

            // A child of a newly made folder cannot exist, so exactly one "错误" box is expected.
            List<string> captions = CloseBoxes(() => Common.GetDirs(Path.Combine(NewFolder(), "missing"), listBox));

            Assert.Equal(new[] { "错误" }, captions);
            Assert.Empty(listBox.Items);
        }

        [Fact]
        public void BackupCopiesSelectedFileThenAddsTimestampedCopy()
        {
            string source = Path.Combine(NewFolder(), "truck.mdl");
            File.WriteAllText(source, Mdl);
            string name = "cars" + Guid.NewGuid().ToString("N");
            TextBox folderBox = new TextBox { Text = "mods\\" + name };
            ListBox listBox = new ListBox();
            listBox.Items.Add(source);
            listBox.SelectedIndex = 0;
            // The test expects the copies under "!backup\" plus the last name in the base
            // directory; the "mods\" part is not part of that path.
            string backup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "!backup", name);

            // Successful backups must show no boxes at all.
            Assert.Empty(CloseBoxes(() =>
            {
                Common.BackupMdlFile(folderBox, listBox);
                Common.BackupMdlFile(folderBox, listBox);
            }));

            // Sorting by length puts the plain copy first; the second call finds that name taken
            // and adds a 14-digit prefix.
            string[] names = Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n.Length).ToArray();
            Directory.Delete(backup, true);
            Assert.Equal(2, names.Length);
            Assert.Equal("truck.mdl", names[0]);
            Assert.Matches("^[0-9]{14}truck\\.mdl$", names[1]);
        }

        [Fact]
        public void BackupErrorsShowBoxes()
        {
            ListBox listBox = new ListBox();
            listBox.Items.Add(Path.Combine(NewFolder(), "missing.mdl"));
            listBox.SelectedIndex = 0;

            // An empty folder text gives one warning box and no exception.
            Assert.Equal(new[] { "警告" }, CloseBoxes(() => Common.BackupMdlFile(new TextBox(), listBox)));
            string name = "missing" + Guid.NewGuid().ToString("N");
            // With a folder name set but the source missing, one box appears and
            // FileNotFoundException still escapes, which is why the form catches IOException.
            List<string> captions = CloseBoxes(() => Assert.Throws<FileNotFoundException>(() => Common.BackupMdlFile(new TextBox { Text = name }, listBox)));
            Assert.Single(captions);
            // With nothing selected, the helper again shows only a warning.
            listBox.SelectedIndex = -1;
            Assert.Equal(new[] { "警告" }, CloseBoxes(() => Common.BackupMdlFile(new TextBox { Text = name }, listBox)));
            // A non-recursive delete succeeds only if the failed copy left the created folder
            // empty.
            Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "!backup", name));
        }

        [Fact]
        public void MatchTypeCapacityShowsCargoLinesOfTransportVehicle()
        {
            RichTextBox file = new RichTextBox { Text = Mdl };
            RichTextBox result = new RichTextBox { Text = "old" };
            TextBox capacity = new TextBox { Text = "old" };

            Common.MatchTypeCapacity(file, result, capacity);

            // Each match is followed by "\r\n", the split entry keeps its inner "\n", and a
            // successful match clears the capacity box.
            Assert.Equal("type = \"COAL\", capacity = 20\r\ntype = \"IRON_ORE\",\n      capacity = 12\r\n", result.Text);
            Assert.Equal("", capacity.Text);
        }

        [Fact]
        public void MatchTypeCapacityFindsReverseOrderOrReportsNoData()
        {
            RichTextBox result = new RichTextBox();
            TextBox capacity = new TextBox { Text = "old" };

            // Capacity written before type is accepted too.
            Common.MatchTypeCapacity(new RichTextBox { Text = "transportVehicle = {\n capacity = 8, type = \"LOGS\" },\n loadSpeed = 2" }, result, capacity);
            Assert.Equal("capacity = 8, type = \"LOGS\"\r\n", result.Text);
            Assert.Equal("", capacity.Text);

            // With no entries, the result is emptied and the capacity box shows "无数据" and becomes
            // read-only.
            Common.MatchTypeCapacity(new RichTextBox { Text = "transportVehicle = {\n loadSpeed = 2" }, result, capacity);
            Assert.Equal("", result.Text);
            Assert.Equal("无数据", capacity.Text);
            Assert.True(capacity.ReadOnly);

            // CRLF line ends, 20 repeated entries and "loadSpeed=5" without spaces make an input
            // that must yield no match.
            string crlfWithoutLoadSpeed = "transportVehicle = {\r\n" + string.Concat(Enumerable.Repeat("    { type = \"COAL\", capacity = 20 },\r\n", 20)) + "    loadSpeed=5,\r\n},\r\n";
            // The 10 s bound turns a slow or hanging match into a test failure instead of a
            // blocked run.
            Task task = Task.Run(() => Common.MatchTypeCapacity(new RichTextBox { Text = crlfWithoutLoadSpeed }, result, capacity));
            Assert.True(task.Wait(10000));
            Assert.Equal("无数据", capacity.Text);
        }

        [Fact]
        public void GetCapacityShowsFirstCapacityOrNoData()
        {
            TextBox capacity = new TextBox();

            // Only the first capacity found, 20, is shown, and the box stays editable.
            Common.GetCapacity(Mdl, capacity);
            Assert.Equal("20", capacity.Text);
            Assert.False(capacity.ReadOnly);

            Common.GetCapacity("loadSpeed = 5", capacity);
            Assert.Equal("无数据", capacity.Text);
            Assert.True(capacity.ReadOnly);
        }

        [Fact]
        public void CargoTableIsCollectedAndPaired()
        {
            // The stale "old" entries must be replaced, not kept alongside the new ones.
            List<string> types = new List<string> { "old" };
            List<string> capacities = new List<string> { "old" };
            Dictionary<string, string> dict = new Dictionary<string, string> { { "old", "1" } };

            Common.TcString(Mdl, types, capacities);
            Common.EstablishDictionary(dict, types, capacities);

            // GRAIN, which lies outside transportVehicle, is still collected, and types and
            // capacities stay paired by index.
            Assert.Equal(new[] { "COAL", "IRON_ORE", "GRAIN" }, types);
            Assert.Equal(new[] { "20", "12", "99" }, capacities);
            Assert.Equal(new Dictionary<string, string> { { "COAL", "20" }, { "IRON_ORE", "12" }, { "GRAIN", "99" } }, dict);
        }

        [Fact]
        public void RepeatedTypeShowsBoxAndKeepsEarlierPairs()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            // The repeated COAL raises one box; the first pair is kept and the third pair is
            // dropped.
            List<string> captions = CloseBoxes(() => Common.EstablishDictionary(dict, new List<string> { "COAL", "LOGS", "COAL" }, new List<string> { "1", "2", "3" }));

            Assert.Single(captions);
            Assert.Equal(new Dictionary<string, string> { { "COAL", "1" }, { "LOGS", "2" } }, dict);
        }

        [Fact]
        public void ListViewShowsColumnsAndReplacesRows()
        {
            ListView listView = new ListView();

            Common.ListInit(listView);
            Common.BindData2ListView(listView, new Dictionary<string, string> { { "OLD", "1" } });
            // Binding a second time must replace the OLD row, not add to it.
            Common.BindData2ListView(listView, new Dictionary<string, string> { { "COAL", "20" }, { "LOGS", "8" } });

            Assert.Equal(View.Details, listView.View);
            Assert.Equal(new[] { "运载类型", "运载量" }, listView.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            Assert.Equal(new[] { "COAL|20", "LOGS|8" }, listView.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text));
        }

        [Fact]
        public void VieParamsShowsMatchesLessPrefix()
        {
            TextBox name = new TextBox();
            TextBox loadSpeed = new TextBox { ReadOnly = true };
            TextBox weight = new TextBox();
            string text = "name = \"Truck A\",\nloadSpeed = 5,\n";

            // Prefix lengths 8, 12 and 9 match "name = \"", "loadSpeed = " and "weight = "; for
            // "name = \"Truck A\"" the prefix and the closing quote are removed, giving "Truck A".
            Common.VieParams(text, new[] { "name = \".+\"", "loadSpeed = \\d+", "weight = \\d+" }, new[] { name, loadSpeed, weight }, new[] { 8, 12, 9 }, name);

            Assert.Equal("Truck A", name.Text);
            // name is read-only even though it matched, because it is also the last argument;
            // loadSpeed, which matched, becomes editable.
            Assert.True(name.ReadOnly);
            Assert.Equal("5", loadSpeed.Text);
            Assert.False(loadSpeed.ReadOnly);
            Assert.Equal("无数据", weight.Text);
            Assert.True(weight.ReadOnly);
        }

        [Fact]
        public void VieParamsWithoutPatternsShowsBox()
        {
            TextBox name = new TextBox { Text = "old" };

            // An empty pattern array gives one box and leaves the text boxes untouched.
            List<string> captions = CloseBoxes(() => Common.VieParams("name = \"A\"", new string[0], new[] { name }, new[] { 8 }, name));

            Assert.Single(captions);
            Assert.Equal("old", name.Text);
        }
    }
}
