/*
 * Adapts a TeamsSettingControl to the IActionSettingUI3 contract. CreateControl builds the control
 * and has to run first, because Action, IsValidSetting and CreateAction all read the control
 * field. While that field is null they return null, false or a blank action. Change events from
 * the control are raised again with this object as sender.
 */
using System;
using Mivolix.Action;

namespace TeamsActionUI2
{
    public class TeamsSettingUI2 : IActionSettingUI3
    {
        #region Property
        private TeamsSettingControl control = null;

        public IAction Action
        {
            get
            {
                if (control != null)
                {
                    return control.Action;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    if ((control != null) && (value != null))
                    {
                        // The cast throws for any other IAction type; the empty catch then leaves
                        // the control's action unchanged.
                        control.Action = (Mivolix.DocumentCapture.Action.TeamsActionImpl)value;
                    }
                }
                catch { }
            }       
        }

        /// <summary>
        /// True when the control's action has every destination id that DoAction demands.
        /// </summary>
        public bool IsValidSetting
        {
            get
            {
                var action = control?.Action;
                return action != null && !string.IsNullOrEmpty(action.GroupId) && !string.IsNullOrEmpty(action.ChannelId)
                    && !string.IsNullOrEmpty(action.DriveId) && !string.IsNullOrEmpty(action.ItemId);
            }
        }
        #endregion

        #region InterfaceMethod
        public IAction CreateAction()
        {
            if (control != null)
            {
                // Copies the current action, gives it a fresh Id and an empty Name, and puts it
                // into the control so later edits go to the copy.
                var newAction = new Mivolix.DocumentCapture.Action.TeamsActionImpl(control.Action);
                newAction.Id = Guid.NewGuid();
                newAction.Name = string.Empty;
                control.Action = newAction;
                return newAction;
            }
            else
            {
                return new Mivolix.DocumentCapture.Action.TeamsActionImpl();
            }
        }

        public System.Windows.Controls.UserControl CreateControl()
        {
            control = new TeamsSettingControl();
            control.SettingsValueChanged += TeamsSettingChanged;
            return control;
        }
        #endregion

        #region EventHandler
        public event EventHandler SettingValueChanged;

        private void TeamsSettingChanged(object sender, EventArgs e)
        {
            if (this.SettingValueChanged != null)
            {
                // Passes on the control's EventArgs but replaces the sender with this object.
                SettingValueChanged(this, e);
            }
        }
        #endregion

    }
}
