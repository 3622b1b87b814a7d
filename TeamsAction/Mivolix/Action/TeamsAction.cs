/*
 * Uploads queued scanned files to a folder in a team channel through Microsoft Graph, and also
 * supplies the browse calls a settings screen uses to pick the group, channel, drive and folder.
 * The host gets an instance from ActionFactory, which deserializes it from a settings file.
 * ReadXml then decrypts the stored tokens and IDs and rebuilds a Graph client when a token is
 * present. DoAction checks that a destination is set and signs in through a dialog if there is no
 * client. It then uploads the queued files one at a time with UploadFileAsync, which refreshes the
 * token first, resolves or creates an optional subfolder, picks a free file name, and sends the
 * file in one request or through an upload session. The token properties, graphServiceClient, the
 * cancel flag and the two progress counters are shared by all these steps, so they hold state
 * across files within one batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Mivolix.Action;
using Mivolix.Action.Teams;
using Microsoft.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TeamsAction.Properties;

namespace Mivolix.Action
{
    /// <summary>
    /// Hands out TeamsActionImpl instances only for the single GUID it supports; any other type ID
    /// makes Create return null.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        /// <summary>
        /// The type id of TeamsActionImpl, which its TypeId property also returns.
        /// </summary>
        public static readonly Guid TeamsActionGuid = new Guid("7A824824-E3E6-4BEF-A7CD-514E37C8F7F2");

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == TeamsActionGuid;
        }

        /// <summary>
        /// XmlSerializer calls TeamsActionImpl.ReadXml because the class implements
        /// IXmlSerializable, so decryption and client rebuilding happen here; a missing or
        /// malformed file throws to the caller.
        /// </summary>
        public virtual IAction Create(Guid typeId, string fileName)
        {
            if (!IsSupportedType(typeId)) {
                return null;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(DocumentCapture.Action.TeamsActionImpl));
            using (StreamReader sr = new StreamReader(fileName))
                return (DocumentCapture.Action.TeamsActionImpl) serializer.Deserialize(sr);
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[1] {TeamsActionGuid};
        }
    }
}

namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// The root element name matches the name ReadXml passes to ParseTree, which keeps Save and
    /// ActionFactory.Create reading and writing the same shape.
    /// </summary>
    [XmlRoot("TeamsAction")]
    public class TeamsActionImpl : IXmlSerializable, IAction
    {
        /// <summary>
        /// Sent as the OAuth client_id both to the login window and in the refresh request.
        /// </summary>
        private const string ApiKey = "YOUR_CLIENT_ID";
        /// <summary>
        /// The OAuth redirect address, sent to the login window and in the refresh request.
        /// </summary>
        private string RedirectURI = "https://login.live.com/oauth20_desktop.srf";

        /// <summary>
        /// Microsoft Graph's address, or the TEAMS_GRAPH_URL environment variable, read on each use.
        /// </summary>
        internal static string GraphUrl => Environment.GetEnvironmentVariable("TEAMS_GRAPH_URL") ?? "https://graph.microsoft.com/v1.0";

        /// <summary>
        /// The sign-in service's OAuth address, or the TEAMS_LOGIN_URL environment variable.
        /// </summary>
        internal static string LoginUrl => Environment.GetEnvironmentVariable("TEAMS_LOGIN_URL") ?? "https://login.microsoftonline.com/common/oauth2/v2.0";

        /// <summary>
        /// Non-null means signed in as far as IsLoggedIn is concerned; every CreateClient result
        /// replaces it and ResetSettings clears it.
        /// </summary>
        public GraphServiceClient graphServiceClient;
        /// <summary>
        /// Key passed to EncryptUtility for every encrypted element written and read; values saved
        /// under another key fail to decrypt, and ReadXml then keeps the stored text as it is.
        /// </summary>
        private const string EncryptionKey = "YOUR_ENCRYPTION_KEY";

        /// <summary>
        /// Set by Cancel and reset at the start of DoAction. It is read after each small upload, in
        /// the large-file progress callback, and by DoAction after each file.
        /// </summary>
        private bool shouldCancel;
        /// <summary>
        /// Filled by AddFile and replaced with an empty list in DoAction's finally block, so a
        /// batch is dropped after one attempt whether it succeeded or failed.
        /// </summary>
        private List<IFileInfo> sendFiles = new List<IFileInfo>();
        /// <summary>
        /// Gives a new action its own Id; ReadXml overwrites it with the saved one.
        /// </summary>
        public TeamsActionImpl()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Copies the settings and shares the same graphServiceClient instance. Queued files, the
        /// cancel flag and the progress counters start fresh.
        /// </summary>
        public TeamsActionImpl(TeamsActionImpl action)
        {
            this.Name = action.Name;
            this.Id = action.Id;
            this.TokenType = action.TokenType;
            this.RefreshToken = action.RefreshToken;
            this.Code = action.Code;
            this.AccessToken = action.AccessToken;
            this.GroupId = action.GroupId;
            this.ChannelId = action.ChannelId;
            this.DriveId = action.DriveId;
            this.ItemId = action.ItemId;
            this.graphServiceClient = action.graphServiceClient;
        }

        #region Property

        /// <summary>
        /// Only checks that a client object exists; it does not check whether its token is still
        /// accepted.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return (graphServiceClient != null);
            }
        }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string TokenType { get; set; }

        public string Code { get; set; }

        public string GroupId { get; set; }

        public string ChannelId { get; set; }

        public string DriveId { get; set; }

        public string ItemId { get; set; }

        /// <summary>
        /// Overall percentage reached when the last file finished; large-file progress reports are
        /// added on top of this base.
        /// </summary>
        public int UploadedProgressStatus { get; set; }

        /// <summary>
        /// One-based index of the file being uploaded: UploadFileAsync increments it on entry and
        /// DoAction resets it to 0 per batch.
        /// </summary>
        public int UploadedFileCount { get; set; }

        #endregion

        #region IAction member
        public Guid TypeId
        {
            get
            {
                return ActionFactory.TeamsActionGuid;
            }
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Missing destination settings throw even when nothing is queued; an empty queue returns
        /// before any sign-in. Login sits outside the try block, so its login-failed exception
        /// reaches the caller unchanged.
        /// </summary>
        public void DoAction()
        {
            if (string.IsNullOrEmpty(GroupId) || string.IsNullOrEmpty(ChannelId) || string.IsNullOrEmpty(ItemId) || string.IsNullOrEmpty(DriveId)) {
                throw new ActionException(Resource.Message_Error_UploadFail + "\n" + Resource.Message_NoSelectSettingExist);
            }
            if (sendFiles.Count == 0) {
                return;
            }
            shouldCancel = false;

            if (graphServiceClient == null) {
                Console.WriteLine("DoAction\nThread ID : " + Thread.CurrentThread.ManagedThreadId.ToString());
                // Login clears the destination, so the saved one is put back for this upload.
                string[] destination = { GroupId, ChannelId, DriveId, ItemId };
                try {
                    Login();
                } finally {
                    GroupId = destination[0];
                    ChannelId = destination[1];
                    DriveId = destination[2];
                    ItemId = destination[3];
                }
            }

            try {
                // Still null after Login means no client could be built, which is reported as a
                // cancellation.
                if (graphServiceClient == null) {
                    throw new OperationCanceledException();
                }

                UploadedFileCount = 0;
                UploadedProgressStatus = 0;
                foreach (IFileInfo file in sendFiles) {
                    // Blocking on Result makes the files go up strictly in queue order on the
                    // calling thread. Exceptions from the async method arrive wrapped in
                    // AggregateException.
                    bool result = UploadFileAsync(graphServiceClient, file, ProgressChanged, sendFiles.Count, DriveId, ItemId).Result;
                    // A false result stops the batch only when cancellation was requested. A large
                    // upload that the service refuses raises ActionException in UploadFileAsync.
                    if (shouldCancel && !result) {
                        throw new OperationCanceledException();
                    }
                }
            } catch (OperationCanceledException e) {
                throw new ActionException(this.CreateErrorMessage(e));
            } catch (UnauthorizedAccessException e) {
                throw new ActionException(this.CreateErrorMessage(e));
            } catch (NotSupportedException e) {
                throw new ActionException(this.CreateErrorMessage(e));
            } catch (IOException e) {
                throw new ActionException(this.CreateErrorMessage(e));
            } catch (AggregateException e) {
                // Unwraps the AggregateException so the user sees the message of the real error,
                // such as an ActionException raised inside UploadFileAsync.
                throw new ActionException(this.CreateErrorMessage(e.InnerException));
            } finally {
                sendFiles = new List<IFileInfo>();
            }
        }

        /// <summary>
        /// Nothing is deduplicated: a file added twice is uploaded twice, and the second copy gets
        /// a " (1)" suffix from CreateTargetFileNameAsync.
        /// </summary>
        public void AddFile(IFileInfo fileInfo)
        {
            sendFiles.Add(fileInfo);
        }

        /// <summary>
        /// Goes through WriteXml, so tokens and IDs are written encrypted; an existing file is
        /// overwritten.
        /// </summary>
        public void Save(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TeamsActionImpl));
            using (StreamWriter sw = new StreamWriter(fileName))
                serializer.Serialize(sw, this);
        }

        public void SetParameter(string name, object value)
        {
        }

        /// <summary>
        /// Only raises the flag, which takes effect at the next checkpoint in the upload code; it
        /// always returns true.
        /// </summary>
        public bool Cancel()
        {
            this.shouldCancel = true;

            return this.shouldCancel;
        }

        #endregion

        #region IXmlSerializable member

        public XmlSchema GetSchema()
        {
            throw null;
        }

        /// <summary>
        /// One handler is registered per element name, and ParseTree dispatches each child of the
        /// TeamsAction element to it. An element that is absent leaves its property at the value it
        /// already had.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Dictionary<string, XmlElementFoundEventHandler> readMethodDic = new Dictionary<string, XmlElementFoundEventHandler>();
            Version ver = new Version("1.0");
            readMethodDic.Add("Version", delegate {
                reader.ReadStartElement();
                ver = new Version(reader.ReadString());
                SerializationUtility.SkipElement(reader);
            });
            readMethodDic.Add("Name", delegate {
                this.Name = reader.ReadElementContentAsString();
            });
            readMethodDic.Add("Id", delegate {
                this.Id = new Guid(reader.ReadElementContentAsString());
            });
            // An empty value stays empty. A CryptographicException leaves the raw stored text in
            // the property instead of failing the whole load. The handlers that follow repeat this
            // pattern.
            readMethodDic.Add("AccessToken", delegate {
                this.AccessToken = reader.ReadElementContentAsString();
                if (this.AccessToken.Length > 0) {
                    try {
                        this.AccessToken = EncryptUtility.DecryptString(this.AccessToken, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });
            readMethodDic.Add("TokenType", delegate {
                this.TokenType = reader.ReadElementContentAsString();
                if (this.TokenType.Length > 0) {
                    try {
                        this.TokenType = EncryptUtility.DecryptString(this.TokenType, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });
            readMethodDic.Add("RefreshToken", delegate {
                this.RefreshToken = reader.ReadElementContentAsString();
                if (this.RefreshToken.Length > 0) {
                    try {
                        this.RefreshToken = EncryptUtility.DecryptString(this.RefreshToken, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });
            readMethodDic.Add("Code", delegate {
                this.Code = reader.ReadElementContentAsString();
                if (this.Code.Length > 0) {
                    try {
                        this.Code = EncryptUtility.DecryptString(this.Code, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });
            // The destination IDs are stored encrypted just like the tokens.
            readMethodDic.Add("GroupId", delegate {
                this.GroupId = reader.ReadElementContentAsString();
                if (this.GroupId.Length > 0) {
                    try {
                        this.GroupId = EncryptUtility.DecryptString(this.GroupId, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });
            readMethodDic.Add("ChannelId", delegate {
                this.ChannelId = reader.ReadElementContentAsString();
                if (this.ChannelId.Length > 0) {
                    try {
                        this.ChannelId = EncryptUtility.DecryptString(this.ChannelId, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });
            readMethodDic.Add("DriveId", delegate {
                this.DriveId = reader.ReadElementContentAsString();
                if (this.DriveId.Length > 0) {
                    try {
                        this.DriveId = EncryptUtility.DecryptString(this.DriveId, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });
            readMethodDic.Add("ItemId", delegate {
                this.ItemId = reader.ReadElementContentAsString();
                if (this.ItemId.Length > 0) {
                    try {
                        this.ItemId = EncryptUtility.DecryptString(this.ItemId, EncryptionKey);
                    } catch (System.Security.Cryptography.CryptographicException) {
                    }
                }
            });

            SerializationUtility.ParseTree(reader, readMethodDic, "TeamsAction");

            // A client is rebuilt only when both parts of the Authorization header are known. The
            // stored token may already be expired, and UploadFileAsync refreshes it before each
            // file.
            if (!string.IsNullOrEmpty(AccessToken) && !string.IsNullOrEmpty(TokenType)) {
                this.graphServiceClient = CreateClient(TokenType, AccessToken);
            }
        }

        /// <summary>
        /// Writes elements in the same names ReadXml expects. Null or empty values are handed to
        /// WriteEncodeTextToXml as they are.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null) {
                return;
            }
            writer.WriteElementString("Version", "1.00");
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("Id", this.Id.ToString("D"));
            EncryptUtility.WriteEncodeTextToXml(writer, "AccessToken", this.AccessToken, EncryptionKey);
            EncryptUtility.WriteEncodeTextToXml(writer, "TokenType", this.TokenType, EncryptionKey);
            EncryptUtility.WriteEncodeTextToXml(writer, "RefreshToken", this.RefreshToken, EncryptionKey);
            EncryptUtility.WriteEncodeTextToXml(writer, "Code", this.Code, EncryptionKey);
            EncryptUtility.WriteEncodeTextToXml(writer, "GroupId", this.GroupId, EncryptionKey);
            EncryptUtility.WriteEncodeTextToXml(writer, "ChannelId", this.ChannelId, EncryptionKey);
            EncryptUtility.WriteEncodeTextToXml(writer, "DriveId", this.DriveId, EncryptionKey);
            EncryptUtility.WriteEncodeTextToXml(writer, "ItemId", this.ItemId, EncryptionKey);
        }

        #endregion

        #region PublicMethod

        /// <summary>
        /// Starts by clearing every setting, including the group, channel, drive and item IDs, so a
        /// sign-in always begins from an empty state.
        /// </summary>
        public void Login()
        {
            bool bret;
            ResetSettings();
            try {
                bret = false;
                // Invoke runs the dialog on the WPF UI thread and blocks the caller until it
                // closes, so Login works from a worker thread. bret is set inside the lambda and
                // read after Invoke returns.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => {
                    LoginWindow dlg = new LoginWindow(ApiKey, RedirectURI);
                    dlg.Owner = System.Windows.Application.Current.MainWindow;
                    dlg.ShowDialog();
                    bret = dlg.Result;
                    if (dlg.Result == true) {
                        AccessToken = dlg.AccessToken;
                        TokenType = dlg.TokenType;
                        RefreshToken = dlg.RefreshToken;
                        Code = dlg.Code;
                    }
                }));
                if (bret == true) {
                    // サインイン成功
                    graphServiceClient = CreateClient(TokenType, AccessToken);
                }else {
                    // サインイン失敗
                    throw new Exception();
                }
            } catch (Exception) {
                // A cancelled dialog and any other error end the same way: all settings are
                // cleared and one generic login-failed message is thrown, with the original
                // exception discarded.
                ResetSettings();
                throw new Exception(Resource.String_LoginFailed);
            }
        }

        /// <summary>
        /// Only shows the logout window; tokens, IDs and the client in this object are left
        /// unchanged.
        /// </summary>
        public void Logout()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => {
                LogoutWindow dialog = new LogoutWindow();
                dialog.Owner = System.Windows.Application.Current.MainWindow;
                dialog.ShowDialog();
            }));
        }

        /// <summary>
        /// Empties every token and destination ID and drops the client, so IsLoggedIn becomes false
        /// and DoAction refuses to run until a destination is chosen again.
        /// </summary>
        public void ResetSettings()
        {
            try {
                this.TokenType = string.Empty;
                this.RefreshToken = string.Empty;
                this.Code = string.Empty;
                this.AccessToken = string.Empty;
                this.GroupId = string.Empty;
                this.ChannelId = string.Empty;
                this.DriveId = string.Empty;
                this.ItemId = string.Empty;
                this.graphServiceClient = null;
            } catch {
            }
        }

        /// <summary>
        /// The provider writes the Authorization header from the captured strings on every request.
        /// A client therefore keeps using the token it was built with, which is why a new one is
        /// built after each refresh.
        /// </summary>
        public GraphServiceClient CreateClient(string tokenType, string accessToken)
        {
            var graphClient = new GraphServiceClient(
                 GraphUrl,
                 new DelegateAuthenticationProvider(
                     async (requestMessage) => {
                         requestMessage.Headers.Authorization = new AuthenticationHeaderValue(
                             tokenType,
                             accessToken);
                     }));
            if (graphClient != null) {
                // サインイン成功
                return graphClient;
            }
            return null;
        }

        /// <summary>
        /// Exchanges the refresh token for new tokens and rebuilds the client; Code is sent but
        /// never updated. Any failure clears all settings and throws login-failed. UploadFileAsync
        /// calls this before every file, so one failed refresh ends the batch and wipes the saved
        /// sign-in.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshClientAsync() {
            try {
                using (HttpClient client = new HttpClient()) {
                    // refresh
                    Dictionary<string, string> refreshParams = new Dictionary<string, string>()
                    {
                        {"client_id", ApiKey},
                        {"refresh_token", RefreshToken},
                        {"redirect_uri", RedirectURI},
                        {"code", Code},
                        // Documentにはrefresh_tokenは入れていないが、これがないとIdnetifyが無いよエラーになる。
                        {"grant_type", "refresh_token"}
                    };
                    // Posts the parameters as a form-encoded body, which is the shape the OAuth
                    // token endpoint accepts.
                    using (HttpResponseMessage res = await client.PostAsync(LoginUrl + "/token", new FormUrlEncodedContent(refreshParams))) {
                        try {
                            res.EnsureSuccessStatusCode();
                        } catch (Exception) {
                            // Resreshレスポンスステータスの判定失敗
                            throw new Exception();
                        }
                        string content = await res.Content.ReadAsStringAsync();
                        var obj = JObject.Parse(content);
                        // GetValue returns null for a missing field, and the ToString call then
                        // throws, which lands in the outer catch like any other refresh failure.
                        AccessToken = obj.GetValue("access_token").ToString();
                        RefreshToken = obj.GetValue("refresh_token").ToString();
                        TokenType = obj.GetValue("token_type").ToString();

                        graphServiceClient = CreateClient(TokenType, AccessToken);
                    }
                }
            } catch (Exception) {
                ResetSettings();
                throw new Exception(Resource.String_LoginFailed);
            }
        }

        /// <summary>
        /// Returns Mail, falls back to DisplayName when Mail is null, and returns null when no user
        /// comes back. An inner HttpRequestException becomes the network message, any other inner
        /// exception is rethrown, and an error without one becomes the re-sign-in message. The
        /// browse methods below use the same mapping.
        /// </summary>
        public async Task<string> GetUserEmailAddressAsync()
        {
            try {
                User user = await graphServiceClient.Me
                    .Request()
                    .GetAsync();
                return user?.Mail ?? user?.DisplayName;
            } catch (Exception e) {
                if (e.InnerException != null) {
                    if (e.InnerException is HttpRequestException) {
                        throw new System.Exception(Resource.Message_Error_CannotGetInfo + "\n" + Resource.Message_CheckNetwork);
                    } else {
                        throw e.InnerException;
                    }
                }
                throw new System.Exception(Resource.Message_Error_CannotGetInfo + Resource.Message_ReSignin);
            }
        }

        /// <summary>
        /// Turns each team in the response page into a TeamInfo holding its Id and DisplayName,
        /// collected in an ObservableCollection ready for binding.
        /// </summary>
        public async Task<ObservableCollection<TeamInfo>> GetJoinedTeamsAsync()
        {
            ObservableCollection<TeamInfo> joinedTeamList = new ObservableCollection<TeamInfo>();

            try {
                var joinedTeamsResponse = await graphServiceClient.Me
                    .JoinedTeams
                    .Request()
                    .GetAsync();

                foreach (var joinedTeam in joinedTeamsResponse) {
                    joinedTeamList.Add(new TeamInfo(joinedTeam.Id, joinedTeam.DisplayName));
                }
            } catch (Exception e) {
                if (e.InnerException != null) {
                    if (e.InnerException is HttpRequestException) {
                        throw new System.Exception(Resource.Message_Error_CannotGetInfo + "\n" + Resource.Message_CheckNetwork);
                    } else {
                        throw e.InnerException;
                    }
                }
                string message = string.Format(Resource.Message_CheckCreate, Resource.String_Team);
                throw new System.Exception(Resource.Message_Error_CannotGetInfo + message + "\n" + Resource.Message_ReSignin);
            }

            return joinedTeamList;
        }

        /// <summary>
        /// Cancellation is caught before the general handler, so a cancelled request reaches the
        /// caller as OperationCanceledException rather than as an error message.
        /// </summary>
        public async Task<ObservableCollection<ChannelInfo>> GetChannelsAsync(CancellationToken cancellationToken, TeamInfo teamInfo)
        {
            ObservableCollection<ChannelInfo> channelInfo = new ObservableCollection<ChannelInfo>();

            try {
                var channelsResponse = await graphServiceClient.Teams[teamInfo.Id].Channels
                    .Request()
                    .GetAsync(cancellationToken);

                foreach (var channel in channelsResponse) {
                    channelInfo.Add(new ChannelInfo(channel.Id, channel.DisplayName));
                }
            } catch (OperationCanceledException) {
                throw new OperationCanceledException();
            } catch (Exception e) {
                if (e.InnerException != null) {
                    if (e.InnerException is HttpRequestException) {
                        throw new System.Exception(Resource.Message_Error_CannotGetInfo + "\n" + Resource.Message_CheckNetwork);
                    } else {
                        throw e.InnerException;
                    }
                }
                string message = string.Format(Resource.Message_CheckCreate, Resource.String_Channel);
                throw new System.Exception(Resource.Message_Error_CannotGetInfo + message + "\n" + Resource.Message_ReSignin);
            }

            return channelInfo;
        }

        /// <summary>
        /// Calls the REST endpoint directly with HttpClient, always using the Bearer scheme and the
        /// current AccessToken, rather than going through graphServiceClient. The folder's own id
        /// and its parentReference.driveId are the ItemId and DriveId pair that uploads later
        /// target.
        /// </summary>
        public async Task<FolderInfo> GetFilesFolderAsync(CancellationToken cancellationToken, TeamInfo teamInfo, ChannelInfo channelInfo)
        {
            RootFolderInfo rootFolderInfo=new RootFolderInfo();
            try {
                using (HttpClient _client = new HttpClient()) {
                    // 認証
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
                    _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    string url = GraphUrl + "/" + "teams/" + teamInfo.Id + "/" + "channels/" + channelInfo.Id + "/" + "filesFolder";
                    using (HttpResponseMessage response = await _client.GetAsync(url, cancellationToken)) {
                        // GETリクエスト成功
                        try {
                            // EnsureSuccessStatusCode throws without an inner exception. A
                            // non-success status such as 404 therefore goes through the bare
                            // Exception below to the outer handler and ends as the folder
                            // re-sign-in message.
                            response.EnsureSuccessStatusCode();
                            rootFolderInfo = JsonConvert.DeserializeObject<RootFolderInfo>(response.Content.ReadAsStringAsync().Result);
                        } catch (Exception e) {
                            if (e.InnerException != null) {
                                if (e.InnerException is HttpRequestException) {
                                    throw new HttpRequestException();
                                }
                                throw e.InnerException;
                            }
                            throw new Exception();
                        }
                    }
                }
            } catch (OperationCanceledException) {
                throw new OperationCanceledException();
            } catch (HttpRequestException) {
                throw new HttpRequestException();
            } catch (Exception e) {
                if (e.InnerException != null) {
                    if (e.InnerException is HttpRequestException) {
                        throw new System.Exception(Resource.Message_Error_CannotGetInfo + "\n" + Resource.Message_CheckNetwork);
                    } else {
                        throw e.InnerException;
                    }
                }
                string message = string.Format(Resource.Message_CheckCreate, Resource.String_Folder);
                throw new System.Exception(Resource.Message_Error_CannotGetInfo + message + "\n" + Resource.Message_ReSignin);
            }
            // Built outside the try block from whatever the JSON held.
            return new FolderInfo(rootFolderInfo.id, rootFolderInfo.parentReference.driveId, rootFolderInfo.name);
        }

        /// <summary>
        /// Returns the children page for one folder. The settings screen uses it for browsing and
        /// UploadFileAsync uses it to look up the subfolder.
        /// </summary>
        public async Task<IDriveItemChildrenCollectionPage> GetChildrenAsync(CancellationToken cancellationToken, string driveId, string parentId)
        {
            try {
                return await graphServiceClient.Drives[driveId].Items[parentId].Children
                    .Request()
                    .GetAsync(cancellationToken);
            } catch (OperationCanceledException) {
                throw new OperationCanceledException();
            } catch (Exception e) {
                if (e.InnerException != null) {
                    if (e.InnerException is HttpRequestException) {
                        throw new System.Exception(Resource.Message_Error_CannotGetInfo + "\n" + Resource.Message_CheckNetwork);
                    } else {
                        throw e.InnerException;
                    }
                }
                string message = string.Format(Resource.Message_CheckCreate, Resource.String_Folder);
                throw new System.Exception(Resource.Message_Error_CannotGetInfo + message + "\n" + Resource.Message_ReSignin);
            }
        }

        #endregion

        /// <summary>
        /// totalPageNum is the number of files in the batch and drives every progress figure.
        /// Returns false for a cancelled upload or a large upload that reports no success. Other
        /// failures, a service error included, are raised as ActionException.
        /// </summary>
        private async Task<bool> UploadFileAsync(GraphServiceClient client, IFileInfo file, ProgressChangedEventHandler progressChanged, int totalPageNum, string driveId, string itemId)
        {
            // Incrementing first means that when file k of n finishes, progress is 100*k/n; with 3
            // files that gives 33, 66 and 100.
            ++UploadedFileCount;

            await RefreshClientAsync();
            client = graphServiceClient;

            var requestPath = client.Drives[driveId].Items[itemId];
            // 親フォルダーが削除されていないか確認
            if (requestPath != null) {
                DriveItem selectedFolder = null;
                try {
                    // The folder lookup runs on a pool thread while this method sleeps in 100 ms
                    // steps until it completes. A failure inside that task is not rethrown here;
                    // it leaves selectedFolder null, and the next check turns that into the
                    // network message.
                    System.Threading.Tasks.Task checkFolder = System.Threading.Tasks.Task.Run(async () => selectedFolder = await requestPath.Request().GetAsync());
                    while (!checkFolder.IsCompleted) {
                        Thread.Sleep(100);
                    }
                } catch (Exception) {
                    throw new ActionException(Resource.Message_CheckNetwork);
                }

                if (selectedFolder == null) {
                    throw new ActionException(Resource.Message_CheckNetwork);
                }
                try {
                    // Only one level of subfolder is handled. It is matched by exact name among
                    // the selected folder's children. Any error in this block is swallowed, and
                    // the file then goes into the selected folder itself.
                    string relDir = (string)file.GetProperty("RelativeDir");
                    if (!string.IsNullOrEmpty(relDir)) {
                        CancellationTokenSource cts = new CancellationTokenSource();
                        DriveItem driveItem = (await GetChildrenAsync(cts.Token, driveId, itemId)).FirstOrDefault(item => item.Name == relDir);
                        if (driveItem != null) {
                            requestPath = client.Drives[driveId].Items[driveItem.Id];
                        } else {
                            // The conflictBehavior value "fail" makes creation error out if the
                            // name was taken in the meantime. That error lands in the empty catch,
                            // and the upload falls back to the selected folder.
                            DriveItem folder = new DriveItem {
                                Name = relDir,
                                Folder = new Microsoft.Graph.Folder(),
                                AdditionalData = new Dictionary<string, object>() {
                                    { "@microsoft.graph.conflictBehavior", "fail" }
                                }
                            };
                            DriveItem newFolder = await requestPath.Children.Request().AddAsync(folder);
                            requestPath = client.Drives[driveId].Items[newFolder.Id];
                        }
                    }
                } catch {
                }
            }
            try {
                // 重複したファイル名が存在したら後ろに()で数字を付ける
                string targetFileName = await CreateTargetFileNameAsync(requestPath, Path.GetFileName(file.FileName));
                // 4,000,000 bytes: a 3,900,000-byte file is sent with a single PUT, while a file
                // of 4,000,000 bytes or more goes through an upload session.
                const long maxAllowedSize = 4000000;
                int progressValue = 0;
                // A missing file throws here, and the outer catch turns it into an ActionException
                // with that message.
                using (FileStream fs = new FileStream(file.FileName, FileMode.Open, FileAccess.Read)) {
                    if (fs.Length < maxAllowedSize) {
                        // シンプルアップロード
                        await requestPath.ItemWithPath(targetFileName).Content.Request().PutAsync<DriveItem>(fs);

                        // 全ページ分のファイルアップロードが終わった際に100％に設定する
                        progressValue = (100 * UploadedFileCount) / totalPageNum;

                        progressChanged?.Invoke(this, new ProgressChangedEventArgs(progressValue, null));
                        UploadedProgressStatus = progressValue;

                        // 処理中断の場合
                        if (shouldCancel) {
                            return false;
                        }
                    } else {
                        // 大容量ファイルアップロード
                        double largeFileUploadProg = 0;
                        double FileLength = fs.Length;
                        // Reports can still arrive after this file raises UploadedProgressStatus, so
                        // they build on the base it had when the file started.
                        int progressBase = UploadedProgressStatus;
                        var uploadSession = await requestPath.ItemWithPath(targetFileName).CreateUploadSession().Request().PostAsync();
                        // 5 × 320 KiB = 1,638,400 bytes per slice, so a 4,000,000-byte file goes
                        // up in three slices: 1,638,400, 1,638,400 and 723,200.
                        const int maxSliceSize = 320 * 1024 * 5; // 1.6MB
                        var uptask = new LargeFileUploadTask<DriveItem>(uploadSession, fs, maxSliceSize);
                        // Scales per-file progress to the batch. For file 2 of 4 at half way,
                        // largeFileUploadProg is 50, and 50/4 = 12.5 becomes 12 under
                        // Convert.ToInt32's round-half-to-even. Adding the base of 25 from file 1
                        // reports 37.
                        var progress = new Progress<long>(uploadedBytes => {
                            // progressがコールバックされてくるたびに、本来はファイル単位の進捗だがフォルダ単位用に変換する
                            if (uploadedBytes > 0) {
                                largeFileUploadProg = 100 * uploadedBytes / FileLength;
                            }
                            progressValue = Convert.ToInt32(largeFileUploadProg / totalPageNum);
                            progressChanged?.Invoke(this, new ProgressChangedEventArgs(progressValue + progressBase, null));
                            if (shouldCancel) {
                                // The session delete is started without being awaited. The
                                // callback keeps running for any later progress reports.
                                uptask.DeleteSessionAsync();
                            }
                        });
                        try {
                            // The second argument gives each slice a single attempt, with no
                            // retry.
                            var uploadResult = await uptask.UploadAsync(progress, 1);
                            if (uploadResult.UploadSucceeded) {

                                // Sets the base that the next large file's progress builds on.
                                UploadedProgressStatus = 100 * UploadedFileCount / totalPageNum;
                                progressChanged?.Invoke(this, new ProgressChangedEventArgs(UploadedProgressStatus, null));
                            } else {
                                return false;
                            }
                        }catch(ServiceException) when (shouldCancel) {
                            return false;
                        }
                    }
                }
            } catch (Exception e) {
                // Reports the message of the first inner exception when there is one, otherwise
                // the exception's own message.
                throw new ActionException((e.InnerException ?? e).Message);
            }
            return true;
        }

        /// <summary>
        /// Puts the generic upload-failed text above the specific reason on a new line.
        /// </summary>
        private string CreateErrorMessage(Exception e)
        {
            return Resource.Message_Error_UploadFail + Environment.NewLine + e.Message;
        }

        /// <summary>
        /// Only items that are files count as taken; a folder with the same name does not. The
        /// counter is inserted before the last dot, or at the end of a name without one, so if
        /// "scan.pdf" and "scan (1).pdf" both exist the result is "scan (2).pdf".
        /// </summary>
        private async Task<string> CreateTargetFileNameAsync(IDriveItemRequestBuilder requestPath, string srcFileName)
        {
            try {
                IDriveItemChildrenCollectionPage children = await requestPath.Children.Request().GetAsync();
                List<string> fileList = new List<string>();

                foreach (var file in children) {
                    if (file.File != null) {
                        fileList.Add(file.Name);
                    }
                }

                string retFileName = srcFileName;
                int extensionIndex = srcFileName.LastIndexOf('.') < 0 ? srcFileName.Length : srcFileName.LastIndexOf('.');
                for (int num = 1; fileList.Contains(retFileName); ++num) {

                    retFileName = srcFileName.Insert(extensionIndex, " (" + num.ToString() + ")");

                    // Once the counter reaches Int32.MaxValue, a timestamp suffix is used instead
                    // and the search stops.
                    if (num == Int32.MaxValue) {
                        retFileName = srcFileName.Insert(extensionIndex, DateTime.Now.ToString(" (yyyyMMddHHmmss)"));
                        break;
                    }
                }
                return retFileName;
            } catch (Exception e) {
                // Any error is written to the console and the method returns null instead of
                // throwing.
                Console.WriteLine(e.ToString());
            }
            return null;
        }

    }
}
