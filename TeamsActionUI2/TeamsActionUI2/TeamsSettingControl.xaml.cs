/*
 * Lets a user sign in to Teams and pick a team, a channel and a folder, writing each choice into a
 * TeamsActionImpl. Assigning a signed-in Action, or clicking login, loads the user name and joined
 * teams. A team selection then loads channels, a channel selection loads the folder tree, and a
 * tree selection stores DriveId and ItemId. The control is its own DataContext and raises
 * PropertyChanged by hand after each load. Both combo box handlers cancel and replace one shared
 * CancellationTokenSource so that loads for an older selection stop, and saved ids are restored by
 * reselecting the matching team, channel and folder.
 */
using Mivolix.DocumentCapture.Action;
using Microsoft.Graph;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using MessageBox = System.Windows.MessageBox;

namespace TeamsActionUI2
{
    /// <summary>
    /// TeamsSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TeamsSettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Every handler reads and writes this settings object. Assigning a new one through the
        /// Action property also reloads the account state.
        /// </summary>
        private TeamsActionImpl action;
        /// <summary>
        /// Raised after login, logout and the selections that write ids into the action, so the
        /// host can pick up the new settings.
        /// </summary>
        public EventHandler SettingsValueChanged;

        /// <summary>
        /// Shared by the channel and folder loads. Each combo box handler cancels it and creates a
        /// new one, so any load still holding the old token sees cancellation.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// These backing fields are public. Writing them directly bypasses the PropertyChanged that
        /// the list property setters raise.
        /// </summary>
        public ObservableCollection<TeamInfo> joinedTeamInfo = new ObservableCollection<TeamInfo>();
        public ObservableCollection<ChannelInfo> channelInfoList = new ObservableCollection<ChannelInfo>();
        public TeamInfo selectedTeamInfo;
        public ChannelInfo selectedChannelInfo;
        public ObservableCollection<FolderTreeItem> folderTreeItemList = new ObservableCollection<FolderTreeItem>();

        public TeamsSettingControl()
        {
            this.InitializeComponent();

            // A default action exists from construction, so LoggedIn and the handlers have
            // something to work on before a host assigns its own.
            this.action = new TeamsActionImpl();
            // Binding against the control itself lets the XAML use LoggedIn, AnnounceText and the
            // lists by name.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TeamsActionImpl Action
        {
            get { return this.action; }
            set
            {
                action = value;

                // Only an action that is already signed in triggers the refresh and the loads.
                // Otherwise the bound values keep whatever they showed before.
                if (LoggedIn)
                {
                    try
                    {
                       // The refresh runs on a pool thread and Wait blocks the setter until it
                       // completes, so the loaders below start with a refreshed client.
                       System.Threading.Tasks.Task.Run(async () => await action.RefreshClientAsync()).Wait();
                       // Both loaders are async void. They return at their first await, and they
                       // report their own errors instead of reaching the catch below.
                       GetUsernameAsync();
                       GetJoinedTeamsAsync();
                    }
                    catch
                    {
                        // Only a refresh failure lands here. The settings are reset, and both
                        // dependent properties are re-raised so the view re-reads them.
                        action.ResetSettings();
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AnnounceText)));

                    }
                }
            }
        }

        public string AnnounceText
        {
            get
            {
                // The result is empty unless signed in with a known name; for example, LoggedIn
                // true with UserName empty still gives "". Anything that changes LoggedIn or
                // UserName must raise AnnounceText too.
                if (LoggedIn)
                {
                    if (!string.IsNullOrEmpty(UserName))
                    {
                        return TeamsAction.Properties.Resource.Label_Account + UserName;
                    }
                    return "";
                }
                return "";
            }
        }

        /// <summary>
        /// Has no change notification, so every caller that sets it raises UserName itself.
        /// </summary>
        public string UserName { get; set; }

        public bool LoggedIn
        {
            get
            {
                // A null action counts as signed out.
                return action?.IsLoggedIn ?? false;
            }
        }

        public ObservableCollection<TeamInfo> JoinedTeamInfoList
        {
            get { return joinedTeamInfo; }
            set
            {
                // Swapping the collection notifies the bound control of the new instance. Clear on
                // the current collection relies on ObservableCollection's own notification
                // instead.
                joinedTeamInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(JoinedTeamInfoList)));
            }
        }

        public ObservableCollection<ChannelInfo> ChannelInfoList
        {
            get { return channelInfoList; }
            set
            {
                channelInfoList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChannelInfoList)));
            }
        }

        public TeamInfo SelectedTeamInfo
        {
            get { return selectedTeamInfo; }
            set
            {
                // Selections are dropped while no action exists. The setter raises nothing, so
                // code that sets it must raise SelectedTeamInfo itself, as GetJoinedTeamsAsync
                // does.
                if (action != null)
                {
                    selectedTeamInfo = value;
                }
            }
        }

        public ChannelInfo SelectedChannelInfo
        {
            get { return selectedChannelInfo; }
            set
            {
                // Same rule as SelectedTeamInfo: ignored without an action, and no notification is
                // raised.
                if (action != null)
                {
                    selectedChannelInfo = value;
                }
            }
        }

        public ObservableCollection<FolderTreeItem> FolderTreeItemList
        {
            get { return folderTreeItemList; }
            set
            {
                folderTreeItemList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTreeItemList)));
            }
        }

        /// <summary>
        /// One folder node shown in the TreeView. When the node is selected, its DriveId and ItemId
        /// are copied into the action, and Children holds only subfolders.
        /// </summary>
        public class FolderTreeItem
        {
            public string Name { get; set; }
            public string DriveId { get; set; }
            public string ItemId { get; set; }

            public ObservableCollection<FolderTreeItem> Children { get; set; }
        }

        private async void GetUsernameAsync()
        {
            try
            {
                // On success both UserName and AnnounceText are raised, because the label text is
                // built from the name.
                this.UserName = await action.GetUserEmailAddressAsync();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnounceText"));
            }
            catch (Exception ex)
            {
                // On failure only UserName is raised, so AnnounceText keeps whatever it showed
                // before.
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Document Capture Pro", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
                return;
            }
        }

        private async void GetJoinedTeamsAsync()
        {
            try
            {
                // Assigning the list through the property already raises its notification before
                // the saved team is looked up.
                JoinedTeamInfoList = await action.GetJoinedTeamsAsync();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("JoinedTeamInfoList"));
                // The Any check keeps a GroupId that no joined team matches from turning the
                // selection into null via FirstOrDefault.
                if (!string.IsNullOrEmpty(action.GroupId) && JoinedTeamInfoList.Any(item => item.Id == action.GroupId))
                {
                    SelectedTeamInfo = JoinedTeamInfoList.FirstOrDefault(item => item.Id == action.GroupId);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedTeamInfo)));
                }
            }
            catch (Exception ex)
            {
                // After an error, AnnounceText and the list are re-raised so the view shows their
                // current values.
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Document Capture Pro", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnounceText"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(JoinedTeamInfoList)));
                return;
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // If login or either load throws, the catch resets the action's settings and shows
                // the message.
                action?.Login();
                this.UserName = await action?.GetUserEmailAddressAsync();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoggedIn"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnounceText"));
                // Unlike GetJoinedTeamsAsync, this path does not reselect a saved GroupId.
                JoinedTeamInfoList = await action?.GetJoinedTeamsAsync();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("JoinedTeamInfoList"));
            }
            catch (Exception ex)
            {
                action?.ResetSettings();
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Document Capture Pro", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // Raised whether login succeeded or failed, so the host sees the resulting state
            // either way.
            SettingsValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Settings are cleared before logging out, so the action no longer holds the old team,
            // channel and folder ids.
            action?.ResetSettings();
            action?.Logout();

            // AnnounceText reads empty afterwards either way, since an empty UserName also yields
            // "".
            UserName = string.Empty;
            if (JoinedTeamInfoList != null)
            {
                // The lists are emptied in place rather than replaced, so the bound controls keep
                // the same collection instances.
                JoinedTeamInfoList.Clear();
            }

            if (ChannelInfoList != null)
            {
                ChannelInfoList.Clear();
            }

            if (FolderTreeItemList != null)
            {
                FolderTreeItemList.Clear();
            }

            // Every dependent property is raised so each bound control re-reads the signed-out
            // state.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoggedIn"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnounceText"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("JoinedTeamInfoList"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ChannelInfoList"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FolderTreeItemList"));
            SettingsValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private async void TeamCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Cancel before replacing, so the token already handed to an older channel or
                // folder load is cancelled, while this load gets a fresh one.
                cancellationTokenSource.Cancel();
                cancellationTokenSource = new CancellationTokenSource();

                if (ChannelInfoList != null)
                {
                    // Channels and folders from the previous team are cleared before anything is
                    // loaded for the new one.
                    ChannelInfoList.Clear();
                }

                if (FolderTreeItemList != null)
                {
                    FolderTreeItemList.Clear();
                }

                if (SelectedTeamInfo != null)
                {
                    // GroupId is stored and announced before the channel fetch, so the host has
                    // the team even if that fetch fails.
                    action.GroupId = SelectedTeamInfo.Id;
                    SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                    ChannelInfoList = await action.GetChannelsAsync(cancellationTokenSource.Token, SelectedTeamInfo);

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChannelInfoList)));
                }

                // A saved ChannelId is reselected only if it exists in this team. For example,
                // with saved id "c2" and channels "c1" and "c2", "c2" is selected; if it were
                // absent, all three ids would be cleared as belonging to another team.
                if (ChannelInfoList?.Count > 0 && !string.IsNullOrEmpty(action.ChannelId))
                {
                    var channelInfo = ChannelInfoList.FirstOrDefault(item => item.Id == action.ChannelId);
                    if (channelInfo != null)
                    {
                        SelectedChannelInfo = channelInfo;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedChannelInfo)));
                    }
                    else
                    {
                        action.ChannelId = string.Empty;
                        action.DriveId = string.Empty;
                        action.ItemId = string.Empty;
                    }

                }
                else
                {
                    // Returning here skips the final FolderTreeItemList notification. The list was
                    // already cleared in place above.
                    return;
                }

            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                // Any other failure clears the channel and folder ids, since they can no longer be
                // checked against this team.
                action.ChannelId = string.Empty;
                action.DriveId = string.Empty;
                action.ItemId = string.Empty;
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Document Capture Pro", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTreeItemList)));
        }
        private async void ChannelCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)

        {
            try
            {
                // Same cancel-then-replace step as the team handler, so a folder load for the
                // previous channel stops.
                cancellationTokenSource.Cancel();
                cancellationTokenSource = new CancellationTokenSource();

                if (SelectedChannelInfo != null)
                {
                    // The channel id is stored and announced before the tree is rebuilt, which
                    // keeps it even if the folder load fails.
                    action.ChannelId = SelectedChannelInfo.Id;
                    SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                }

                if (FolderTreeItemList != null)
                {
                    FolderTreeItemList.Clear();
                }

                if (SelectedTeamInfo != null && SelectedChannelInfo != null)
                {
                    // This rebuilds FolderTreeItemList and raises its notification, unless the
                    // load was cancelled.
                    await UpdateFolderTreeViewAsync();
                    // A folder is only restored while the control is visible. Otherwise
                    // TeamsUserControl_IsVisibleChanged repeats the load and the selection once it
                    // becomes visible.
                    if (FolderTreeItemList?.Count > 0 && TeamsUserControl.IsVisible && !string.IsNullOrEmpty(action.ItemId))
                    {
                        // The fallback searches below the roots when the saved folder is not a
                        // root node. For example, if the saved ItemId belongs to a grandchild,
                        // FirstOrDefault on the single root gives null, and GetSelectedItem finds
                        // it two levels down.
                        var child = FolderTreeItemList.FirstOrDefault(item => item.ItemId == action.ItemId)
                            ?? GetSelectedItem(FolderTreeItemList);

                        if (child != null)
                        {
                            ExpandTreeViewWithSelectedFolder(child);
                            return;
                        }
                        else
                        {
                            // The saved folder is not in this channel's tree, so its drive and
                            // item ids are dropped.
                            action.DriveId = string.Empty;
                            action.ItemId = string.Empty;
                        }
                    }

                    if (FolderTreeItemList?.Count > 0 && TeamsUserControl.IsVisible)
                    {
                        if (FolderTreeView.SelectedItem == null)
                        {
                            // With no saved folder, the root container is selected. That fires
                            // TreeView_SelectedItemChanged, which writes the root's ids into the
                            // action and raises SettingsValueChanged.
                            var itemContainer = GetTreeViewItem(FolderTreeView, FolderTreeItemList.First());
                            if (itemContainer != null)
                            {
                                itemContainer.IsSelected = true;
                            }
                        }

                    }
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                // The channel id is kept, but the folder ids are cleared because the tree could
                // not be loaded for them.
                action.DriveId = string.Empty;
                action.ItemId = string.Empty;
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Document Capture Pro", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTreeItemList)));
        }


        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null selection, as when the tree is cleared, leaves the action's saved ids
            // untouched.
            var selectedItem = (FolderTreeItem)FolderTreeView.SelectedItem;
            if (selectedItem != null)
            {
                action.ItemId = selectedItem.ItemId;
                action.DriveId = selectedItem.DriveId;
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private async void TeamsUserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This also fires when the control becomes hidden, but the IsVisible check makes that
            // case do nothing.
            if (TeamsUserControl.IsVisible && SelectedTeamInfo != null && SelectedChannelInfo != null)
            {
                await UpdateFolderTreeViewAsync();
                // A saved folder is restored only while nothing is selected yet. If the ItemId is
                // not found, this falls through to selecting the root, which overwrites the saved
                // ids.
                if (!string.IsNullOrEmpty(action.ItemId) && FolderTreeView.SelectedItem == null)
                {
                    var child = FolderTreeItemList.FirstOrDefault(item => item.ItemId == action.ItemId)
                        ?? GetSelectedItem(FolderTreeItemList);
                    if (child != null)
                    {
                        ExpandTreeViewWithSelectedFolder(child);
                        return;
                    }
                }

                if (FolderTreeItemList?.Count > 0 && FolderTreeView.SelectedItem == null)
                {
                    var itemContainer = GetTreeViewItem(FolderTreeView, FolderTreeItemList.First());
                    if (itemContainer != null)
                    {
                        itemContainer.IsSelected = true;
                    }

                }
            }
        }

        /// <summary>
        /// Fetches the channel's root files folder and builds the full subfolder tree below it. It
        /// publishes the result only if no newer selection cancelled the load. Network errors get a
        /// fixed message, other errors show their own text, and cancellation is silent. The list
        /// notification is raised in every case.
        /// </summary>
        private async Task UpdateFolderTreeViewAsync()
        {
            // The source of this load; a later selection change cancels it and replaces the field.
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            try
            {
                if (SelectedTeamInfo != null && SelectedChannelInfo != null)
                {
                    var rootInfo = await action?.GetFilesFolderAsync(cancellationTokenSource.Token, SelectedTeamInfo, SelectedChannelInfo);
                    ObservableCollection<FolderTreeItem> folderTreeItems = new ObservableCollection<FolderTreeItem>();

                    if (rootInfo?.Id != null && SelectedTeamInfo != null)
                    {
                        // The whole tree is gathered before it is assigned, so the view gets it in
                        // one step. A subtree load that is cancelled returns the folders found so
                        // far rather than throwing.
                        folderTreeItems = new ObservableCollection<FolderTreeItem>
                        {

                            new FolderTreeItem
                            {
                                Name = rootInfo.DisplayName,
                                DriveId= rootInfo.DriveId,
                                ItemId= rootInfo.Id,
                                Children = await GetChildrenRecursivelyAsync(rootInfo.DriveId, rootInfo.Id)
                            }
                        };
                    }
                    else
                    {
                        // A root without an Id is reported as a folder that could not be read,
                        // asking the user to check that it was created.
                        string msg = string.Format(TeamsAction.Properties.Resource.Message_CheckCreate, TeamsAction.Properties.Resource.String_Folder);
                        throw new Exception(TeamsAction.Properties.Resource.Message_Error_CannotGetInfo + "\n" +
                           msg);
                    }

                    // Checking the token captured at the start drops a tree that was built for a
                    // channel the user has since moved away from.
                    if (SelectedChannelInfo != null && !cancellationToken.IsCancellationRequested)
                    {
                        FolderTreeItemList = folderTreeItems;
                    }
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (HttpRequestException)
            {
                // Only an HttpRequestException thrown directly gets this message. Network errors
                // from GetChildrenRecursivelyAsync arrive as plain Exceptions and are shown by the
                // next catch.
                string msg = TeamsAction.Properties.Resource.Message_Error_CannotGetInfo + "\n" +
                          TeamsAction.Properties.Resource.Message_CheckNetwork;
                MessageBox.Show(Window.GetWindow(this), msg, "Document Capture Pro", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Document Capture Pro", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTreeItemList)));
        }

        /// <summary>
        /// Depth-first walk that lists a folder's children, keeps only items whose Folder facet is
        /// set, and recurses into each of them. Every node therefore carries the same driveId, and
        /// files never appear. Siblings are fetched one after another, because each awaits its own
        /// subtree first.
        /// </summary>
        public async Task<ObservableCollection<FolderTreeItem>> GetChildrenRecursivelyAsync(string driveId, string parentId)
        {
            ObservableCollection<FolderTreeItem> treeViewData = new ObservableCollection<FolderTreeItem>();
            try
            {
                var children = await action?.GetChildrenAsync(cancellationTokenSource.Token, driveId, parentId);
                if (children != null)
                {
                    foreach (DriveItem item in children)
                    {
                        if (item.Folder != null)
                        {
                            treeViewData.Add(new FolderTreeItem
                            {
                                Name = item.Name,
                                DriveId = driveId,
                                ItemId = item.Id,
                                Children = await GetChildrenRecursivelyAsync(driveId, item.Id)
                            });
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Do not anything after cancel.
            }
            catch (Exception ex)
            {
                // Wrapped errors are unwrapped: an inner HttpRequestException becomes the network
                // message, and any other inner exception is rethrown. An error with no inner
                // exception becomes the folder-not-created message with a hint to sign in again.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException is HttpRequestException)
                    {
                        throw new Exception(TeamsAction.Properties.Resource.Message_Error_CannotGetInfo + "\n" +
                          TeamsAction.Properties.Resource.Message_CheckNetwork);
                    }
                    throw ex.InnerException;
                }
                string msg = string.Format(TeamsAction.Properties.Resource.Message_CheckCreate, TeamsAction.Properties.Resource.String_Folder);
                throw new Exception(TeamsAction.Properties.Resource.Message_Error_CannotGetInfo +
                    msg + "\n" +
                    TeamsAction.Properties.Resource.Message_ReSignin);
            }

            return treeViewData;
        }

        public void ExpandTreeViewWithSelectedFolder(FolderTreeItem item)
        {
            try
            {
                // GetTreeViewItem expands the ancestors on the way down. Selecting the container
                // then fires TreeView_SelectedItemChanged, which stores the node's ids.
                var treeViewItem = GetTreeViewItem(FolderTreeView, item);
                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = true;
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Searches depth-first for the node whose ItemId equals action.ItemId, checking a node's
        /// children before descending into them. The roots themselves are never compared, so
        /// callers test them first. For example, with root A whose children are B and C, and C
        /// holding D, a search for D finds it while scanning C's children.
        /// </summary>
        public FolderTreeItem GetSelectedItem(System.Collections.Generic.IEnumerable<FolderTreeItem> parentItem)
        {
            FolderTreeItem selectedItem = null;
            foreach (FolderTreeItem item in parentItem)
            {
                try
                {
                    // A node with null Children makes FirstOrDefault throw, and the catch then
                    // skips to the next sibling.
                    selectedItem = item.Children.FirstOrDefault(child => child.ItemId == action.ItemId);

                    if (selectedItem != null)
                    {
                        return selectedItem;
                    }

                    selectedItem = GetSelectedItem(item.Children);
                    if (selectedItem != null)
                    {
                        return selectedItem;
                    }
                }
                catch
                {
                    continue;
                }

            }

            return null;
        }

        private TreeViewItem GetTreeViewItem(ItemsControl container, object item)
        {
            if (container != null)
            {
                // The match uses reference equality on DataContext, so the item must be the very
                // object stored in FolderTreeItemList.
                if (container.DataContext == item)
                {
                    return container as TreeViewItem;
                }

                // Expanding the selected item is necessary for generating the visual tree.
                if ((container is TreeViewItem && !((TreeViewItem)container).IsExpanded))
                {
                    container.SetValue(TreeViewItem.IsExpandedProperty, true);
                }

                // Try to generate the visual tree here.
                container.ApplyTemplate();
                ItemsPresenter itemsPresenter = (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    // The Tree template has not named the ItemsPresenter, 
                    // so walk the descendents and find the child.
                    itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    if (itemsPresenter == null)
                    {
                        container.UpdateLayout();

                        itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    }
                }

                // Child 0 of the ItemsPresenter is the panel that hosts the item containers.
                Panel itemsHostPanel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);

                var items = itemsHostPanel.Children;

                MyVirtualizingStackPanel virtualizingPanel = itemsHostPanel as MyVirtualizingStackPanel;

                // Each child container is searched recursively. With a MyVirtualizingStackPanel,
                // index i is brought into view first so that its container exists before
                // ContainerFromIndex is called.
                for (int i = 0, count = container.Items.Count; i < count; i++)
                {
                    TreeViewItem subContainer;
                    if (virtualizingPanel != null)
                    {
                        virtualizingPanel.BringIntoView(i);

                        subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);
                    }
                    else
                    {
                        subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);

                        subContainer.BringIntoView();
                    }

                    if (subContainer != null)
                    {
                        TreeViewItem resultContainer = GetTreeViewItem(subContainer, item);
                        if (resultContainer != null)
                        {
                            return resultContainer;
                        }
                        else
                        {
                            // A searched branch that did not hold the item is collapsed again,
                            // leaving only the path to the match expanded.
                            subContainer.IsExpanded = false;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the visual tree that tests each child before its descendants and
        /// returns the first element of type T, or null if none is found.
        /// </summary>
        private T FindVisualChild<T>(Visual visual) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    T correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }

                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Get the virtualizing panel and provide it with the index of the item that needs to be visible.
    /// </summary>
    public class MyVirtualizingStackPanel : VirtualizingStackPanel
    {
        /// <summary>
        /// Publically expose BringIndexIntoView.
        /// </summary>
        public void BringIntoView(int index)
        {
            // Forwards to the protected base method so GetTreeViewItem can realise the container
            // at an index before asking the generator for it.
            this.BringIndexIntoView(index);
        }
    }

}
