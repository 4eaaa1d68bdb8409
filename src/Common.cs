/*
 * Helper routines for a WinForms editor of .mdl vehicle files. They read and write appSettings
 * values in the running executable's config, list .mdl files in a folder, copy a selected file
 * into a backup folder beside the executable, and pull type and capacity values out of file text
 * with regular expressions. A typical data path runs from MatchTypeCapacity, which fills a rich
 * text box with matched type/capacity segments, to TcString, which splits such text into two
 * parallel lists. EstablishDictionary then pairs those lists by index, and BindData2ListView shows
 * the pairs under the two columns created by ListInit. The caller owns the lists and the
 * dictionary, and each call clears them before refilling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TransportFeverEditor
{
    /// <summary>
    /// 存储项目中公共方法
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 从本地配置文件（app.config）中获取文件夹路径
        /// </summary>
        /// <param name="keyName">字段名</param>
        /// <returns>文件夹路径</returns>
        public static string GetFolderPath(string keyName)
        {
            // The config is opened from the executable's own path, so keys come from that
            // program's config file.
            string path = System.Windows.Forms.Application.ExecutablePath;
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(path);

            //取得文件夹路径
            foreach (string key in config.AppSettings.Settings.AllKeys)
            {
                // Key comparison is ordinal and case-sensitive, so a key that differs only in case
                // is not found.
                if (key == keyName)
                {
                    return config.AppSettings.Settings[keyName].Value;
                }
            }
            // Null means the key is absent, and callers must check for it before using the result
            // as a path.
            return null;
        }

        /// <summary>
        /// 更新配置文件（app.config）中的字段
        /// </summary>
        /// <param name="keyName">字段名</param>
        /// <param name="keyValue">对应文件夹地址</param>
        public static void UpdateConfig(string keyName, string keyValue)
        {
            // Opens the same config source as GetFolderPath, so a value written here is the one
            // that method reads back.
            string path = System.Windows.Forms.Application.ExecutablePath;
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(path);

            //判断是否存在keyName
            bool existKey = false;
            foreach (string key in config.AppSettings.Settings.AllKeys)
            {
                if (key == keyName)
                {
                    existKey = true;
                }
            }

            // Removing an existing key before adding makes the call a replace: afterwards the key
            // holds exactly keyValue.
            if (existKey)
            {
                config.AppSettings.Settings.Remove(keyName);
            }
            //修改后特别注意要保存
            config.AppSettings.Settings.Add(keyName, keyValue);
            // Modified mode writes only changed settings. RefreshSection makes later
            // ConfigurationManager.AppSettings reads see the new value instead of a cached one.
            config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// 建立运载类型-运载量两两对应的集合
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="listType"></param>
        /// <param name="listCapacity"></param>
        public static void EstablishDictionary(Dictionary<string, string> dict, List<string> listType, List<string> listCapacity)
        {
            try
            {
                // Clearing first means the dictionary reflects only the current lists.
                dict.Clear();
                // Pairs listType[i] with listCapacity[i]. A shorter capacity list or a repeated
                // type throws, the catch shows the message, and pairs added before the failure
                // remain. Extra capacities beyond listType.Count are ignored.
                for (int i = 0; i < listType.Count; i++)
                {
                    dict.Add(listType[i], listCapacity[i]);
                }
                //检验程序
                foreach (KeyValuePair<string, string> pair in dict)
                {
                    Console.WriteLine(pair.Key + pair.Value);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 备份原始mdl文件
        /// </summary>
        /// <param name="folderPath">载具文件所在文件夹</param>
        /// <param name="listBoxAllFiles">.mdl文件列表</param>
        public static void BackupMdlFile(TextBox folderPath, ListBox listBoxAllFiles)
        {
            string targetPath = "";
            if (!string.IsNullOrEmpty(folderPath.Text))
            {
                // The backup folder is "!backup" plus the last path segment under the app base
                // directory. For example, a selected folder "D:\mods\train" gives
                // "<base>\!backup\train".
                targetPath = AppDomain.CurrentDomain.BaseDirectory + "\\!backup\\" + folderPath.Text.Substring(folderPath.Text.LastIndexOf('\\') + 1);
                if (!Directory.Exists(targetPath))
                {
                    Directory.CreateDirectory(targetPath);
                }
            }
            else
            {
                MessageBox.Show("请确认载具文件夹已被正确选择", "警告", MessageBoxButtons.OK);
                return;
            }
            // This check runs after the backup directory has already been created, so that folder
            // exists even when no file is selected.
            if (listBoxAllFiles.SelectedItem == null)
            {
                MessageBox.Show("请选择要备份的载具文件", "警告", MessageBoxButtons.OK);
                return;
            }
            // List items are full file paths, as GetDirs adds them.
            string sourcePath = listBoxAllFiles.SelectedItem.ToString();
            string filename = Path.GetFileName(sourcePath);
            FileInfo fileToCopy = new FileInfo(sourcePath);
            string fileAndPath = targetPath + "\\" + filename;
            try
            {
                // An existing backup is never overwritten: the new copy gets a yyyyMMddHHmmss
                // prefix. Two backups in the same second collide, and CopyTo then throws
                // IOException.
                if (File.Exists(fileAndPath))
                {
                    fileToCopy.CopyTo(targetPath + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + filename);
                }
                else
                {
                    fileToCopy.CopyTo(fileAndPath);
                }
            }
            catch (IOException iox)
            {
                MessageBox.Show(iox.Message);
                // After showing the message the exception is rethrown, so callers still have to
                // handle it.
                throw;
            }
        }

        /// <summary>
        /// 利用正则匹配载具文件试运载量
        /// </summary>
        /// <param name="rtbFile"></param>
        /// <param name="rtbFirstMatchResult"></param>
        /// <param name="txtCapacity"></param>
        public static void MatchTypeCapacity(RichTextBox rtbFile, RichTextBox rtbFirstMatchResult, TextBox txtCapacity)
        {
            rtbFirstMatchResult.Clear();
            //匹配以 transportVehicle开头，以 loadSpeed结尾的文本段
            string strRegEx1 = @"transportVehicle = \{(.|\n)*loadSpeed = \d+";
            Regex regex = new Regex(strRegEx1);
            string matchedFirstStr = regex.Match(rtbFile.Text, 0).Value;

            //匹配type = ***, #换行# capacity = ***
            string strRegEx2 = "type = \".+\",(\\r|\\n|\\s|\\r\\n|\\n\\r)*capacity = \\d+";
            // Tries the type-then-capacity order first. Any run of whitespace or line breaks may
            // separate the two entries.
            MatchCollection matches = Regex.Matches(matchedFirstStr, strRegEx2, RegexOptions.Multiline);
            if (matches.Count > 0)
            {
                // Each segment goes on its own line in rtbFirstMatchResult, producing text that
                // TcString can parse.
                txtCapacity.Text = "";
                foreach (Match match in matches)
                {
                    rtbFirstMatchResult.AppendText(match.Value + "\r\n");
                }
            }
            else
            {
                //capacity = ***, #换行# type = ***
                string strRegEx3 = "capacity = \\d+,(\\r|\\n|\\s|\\r\\n|\\n\\r)*type = \".+\"";
                // Fallback for files that list capacity before type.
                matches = Regex.Matches(matchedFirstStr, strRegEx3, RegexOptions.Multiline);
                if (matches.Count > 0)
                {
                    txtCapacity.Text = "";
                    foreach (Match match in matches)
                    {
                        rtbFirstMatchResult.AppendText(match.Value + "\r\n");
                    }
                }
                else
                {
                    // Neither order matched, so the box shows a placeholder and is locked against
                    // editing.
                    txtCapacity.Text = "无数据";
                    txtCapacity.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// 利用正则匹配载具文件运载量
        /// </summary>
        /// <param name="mdlString">要匹配的文本</param>
        /// <param name="txtCapacity">结果显示列表</param>
        public static void GetCapacity(string mdlString, TextBox txtCapacity)
        {
            string strRegEx = "capacity = \\d+";
            MatchCollection matches = Regex.Matches(mdlString, strRegEx, RegexOptions.Multiline);
            if (matches.Count > 0)
            {
                // 11 is the length of "capacity = ", so "capacity = 40" yields "40". Only the
                // first match is used.
                txtCapacity.Text = matches[0].Value.Substring(11, matches[0].Value.Length - 11);
            }
            else
            {
                txtCapacity.Text = "无数据";
                txtCapacity.ReadOnly = true;
            }
        }

        /// <summary>
        /// 匹配的结果String数据写入列表
        /// </summary>
        /// <param name="matchedStr"></param>
        /// <param name="listType"></param>
        /// <param name="listCapacity"></param>
        public static void TcString(string matchedStr, List<string> listType, List<string> listCapacity)
        {
            listType.Clear();
            listCapacity.Clear();
            // \w+ only accepts word characters. Substring(8) strips `type = "` and TrimEnd strips
            // the closing quote, so `type = "coal"` becomes coal.
            string strRegEx1 = "type = \\\"\\w+\\\"";
            MatchCollection matches = Regex.Matches(matchedStr, strRegEx1, RegexOptions.Multiline);
            foreach (Match match in matches)
            {
                string tempType = match.Value.Substring(8, match.Value.Length - 8).TrimEnd('"');
                listType.Add(tempType);
            }
            string strRegEx2 = @"capacity = \d+";
            // Types and capacities are collected in separate passes. Pairing them later by index
            // therefore relies on both appearing equally often and in the same order.
            matches = Regex.Matches(matchedStr, strRegEx2, RegexOptions.Multiline);
            foreach (Match match in matches)
            {
                string tempCapacity = match.Value.Substring(11, match.Value.Length - 11);
                listCapacity.Add(tempCapacity);
            }
        }

        /// <summary>
        /// 获取文件夹中的全部.mdl文件路径
        /// </summary>
        /// <param name="path">文件夹</param>
        /// <param name="listBox">显示文件路径的列表控件</param>
        public static void GetDirs(string path, ListBox listBox)
        {
            //获取选定目录中全部的数据文件，并利用正则匹配出其中的数据添加到指定列表中
            if (!string.IsNullOrEmpty(path))
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                if (dir.Exists)
                {
                    // Only files directly in the folder are scanned. The extension test is
                    // case-sensitive, and items are appended without clearing the list.
                    foreach (FileInfo d in dir.GetFiles())
                    {
                        if (d.Extension == ".mdl")
                        {
                            listBox.Items.Add(d.FullName);
                        }
                    }
                }
                else
                {
                    // Shown when the directory does not exist.
                    MessageBox.Show("选定的目录中没有可操作文件", "错误", MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// 显示选定mdl文件的编辑参数，正则匹配
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="regStrs"></param>
        /// <param name="tbs"></param>
        /// <param name="intSublengths"></param>
        /// <param name="textBoxName"></param>
        public static void VieParams(string settings, string[] regStrs, TextBox[] tbs, int[] intSublengths, TextBox textBoxName)
        {
            // regStrs, tbs and intSublengths are parallel arrays indexed together, so tbs and
            // intSublengths must be at least as long as regStrs.
            if (regStrs.Length != 0)
            {
                Regex rgx;
                for (int i = 0; i < regStrs.Length; i++)
                {
                    rgx = new Regex(regStrs[i]);
                    // Only the first match is used, and an empty match counts as missing.
                    if (rgx.Match(settings).Length < 1)
                    {
                        tbs[i].Text = "无数据";
                        tbs[i].ReadOnly = true;
                    }
                    else
                    {
                        tbs[i].ReadOnly = false;
                        if (tbs[i] == textBoxName)
                        {
                            // intSublengths[i] is the prefix length to skip, and one more
                            // character is dropped at the end for the name box. For example, `name
                            // = "abc"` with a sublength of 8 gives abc, and the box is then
                            // locked.
                            tbs[i].Text = rgx.Match(settings).Value.Substring(intSublengths[i], rgx.Match(settings).Value.Length - intSublengths[i] - 1);
                            tbs[i].ReadOnly = true;
                        }
                        else
                        {
                            // The other boxes keep everything after the prefix and stay editable.
                            tbs[i].Text = rgx.Match(settings).Value.Substring(intSublengths[i], rgx.Match(settings).Value.Length - intSublengths[i]);
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("错误的正则表达式！");
            }
        }

        /// <summary>
        /// 初始化listview列名
        /// </summary>
        /// <param name="listView"></param>
        public static void ListInit(ListView listView)
        {
            listView.View = View.Details;
            listView.FullRowSelect = true; //是否可以选择行
            listView.GridLines = true; //显示分割线
            // Column order matters: BindData2ListView puts the key in the first column and the
            // value in the subitem.
            listView.Columns.Add("运载类型", 150, HorizontalAlignment.Left);
            listView.Columns.Add("运载量", 50, HorizontalAlignment.Left);
        }

        /// <summary>
        /// 动态绑定数据源
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="dict"></param>
        public static void BindData2ListView(ListView listView, Dictionary<string, string> dict)
        {
            // Items are cleared even for an empty dictionary, so the view is left blank while its
            // columns are kept.
            listView.Items.Clear();
            if (dict.Count > 0)
            {
                listView.BeginUpdate();     //数据更新，UI暂时挂起，直到EndUpdate绘制控件，可以有效避免闪烁并大大提高加载速度
                foreach (KeyValuePair<string, string> pair in dict)
                {
                    ListViewItem lvItem = new ListViewItem(pair.Key);
                    lvItem.SubItems.Add(pair.Value);
                    listView.Items.Add(lvItem);
                }
                listView.EndUpdate();　 //结束数据处理，UI界面一次性绘制。
            }
        }
    }
}
