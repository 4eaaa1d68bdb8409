/*
 * A small WinForms window that lets the user pick a folder and one .mdl file in it, then shows
 * that file's cargo types, capacities and a few parameters, and can back the chosen file up. The
 * folder path is stored under a config key and restored at start. Choosing a file runs ShowFile,
 * which calls the Common helpers in a fixed chain: each step reads what the step before it wrote
 * into a control or a list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TransportFeverEditor;

namespace Editor.Example
{
    /// <summary>
    /// 示例窗体：选择载具文件夹，查看.mdl文件的运载类型、运载量与参数，并备份选定文件
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// This config key is read once at start and written on every Open click, so the last
        /// folder opened comes back next time.
        /// </summary>
        private const string FolderKey = "vehicleFolder";
        private readonly TextBox txtFolder = new TextBox { Width = 360 };
        private readonly ListBox listBoxAllFiles = new ListBox { Width = 460, Height = 80 };
        private readonly RichTextBox rtbFile = new RichTextBox { Width = 460, Height = 150 };
        private readonly RichTextBox rtbMatchResult = new RichTextBox { Width = 460, Height = 60 };
        private readonly TextBox txtCapacity = new TextBox();
        private readonly TextBox txtName = new TextBox();
        private readonly TextBox txtLoadSpeed = new TextBox();
        private readonly TextBox txtTopSpeed = new TextBox();
        private readonly ListView listView = new ListView { Width = 220, Height = 100 };
        /// <summary>
        /// These lists and the dictionary are reused on every selection; the tests show TcString
        /// and EstablishDictionary replace old contents rather than append to them.
        /// </summary>
        private readonly List<string> listType = new List<string>();
        private readonly List<string> listCapacity = new List<string>();
        private readonly Dictionary<string, string> dict = new Dictionary<string, string>();

        public ExampleForm()
        {
            Text = "载具文件示例";
            Width = 500;
            Height = 720;
            Button btnOpen = new Button { Text = "打开", AutoSize = true };
            Button btnBackup = new Button { Text = "备份", AutoSize = true };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight };
            panel.Controls.AddRange(new Control[]
            {
                new Label { Text = "载具文件夹", AutoSize = true }, txtFolder, btnOpen, listBoxAllFiles, rtbFile, rtbMatchResult,
                new Label { Text = "运载量", AutoSize = true }, txtCapacity, new Label { Text = "名称", AutoSize = true }, txtName,
                new Label { Text = "装载速度", AutoSize = true }, txtLoadSpeed, new Label { Text = "最高速度", AutoSize = true }, txtTopSpeed,
                listView, btnBackup
            });
            Controls.Add(panel);
            // ListInit must run before rows are bound, because it sets the details view and the
            // two columns that BindData2ListView fills.
            Common.ListInit(listView);
            txtFolder.Text = Common.GetFolderPath(FolderKey);

            btnOpen.Click += (sender, e) =>
            {
                // The folder is saved before it is listed, so it is remembered even when listing
                // it fails.
                Common.UpdateConfig(FolderKey, txtFolder.Text);
                // GetDirs only adds items, so without this clear a second Open would show both
                // folders' files.
                listBoxAllFiles.Items.Clear();
                Common.GetDirs(txtFolder.Text, listBoxAllFiles);
            };
            listBoxAllFiles.SelectedIndexChanged += (sender, e) => ShowFile();
            btnBackup.Click += (sender, e) =>
            {
                try
                {
                    // The tests show a missing source file raises FileNotFoundException after a
                    // box, and that exception derives from IOException.
                    Common.BackupMdlFile(txtFolder, listBoxAllFiles);
                }
                catch (IOException)
                {
                    // 错误已由Common以消息框显示
                }
            };
        }

        /// <summary>
        /// 显示选定文件的文本、运载类型与运载量以及参数
        /// </summary>
        private void ShowFile()
        {
            // GetDirs adds full paths, so the selected item can be read directly.
            rtbFile.Text = File.ReadAllText(listBoxAllFiles.SelectedItem.ToString());
            // The order matters: GetCapacity and TcString parse the cargo lines that
            // MatchTypeCapacity has just written into rtbMatchResult.
            Common.MatchTypeCapacity(rtbFile, rtbMatchResult, txtCapacity);
            Common.GetCapacity(rtbMatchResult.Text, txtCapacity);
            Common.TcString(rtbMatchResult.Text, listType, listCapacity);
            Common.EstablishDictionary(dict, listType, listCapacity);
            Common.BindData2ListView(listView, dict);
            // Each number is the length of the pattern's fixed prefix that is cut from the match:
            // "name = \"" is 8, "loadSpeed = " is 12 and "topSpeed = " is 11; the tests show the
            // box passed last ends up read-only.
            Common.VieParams(rtbFile.Text, new[] { "name = \".+\"", "loadSpeed = \\d+", "topSpeed = \\d+" },
                new[] { txtName, txtLoadSpeed, txtTopSpeed }, new[] { 8, 12, 11 }, txtName);
        }

        /// <summary>
        /// WinForms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
