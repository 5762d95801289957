/*
 * Builds the hotkey rows and the language list in code, fills every control from Settings.Default
 * on load and writes them back on save. Each hotkey row pairs a setting name with a getter and
 * setter on HotkeyController.Default. Saving can therefore swap registrations and roll back a
 * hotkey that Windows refuses. Instance keeps at most one window open, and Window_Closed clears
 * it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talverio.Api.Utils;
using Talverio.App.Hook;
using Talverio.App.I18n;
using Talverio.App.Properties;
using Talverio.App.Ui;
using Talverio.App.Util;

namespace Talverio.App.Gui
{
    /// <summary>
    /// Edits the settings that SettingsWindow leaves out: language, recent drops, notifications,
    /// drop target opacity, the hotkeys and the proxy.
    /// </summary>
    public partial class AdvancedSettingsWindow : Window
    {
        /// <summary>
        /// MOD_* combinations offered for a hotkey, after "Disabled".
        /// </summary>
        private static readonly ushort[] ModifierChoices = { 8, 3, 6, 5, 12, 10, 9 };

        /// <summary>
        /// Ties one hotkey to its controls. Setting names the int key setting, and the same name
        /// plus "Modifiers" names the byte modifier setting.
        /// </summary>
        private class HotkeyRow
        {
            public string Setting;
            public Func<Hotkey> Get;
            public Action<Hotkey> Set;
            public ComboBox Modifiers;
            public ComboBox Key;
        }

        private HotkeyRow[] hotkeyRows;

        private static readonly object windowMutex = new object();
        private static AdvancedSettingsWindow windowInstance;

        /// <summary>
        /// Creates, shows and activates the window when none is open, and returns an existing one
        /// as it is. Window_Closed sets the field back to null, so the next access builds a fresh
        /// window.
        /// </summary>
        public static AdvancedSettingsWindow Instance
        {
            get
            {
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new AdvancedSettingsWindow();
                        }

                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }

                return windowInstance;
            }
        }

        private AdvancedSettingsWindow()
        {
            WindowUtils.SetTextRendering(this);

            InitializeComponent();

            HotkeyController hc = HotkeyController.Default;
            hotkeyRows = new HotkeyRow[] {
                new HotkeyRow { Setting = "ComposerHotkey", Get = () => hc.ComposerHotkey, Set = h => hc.ComposerHotkey = h },
                new HotkeyRow { Setting = "ScreenshotHotkey", Get = () => hc.ScreenshotHotkey, Set = h => hc.ScreenshotHotkey = h },
                new HotkeyRow { Setting = "LiveScreenshotHotkey", Get = () => hc.LiveScreenshotHotkey, Set = h => hc.LiveScreenshotHotkey = h },
                new HotkeyRow { Setting = "HideShowHotkey", Get = () => hc.HideShowHotkey, Set = h => hc.HideShowHotkey = h },
                new HotkeyRow { Setting = "ClipboardUploadHotkey", Get = () => hc.ClipboardUploadHotkey, Set = h => hc.ClipboardUploadHotkey = h }
            };
            string[] labels = {
                Strings.AdvancedSettingsWindow_Label_ComposerHotkey,
                Strings.AdvancedSettingsWindow_Label_ScreenshotHotkey,
                Strings.AdvancedSettingsWindow_Label_LiveScreenshotHotkey,
                Strings.AdvancedSettingsWindow_Label_HideShowHotkey,
                Strings.AdvancedSettingsWindow_Label_ClipboardUploadHotkey
            };
            for (int i = 0; i < hotkeyRows.Length; i++)
            {
                // Column 0 holds the label, column 1 the modifier combo and column 2 the key
                // combo.
                hotkeysGrid.RowDefinitions.Add(new RowDefinition());
                hotkeyRows[i].Modifiers = AddToGrid(new ComboBox(), i, 1);
                hotkeyRows[i].Key = AddToGrid(new ComboBox(), i, 2);
                AddToGrid(new Label { Content = labels[i] }, i, 0);

                // Tag 0 marks a disabled hotkey. LoadValues selects it for a stored key of -1, and
                // SaveHotkey turns it back into key -1.
                hotkeyRows[i].Modifiers.Items.Add(new ComboBoxItem { Content = Strings.AdvancedSettingsWindow_Combo_Disabled, Tag = (ushort)0 });
                foreach (ushort modifiers in ModifierChoices)
                {
                    // The label comes from Hotkey.ToString with key 0. For 3 (Alt and Ctrl) that
                    // gives "Ctrl+Alt+None", which is cut at the last plus to "Ctrl+Alt".
                    string text = new Hotkey(modifiers, 0).ToString();
                    hotkeyRows[i].Modifiers.Items.Add(new ComboBoxItem { Content = text.Substring(0, text.LastIndexOf('+')), Tag = modifiers });
                }
                // A-Z, 0-9 and F1-F12 as virtual-key codes.
                for (int key = 'A'; key <= 'Z'; key++) AddKey(hotkeyRows[i].Key, key);
                for (int key = '0'; key <= '9'; key++) AddKey(hotkeyRows[i].Key, key);
                for (int key = 0x70; key <= 0x7B; key++) AddKey(hotkeyRows[i].Key, key);
            }

            // The empty tag stands for no forced locale and matches a null ForceLocale in
            // LoadValues.
            languageCombo.Items.Add(new ComboBoxItem { Content = Strings.AdvancedSettingsWindow_Combo_DefaultLanguage, Tag = "" });
            languageCombo.Items.Add(new ComboBoxItem { Content = new CultureInfo("en-US").NativeName, Tag = "en-US" });
            // Every translation ships as a satellite folder named after its culture.
            foreach (string dir in Directory.GetDirectories(Utils.AssemblyDirectory))
            {
                // Only folders that hold the satellite assembly count, and the folder name is
                // taken as the culture name.
                if (File.Exists(Path.Combine(dir, "Talverio.resources.dll")))
                {
                    CultureInfo culture = new CultureInfo(Path.GetFileName(dir));
                    languageCombo.Items.Add(new ComboBoxItem { Content = culture.NativeName, Tag = culture.Name });
                }
            }
        }

        private T AddToGrid<T>(T element, int row, int column) where T : FrameworkElement
        {
            element.Margin = new Thickness(2);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            hotkeysGrid.Children.Add(element);
            return element;
        }

        private static void AddKey(ComboBox combo, int key)
        {
            // The visible text is the Keys name of the code, so 65 shows as A and 0x70 as F1. The
            // tag keeps the int code that is stored in the settings.
            combo.Items.Add(new ComboBoxItem { Content = ((System.Windows.Forms.Keys)key).ToString(), Tag = key });
        }

        /// <summary>
        /// Selects the item whose tag equals the given value and leaves the selection alone when
        /// none does. Boxed values compare equal only when their types match, so modifiers must be
        /// passed as ushort and keys as int.
        /// </summary>
        private static void Select(ComboBox combo, object tag)
        {
            foreach (ComboBoxItem item in combo.Items)
            {
                if (item.Tag.Equals(tag))
                {
                    combo.SelectedItem = item;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Windroplr.TranslucentActionArea)
            {
                WindowUtils.SetTransparentBottom(this, windowActions, 43);
            }

            LoadValues();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            lock (windowMutex)
            {
                windowInstance = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveValues();
            Close();
        }

        #region Helper

        private void LoadValues()
        {
            Settings settings = Settings.Default;

            // A stored locale with no matching item leaves nothing selected, so the default
            // language entry is used instead.
            Select(languageCombo, settings.ForceLocale ?? "");
            if (languageCombo.SelectedItem == null)
            {
                languageCombo.SelectedIndex = 0;
            }
            lastDropsTextbox.Text = settings.MaxRecentDrops.ToString();
            balloonTimeTextbox.Text = settings.BalloonTime.ToString();
            opacitySlider.Value = settings.MaxOpacity;
            startupNotificationCheckbox.IsChecked = settings.ShowStartupPopup;

            foreach (HotkeyRow row in hotkeyRows)
            {
                // A stored key of -1 means disabled: the modifier combo shows Disabled and the key
                // combo finds no item. The modifier setting is unboxed as byte and widened to
                // ushort so that it matches the ushort tags.
                int key = (int)settings[row.Setting];
                Select(row.Modifiers, key > -1 ? (ushort)(byte)settings[row.Setting + "Modifiers"] : (ushort)0);
                Select(row.Key, key);
            }

            // Whether a proxy or a proxy login is used is not stored separately. It is read from
            // whether the host and user name are blank, matching how SaveValues clears them.
            useProxyCheckbox.IsChecked = !String.IsNullOrWhiteSpace(settings.ProxyHost);
            proxyHostTextbox.Text = settings.ProxyHost;
            proxyPortTextbox.Text = settings.ProxyPort.ToString();
            useProxyAuthCheckbox.IsChecked = !String.IsNullOrWhiteSpace(settings.ProxyUsername);
            proxyUsernameTextbox.Text = settings.ProxyUsername;
            proxyPasswordBox.Password = settings.ProxyPassword;
        }

        private void SaveValues()
        {
            Settings settings = Settings.Default;
            ushort number;

            settings.ForceLocale = (string)((ComboBoxItem)languageCombo.SelectedItem).Tag;
            // Text that is not a number keeps the stored value.
            if (UInt16.TryParse(lastDropsTextbox.Text, out number))
            {
                settings.MaxRecentDrops = number;
            }
            if (UInt16.TryParse(balloonTimeTextbox.Text, out number))
            {
                settings.BalloonTime = number;
            }
            settings.MaxOpacity = opacitySlider.Value;
            settings.ShowStartupPopup = startupNotificationCheckbox.IsChecked == true;

            // The compound or still calls SaveHotkey for every row, so one refused hotkey does not
            // stop the others from being saved.
            bool reverted = false;
            foreach (HotkeyRow row in hotkeyRows)
            {
                reverted |= !SaveHotkey(row);
            }

            bool useProxy = useProxyCheckbox.IsChecked == true;
            // The login fields count only when the proxy itself is on, and turning the proxy off
            // clears the host, user name and password.
            bool useProxyAuth = useProxy && useProxyAuthCheckbox.IsChecked == true;
            settings.ProxyHost = useProxy ? proxyHostTextbox.Text.Trim() : "";
            if (UInt16.TryParse(proxyPortTextbox.Text, out number))
            {
                settings.ProxyPort = number;
            }
            settings.ProxyUsername = useProxyAuth ? proxyUsernameTextbox.Text : "";
            settings.ProxyPassword = useProxyAuth ? proxyPasswordBox.Password : "";

            // Settings are saved first and then applied to the live drop target and proxy. The
            // warning about reverted hotkeys comes last.
            settings.Save();

            DropTarget.Instance.UpdateDropTargetOpacity(settings.MaxOpacity);
            Windroplr.SetupProxy();

            if (reverted)
            {
                MessageBox.Show(Strings.Error_Message_HotkeysReverted, Strings.Error_Title_HotkeyRegistration,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Re-registers a changed hotkey. When Windows refuses the new one, the old one is
        /// registered again, the setting is left as it was and false is returned.
        /// </summary>
        private bool SaveHotkey(HotkeyRow row)
        {
            var modifiersItem = (ComboBoxItem)row.Modifiers.SelectedItem;
            var keyItem = (ComboBoxItem)row.Key.SelectedItem;
            // A row with no key selected is left unchanged, as happens after loading a disabled
            // hotkey and picking only a modifier.
            if (modifiersItem == null || keyItem == null)
            {
                return true;
            }

            ushort modifiers = (ushort)modifiersItem.Tag;
            // Choosing Disabled maps to key -1 whatever key is selected.
            int key = modifiers == 0 ? -1 : (int)keyItem.Tag;
            Hotkey old = row.Get();
            int oldKey = (int)Settings.Default[row.Setting];
            // Nothing changes when the key is the same and either both are disabled or the
            // modifiers match. For example, stored 67 with 8 and Win+C still chosen returns true
            // without touching the registration.
            if (key == oldKey && (key == -1 || modifiers == (byte)Settings.Default[row.Setting + "Modifiers"]))
            {
                return true;
            }

            Hotkey hotkey = key > -1 ? new Hotkey(modifiers, key) : null;
            // The old registration is removed first, so a row switched to Disabled ends with none,
            // and a refused new hotkey can fall back to the old one.
            HotkeyController.Default.UnregisterHotkey(old);
            try
            {
                if (hotkey != null)
                {
                    HotkeyController.Default.RegisterHotkey(hotkey);
                }
            }
            catch (Exception e)
            {
                Logger.Debug("Failed to register hotkey " + hotkey + ": " + e.Message);
                // The old hotkey is put back only if it was enabled. Any error from that attempt
                // is ignored, and the row still reports false.
                if (old != null && oldKey > -1)
                {
                    try { HotkeyController.Default.RegisterHotkey(old); } catch (Exception) { }
                }
                return false;
            }

            // The controller and settings change only after registration succeeds. The int and
            // byte casts are the ones LoadValues reads back, and SaveValues persists the settings
            // afterwards.
            row.Set(hotkey);
            Settings.Default[row.Setting] = key;
            Settings.Default[row.Setting + "Modifiers"] = (byte)modifiers;
            return true;
        }

        #endregion
    }
}
