/*
 * Keeps one drop-down for each console version folder under the shared Start Menu folder and
 * launches shortcuts from them. GmaVersionLister.UpdateVersions rescans the folders through
 * GetVersions, drops entries whose folder vanished together with their ComboBox, and builds a
 * GmaVersion for each new folder, keeping existing ones as they are. Each GmaVersion adds its
 * ComboBox to the given WrapPanel and fills it with a hidden header plus one item per file. It
 * uses the static styles and font set on GmaVersionLister, so the lister must be constructed
 * before any GmaVersion.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;

namespace TalroRel.App
{
    public class GmaVersionLister
    {
        Dictionary<string, GmaVersion> GmaVersionList = new Dictionary<string, GmaVersion>();
        /// <summary>
        /// Stores the styles in static fields shared by every GmaVersion. A later lister replaces
        /// them for items built after it.
        /// </summary>
        public GmaVersionLister(Style cbStyle, Style cbiStyle)
        {
            comboboxitemStyle = cbiStyle;
            comboboxStyle = cbStyle;
        }

        public void UpdateVersions(WrapPanel parent)
        {
            List<string> gmaVersions = GetVersions();

            // Keys are collected first and removed afterwards, since removing from a Dictionary
            // while enumerating it throws.
            List<string> remove = new List<string>();
            foreach (var gmaVersionPair in GmaVersionList)
            {
                if (!gmaVersions.Contains(gmaVersionPair.Key))
                {
                    remove.Add(gmaVersionPair.Key);
                }
            }
            foreach (var removeVersion in remove)
            {
                GmaVersionList[removeVersion].Remove();
                GmaVersionList.Remove(removeVersion);
            }

            foreach (string version in gmaVersions)
            {
                if (!GmaVersionList.ContainsKey(version))
                {
                    GmaVersionList.Add(version, new GmaVersion(version, parent));
                }
            }

        }

        public static Style comboboxStyle;
        public static Style comboboxitemStyle;

        public static FontFamily fontFamily = new FontFamily("/resources/#Roboto");

        /// <summary>
        /// Returns folder names, not full paths, and keeps only folders holding at least one file.
        /// Directory.GetDirectories throws if the base folder is missing.
        /// </summary>
        public static List<string> GetVersions()
        {
            string[] versionPaths = Directory.GetDirectories(GmaVersion.MaDir);

            List<string> versionNames = new List<string>();
            for (int i = 0; i < versionPaths.Length; i++)
            {
                versionPaths[i] = Path.GetFileName(versionPaths[i]);
                if (GmaVersion.GetShortcuts(versionPaths[i]).Length != 0)
                {
                    versionNames.Add(versionPaths[i]);
                }
            }
            return versionNames;
        }
    }

    public class GmaVersion
    {
        private List<ComboBoxItem> m_ComboBoxitemList = new List<ComboBoxItem>();
        private string m_Title;
        private WrapPanel m_Parent;
        private ComboBox m_CB;
        /// <summary>
        /// Base folder. Every launch path is rebuilt by joining MaDir, the version folder and the
        /// file name with backslashes.
        /// </summary>
        public static string MaDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + "\\Programs\\GarraRa";
        /// <summary>
        /// The file whose name without extension equals the folder title. It stays null when no
        /// file matches, and then a click anywhere on the box opens the list.
        /// </summary>
        string m_defaultshortcut;
        ComboBoxItem cbiheader = new ComboBoxItem();
        /// <summary>
        /// Set on each left click. It becomes false after a launch click, so the DropDownOpened
        /// handler closes the list that the click would otherwise open.
        /// </summary>
        bool m_allowDropdown = true;
        public GmaVersion(string title, WrapPanel parent)
        {
            this.m_Title = title;
            this.m_Parent = parent;
            m_CB = new ComboBox();
            m_CB.Style = GmaVersionLister.comboboxStyle;
            m_CB.PreviewMouseUp += (sender, e) =>
            {
                if (e.ChangedButton == MouseButton.Left && !m_CB.IsDropDownOpen)
                {
                    var pos = e.GetPosition(m_CB);
                    // Only clicks more than 65 units left of the right edge launch the default
                    // shortcut, if there is one. Any other click lets the list open instead.
                    if (pos.X < m_CB.Width - 65 && m_defaultshortcut != null)
                    {
                        m_CB.IsDropDownOpen = false;
                        m_allowDropdown = false;
                        System.Diagnostics.Process.Start(MaDir + "\\" + m_Title + "\\" + m_defaultshortcut);
                    }
                    else
                    {
                        m_allowDropdown = true;
                    }
                }
            };
            m_CB.DropDownOpened += ((a, e) =>
            {
                if (!m_allowDropdown) { m_CB.IsDropDownOpen = false; }
            });

            parent.Children.Add(m_CB);

            cbiheader.Content = m_Title;
            // Titles over 32 characters are cut to 32 plus an ellipsis, so a 40-character title
            // shows as 35 characters.
            if (cbiheader.Content.ToString().Count() > 32)
            {
                cbiheader.Content = cbiheader.Content.ToString().Substring(0, 32) + "...";
            }
            // The header is selected but collapsed, so the closed box shows the title while the
            // open list shows only shortcuts.
            cbiheader.Visibility = Visibility.Collapsed;
            cbiheader.IsSelected = true;
            m_CB.Items.Add(cbiheader);
            string[] shortcuts = GetShortcuts(this.m_Title);
            for (int i = 0; i < shortcuts.Length; i++)
            {
                var shcut = shortcuts[i];
                ComboBoxItem item = new ComboBoxItem();
                // Per-item timestamp starting far in the past, so the first selection passes the
                // one-second check below.
                DateTime doubleClickBlock = new DateTime(2000, 1, 1);
                item.Content = Path.GetFileNameWithoutExtension(shcut);
                item.Style = GmaVersionLister.comboboxitemStyle;
                item.FontFamily = GmaVersionLister.fontFamily;
                // For example, in folder "X 2.0" the file "X 2.0.lnk" becomes the default
                // shortcut.
                if (item.Content.ToString() == m_Title)
                {
                    m_defaultshortcut = shcut;
                }
                item.Selected += ((a, e) =>
                {
                    // bugfix for double click
                    if ((Math.Abs((DateTime.Now - doubleClickBlock).TotalSeconds) > 1))
                    {
                        doubleClickBlock = DateTime.Now;
                        System.Diagnostics.Process.Start(MaDir + "\\" + m_Title + "\\" + shcut);
                    }
                });

                m_CB.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
                m_ComboBoxitemList.Add(item);
                m_CB.Items.Add(item);
            }
        }

        /// <summary>
        /// Returning the selection to the header keeps the title shown and lets the same shortcut
        /// raise Selected again next time. The nested SelectionChanged this causes finds the header
        /// already selected and changes nothing.
        /// </summary>
        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_CB.SelectedItem != null)
            {
                m_CB.SelectedItem = cbiheader;
            }
        }

        /// <summary>Takes this version's ComboBox off the panel it was added to.</summary>
        public void Remove()
        {
            m_Parent.Children.Remove(m_CB);
        }

        /// <summary>
        /// Writes the given path as a string value named LatestSelection under a fixed
        /// HKEY_CURRENT_USER key, creating the key if needed.
        /// </summary>
        public static void RegisterAutostart(string path)
        {
            Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\GarraRa\\grandMA3", "LatestSelection", path, RegistryValueKind.String);
        }

        /// <summary>
        /// Lists only the file names directly inside the version folder, without subfolders. An
        /// empty result makes GetVersions skip that folder.
        /// </summary>
        public static string[] GetShortcuts(string version)
        {
            string[] files = Directory.GetFiles(MaDir + "\\" + version);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }
            return files;
        }
    }
}
