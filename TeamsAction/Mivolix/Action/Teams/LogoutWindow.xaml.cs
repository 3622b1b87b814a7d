using Microsoft.Graph;
using Mivolix.DocumentCapture.Action;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace Mivolix.Action.Teams
{
	/// <summary>
	/// LogoutWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class LogoutWindow : Window
	{
		private string RedirectURI = @"https://login.live.com/oauth20_desktop.srf";
		public LogoutWindow()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Start();
		}

		/// <summary>
		/// Get the logout URL
		/// </summary>
		/// <returns>URL</returns>
		public string BuildAuthUrl()
		{
			string url = Uri.EscapeUriString(TeamsActionImpl.LoginUrl + "/logout?post_logout_redirect_uri=" + this.RedirectURI);
			return url;
		}

		/// <summary>
		/// Logout window open
		/// </summary>
		private void Start()
		{
			Browser.Navigate(BuildAuthUrl());
		}

		/// <summary>
		/// Logout function
		/// </summary>
		private void Browser_Navigated(object sender, NavigationEventArgs e)
		{
			if (e.Uri != null && e.Uri.AbsoluteUri.StartsWith(this.RedirectURI))
			{
				Close();
			}
		}

		/// <summary>
		/// Cancel function
		/// </summary>
		private void CancelClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			Close();
		}

	}
}
