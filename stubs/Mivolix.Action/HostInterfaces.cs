/*
 * Stand-in for the host program's interfaces (the document-scanning program that loads the
 * plug-ins). The host itself is not rebuilt: this holds only the members the plug-ins implement
 * or call.
 */
using System;
using System.ComponentModel;

namespace Mivolix.Action
{
    /// <summary>One step the host runs on the scanned files it queues.</summary>
    public interface IAction
    {
        Guid TypeId { get; }
        Guid Id { get; set; }
        string Name { get; set; }
        event ProgressChangedEventHandler ProgressChanged;
        void DoAction();
        void AddFile(IFileInfo fileInfo);
        void Save(string fileName);
        void SetParameter(string name, object value);
        bool Cancel();
    }

    /// <summary>Creates actions of the type ids it supports from saved settings files.</summary>
    public interface IActionFactory
    {
        bool IsSupportedType(Guid typeId);
        IAction Create(Guid typeId, string fileName);
        Guid[] GetSupportedTypeId();
    }

    /// <summary>A scanned file the host hands to an action.</summary>
    public interface IFileInfo
    {
        string FileName { get; }
        object GetProperty(string name);
    }

    /// <summary>Thrown by an action to give the host a message for the user.</summary>
    public class ActionException : Exception
    {
        public ActionException(string message) : base(message)
        {
        }
    }

    /// <summary>The settings screen of one action type.</summary>
    public interface IActionSettingUI3
    {
        IAction Action { get; set; }
        bool IsValidSetting { get; }
        IAction CreateAction();
        System.Windows.Controls.UserControl CreateControl();
        event EventHandler SettingValueChanged;
    }

    /// <summary>Gives the settings screen for an action type id.</summary>
    public interface IActionSettingUIFactory3
    {
        IActionSettingUI3 Create(Guid typeId);
    }
}
