namespace TeamsActionUI2.Properties {
    /// <summary>
    ///   強く型付けされたリソース クラスなどで、ローカライズされた文字列などを検索するためのクラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行しなおすか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   このクラスが使用するキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TeamsActionUI2.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ACTION_MS_LOGIN {
            get {
                return ResourceManager.GetString("ACTION_MS_LOGIN", resourceCulture);
            }
        }
        
        public static string CancelButton_Text {
            get {
                return ResourceManager.GetString("CancelButton_Text", resourceCulture);
            }
        }
        
        public static string CloseButton_Text {
            get {
                return ResourceManager.GetString("CloseButton_Text", resourceCulture);
            }
        }
        
        public static string FolderLabel_Text {
            get {
                return ResourceManager.GetString("FolderLabel_Text", resourceCulture);
            }
        }
        
        public static string Label_Account {
            get {
                return ResourceManager.GetString("Label_Account", resourceCulture);
            }
        }
        
        public static string Label_Channel {
            get {
                return ResourceManager.GetString("Label_Channel", resourceCulture);
            }
        }
        
        public static string Label_Team {
            get {
                return ResourceManager.GetString("Label_Team", resourceCulture);
            }
        }
        
        public static string LoginButton_Text {
            get {
                return ResourceManager.GetString("LoginButton_Text", resourceCulture);
            }
        }
        
        public static string LogoutButton_Text {
            get {
                return ResourceManager.GetString("LogoutButton_Text", resourceCulture);
            }
        }
        
        public static string Message_CheckCreate {
            get {
                return ResourceManager.GetString("Message_CheckCreate", resourceCulture);
            }
        }
        
        public static string Message_CheckNetwork {
            get {
                return ResourceManager.GetString("Message_CheckNetwork", resourceCulture);
            }
        }
        
        public static string Message_CheckServer {
            get {
                return ResourceManager.GetString("Message_CheckServer", resourceCulture);
            }
        }
        
        public static string Message_ConfirmSaveJob {
            get {
                return ResourceManager.GetString("Message_ConfirmSaveJob", resourceCulture);
            }
        }
        
        public static string Message_ConfirmSetting {
            get {
                return ResourceManager.GetString("Message_ConfirmSetting", resourceCulture);
            }
        }
        
        public static string Message_Error_CannotGetInfo {
            get {
                return ResourceManager.GetString("Message_Error_CannotGetInfo", resourceCulture);
            }
        }
        
        public static string Message_Error_UploadFail {
            get {
                return ResourceManager.GetString("Message_Error_UploadFail", resourceCulture);
            }
        }
        
        public static string Message_NoSelectSettingExist {
            get {
                return ResourceManager.GetString("Message_NoSelectSettingExist", resourceCulture);
            }
        }
        
        public static string Message_ReSignin {
            get {
                return ResourceManager.GetString("Message_ReSignin", resourceCulture);
            }
        }
        
        public static string SigninButton_Text {
            get {
                return ResourceManager.GetString("SigninButton_Text", resourceCulture);
            }
        }
        
        public static string SignoutButton_Text {
            get {
                return ResourceManager.GetString("SignoutButton_Text", resourceCulture);
            }
        }
        
        public static string String_Channel {
            get {
                return ResourceManager.GetString("String_Channel", resourceCulture);
            }
        }
        
        public static string String_Folder {
            get {
                return ResourceManager.GetString("String_Folder", resourceCulture);
            }
        }
        
        public static string String_LoginFailed {
            get {
                return ResourceManager.GetString("String_LoginFailed", resourceCulture);
            }
        }
        
        public static string String_SendTeams {
            get {
                return ResourceManager.GetString("String_SendTeams", resourceCulture);
            }
        }
        
        public static string String_Team {
            get {
                return ResourceManager.GetString("String_Team", resourceCulture);
            }
        }
        
        public static string String_Title {
            get {
                return ResourceManager.GetString("String_Title", resourceCulture);
            }
        }
    }
}
