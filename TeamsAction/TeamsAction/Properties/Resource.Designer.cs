namespace TeamsAction.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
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
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TeamsAction.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての resourcel 検索に対する現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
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
        
        /// <summary>
        ///   ActionClass_MSLogin に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ACTION_MS_LOGIN {
            get {
                return ResourceManager.GetString("ACTION_MS_LOGIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cancel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string CancelButton_Text {
            get {
                return ResourceManager.GetString("CancelButton_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Close に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string CloseButton_Text {
            get {
                return ResourceManager.GetString("CloseButton_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Folder: に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FolderLabel_Text {
            get {
                return ResourceManager.GetString("FolderLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Account: に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Label_Account {
            get {
                return ResourceManager.GetString("Label_Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Channel: に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Label_Channel {
            get {
                return ResourceManager.GetString("Label_Channel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Team: に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Label_Team {
            get {
                return ResourceManager.GetString("Label_Team", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Login に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string LoginButton_Text {
            get {
                return ResourceManager.GetString("LoginButton_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Logout に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string LogoutButton_Text {
            get {
                return ResourceManager.GetString("LogoutButton_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The folder which the scanned image is uploaded does not exist. Do you want to create the folder? に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_CheckCreate {
            get {
                return ResourceManager.GetString("Message_CheckCreate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Network error:
        ///
        ///Please check if you are connected to the Internet. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_CheckNetwork {
            get {
                return ResourceManager.GetString("Message_CheckNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Please check the server status on Microsoft website. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_CheckServer {
            get {
                return ResourceManager.GetString("Message_CheckServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Do you want to update the job? に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_ConfirmSaveJob {
            get {
                return ResourceManager.GetString("Message_ConfirmSaveJob", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Do you want to update the settings? に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_ConfirmSetting {
            get {
                return ResourceManager.GetString("Message_ConfirmSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A error occurred when getting the %1 list.に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_Error_CannotGetInfo {
            get {
                return ResourceManager.GetString("Message_Error_CannotGetInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The upload to the cloud failed due to reasons such as network connectivity and other causes.に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_Error_UploadFail {
            get {
                return ResourceManager.GetString("Message_Error_UploadFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fail to get information of settings. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_NoSelectSettingExist {
            get {
                return ResourceManager.GetString("Message_NoSelectSettingExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Please open this dialog to login. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_ReSignin {
            get {
                return ResourceManager.GetString("Message_ReSignin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Login に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SigninButton_Text {
            get {
                return ResourceManager.GetString("SigninButton_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Logout に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SignoutButton_Text {
            get {
                return ResourceManager.GetString("SignoutButton_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Channel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string String_Channel {
            get {
                return ResourceManager.GetString("String_Channel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Folder に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string String_Folder {
            get {
                return ResourceManager.GetString("String_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Login Failed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string String_LoginFailed {
            get {
                return ResourceManager.GetString("String_LoginFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sent to Teams に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string String_SendTeams {
            get {
                return ResourceManager.GetString("String_SendTeams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Team に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string String_Team {
            get {
                return ResourceManager.GetString("String_Team", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Microsoft Teams に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string String_Title {
            get {
                return ResourceManager.GetString("String_Title", resourceCulture);
            }
        }
    }
}
