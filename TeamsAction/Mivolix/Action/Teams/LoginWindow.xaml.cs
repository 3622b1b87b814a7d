/*
 * Runs the OAuth authorization-code sign-in in an embedded browser. Loading the window navigates
 * to the authorize URL, and each later navigation's query is checked for a code or an error. A
 * code is exchanged at the token endpoint for tokens kept in the properties, after which Result
 * becomes true and the window closes. An error, any exception or Cancel sets DialogResult to false
 * instead.
 */
using Microsoft.Graph;
using Mivolix.DocumentCapture.Action;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Mivolix.Action.Teams
{
	/// <summary>
	/// LoginWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class LoginWindow : Window
	{
		public LoginWindow(string apiKey, string redirectUri)
		{
			InitializeComponent();
			ApiKey = apiKey;
			RedirectUri = redirectUri;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Start();
		}

		public string AccessToken { set; get; }

		public string TokenType { set; get; }

		public string RefreshToken { set; get; }

		/// <summary>
		/// Stays false unless the token exchange succeeds, so callers check this rather than
		/// DialogResult, which the success path never sets.
		/// </summary>
		public bool Result { private set; get; } = false;

		public string Code { set; get; }

		public string ApiKey { set; get; }

		public string RedirectUri { set; get; }

		/// <summary>
		/// Get the authorization URL
		/// </summary>
		/// <returns>URL</returns>
		public string BuildAuthUrl()
		{
	
			// EscapeUriString turns the spaces between scopes into %20 while leaving the query's
			// ?, & and = intact.
			string url = Uri.EscapeUriString(TeamsActionImpl.LoginUrl + "/authorize?client_id=" + this.ApiKey + "&scope=offline_access Channel.ReadBasic.All Files.ReadWrite.All Team.ReadBasic.All User.Read&response_type=code&redirect_uri=" + this.RedirectUri);
			return url;
		}

		/// <summary>
		/// Login window open
		/// </summary>
		private void Start()
		{
			Browser.Navigate(BuildAuthUrl());
		}

		/// <summary>
		/// Login success function
		/// </summary>
		private async void Browser_Navigated(object sender, NavigationEventArgs e)
		{
			try
			{
				// A navigation whose query has neither a code nor an error leaves the window open
				// for the next page.
				var segments = UrlHelper.GetQueryOptions(e.Uri);
				if (segments.ContainsKey("code"))
				{
					var code = segments["code"];
					var payload = new Dictionary<string, string> {
						{ "client_id", this.ApiKey },
						{ "redirect_uri", this.RedirectUri },
						{ "code" , code },
						{ "grant_type", "authorization_code" } };

					using (var httpClient = new HttpClient())
					using (var res = await httpClient.PostAsync(
						TeamsActionImpl.LoginUrl + "/token",
						new FormUrlEncodedContent(payload)))
					{
						var content = await res.Content.ReadAsStringAsync();
						// A non-success status throws here, and a missing token field makes
						// ToString throw below. Both end in the catch, which closes the window
						// with DialogResult false.
						res.EnsureSuccessStatusCode();

						var obj = JObject.Parse(content);
						this.AccessToken = obj["access_token"].ToString();
						this.TokenType = obj["token_type"].ToString();
						this.RefreshToken = obj["refresh_token"].ToString();
						this.Code = code;
						this.Result = true;
						Close();
						return;
					}
				}
				else if (segments.ContainsKey("error"))
				{
					this.DialogResult = false;
					Close();
					return;
				}
			}
			catch (Exception)
			{
				this.DialogResult = false;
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
