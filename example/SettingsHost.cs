using System.IO;
using System.Windows;
using Mivolix.Action;

namespace ExampleHost
{
    /// <summary>
    /// Shows the plug-in's settings control in a window and saves the action on close when the
    /// settings changed and are complete. WPF: it runs on Windows only.
    /// </summary>
    internal static class SettingsHost
    {
        public static int Run(string settings)
        {
            var app = new Application();
            app.Startup += (sender, e) => {
                IActionSettingUI3 ui = ((IActionSettingUIFactory3)new SettingUIFactory3()).Create(ActionFactory.TeamsActionGuid);
                var window = new Window { Title = "Teams settings", Width = 480, Height = 520, Content = ui.CreateControl() };
                bool changed = false;
                ui.SettingValueChanged += (s, args) => changed = true;
                ui.Action = File.Exists(settings) ? new ActionFactory().Create(ActionFactory.TeamsActionGuid, settings) : ui.CreateAction();
                window.Closed += (s, args) => {
                    if (changed && ui.IsValidSetting) {
                        ui.Action.Save(settings);
                    }
                };
                window.Show();
            };
            return app.Run();
        }
    }
}
