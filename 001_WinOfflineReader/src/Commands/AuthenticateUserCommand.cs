/*
 * Logs a user in against a remote service and builds the account record that is later saved.
 * execute builds the login address and parameters, attaches a resultHandler overload to the shared
 * RESTService completion event and posts. The matching handler detaches itself, checks the status
 * and fills the shared data table. It then signals completion directly, or first fetches user
 * details through UserInfoCommand for social logins. Scholar institutional common users instead go
 * through an institution lookup, entitlement and bookshelf syncs and an all-books load before
 * completion is signalled. addData reads that table, so it must run after a successful handler has
 * filled it.
 */
using System;
using System.Collections;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Text;
using System.Windows.Interop;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
	class AuthenticateUserCommand : AbstractCommand
	{
		private SQLiteConnection dbconn;
		private SQLiteCommand command;

		public string username;
		public string password;
		public string siteUrl;
		public string userType;
		public string site_id;
		public string publisherName;
		public string publisherID = "0";
		public string userId;
		public string siteLogoUrl;
		public string coverType = "";
		public bool IsremoteLogin;

		public string token = "";
		public string refreshtoken = "";

		private SiteConfigurationCommand siteConfigCommand;

		private Hashtable data;

		public AuthenticateUserCommand()
		{
			// Builds a connection to content.db in the application folder under the user's
			// Personal folder, SQLite format 3; the constructor only creates the object and never
			// opens it.
			this.dbconn = new SQLiteConnection("Data Source=" + Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\" + "content.db; Version=3;");
		}

		public override void execute()
		{
			// Only NORMAL accounts do anything; any other userType returns without posting and
			// without signalling completion or error.
			if (userType == Enum.AccountType.NORMAL.Value)
			{
				StringBuilder sb = new StringBuilder();
				if(OfflineModel.Instance.customLogin) 
					sb.Append(OfflineModel.Instance.pub_SiteCustomURL);
				else
				{
					// Ensures one trailing separator before the path is appended, so a siteUrl
					// ending in "reader" becomes "reader/webcall/login". An empty siteUrl would
					// throw here. The custom-login branch uses pub_SiteCustomURL as it stands,
					// with nothing appended.
					if (siteUrl[siteUrl.Length - 1].ToString() != "/" && siteUrl[siteUrl.Length - 1].ToString() != "\\")
						siteUrl += "/";

					sb.Append(siteUrl).Append("webcall/").Append("login");
				}
				string[] parameters;

				if (OfflineModel.Instance.Scholar)
				{
					// Scholar parameters, in positional order: username, password as typed, tenant
					// id, and the remote-login flag as "True" or "False".
					parameters = new string[] {username, password, OfflineModel.Instance.TenantId,IsremoteLogin.ToString()};
					// The compiler picks the resultHandler overload that matches each event's
					// delegate type; the Scholar path attaches to both this event and
					// AuthCompletedEvent below.
					RESTService.Instance.AuthCompletedEventScholar += resultHandler;
				}
				else
				{
					// Non-Scholar parameters, in positional order: locale, the reader's physical
					// key, "1", the app version, username, and the password encrypted with
					// AESEncryption.
					parameters = new string[] {"en_IN", ReaderViewModel.Instance.physicalKey, "1",
					Constants.version, username, AESEncryption.Instance.Encrypt(password, "AES_KEY_PLACEHOLDER")};
                }
				Console.WriteLine(sb.ToString() + " // " + APIsConstants.APIsLoginParaName + " // " + parameters);
				// Attached before the post so the handler is already in place when the reply is
				// raised.
				RESTService.Instance.AuthCompletedEvent += resultHandler;
				RESTService.Instance.HttpPost(sb.ToString(), APIsConstants.APIsLoginParaName, parameters);
			}
		}

		public void resultHandler(AuthResponseJParser response)
		{
			// Detaching first stops the singleton event from calling this command again on a later
			// login.
			RESTService.Instance.AuthCompletedEvent -= resultHandler;

			if (response != null)
			{

				if (response.S == "1")
				{
					// Stays 0 on this path, so the record always stores institution id 0 as a
					// long.
					long institutionId = 0;

					data = new Hashtable();

					this.userId = response.Data.ID;

					// An empty user id aborts only when the branding is AHA_EU and Login is set;
					// in every other case an empty id is stored as it is.
					if (OfflineModel.Instance.publisher_branding == Resources.AHA_EU && OfflineModel.Instance.Login)
					{
						if (userId == "" || userId == null)
						{
							notifyError("Please try again later...");
							return;
						}
					}
					Console.WriteLine("*** " + string.IsNullOrEmpty(response.Data.InstitutionId));

					// Rounds the server time to a whole number, so "1700.6" is stored as "1700".
					response.TimeStamp = Math.Round(Convert.ToDouble(response.TimeStamp)).ToString();
					
					data.Add("userId", userId);
					data.Add("site_id", site_id);
					data.Add("publisherID", publisherID);
					// The password is never kept in the account record; an empty string is stored
					// in its place.
					data.Add("password", "");
					data.Add("userType", userType);
					data.Add("siteUrl", siteUrl);
					data.Add("siteLogoUrl", siteLogoUrl);
					data.Add("publisherName", publisherName);

					data.Add("institutionId", institutionId);
					data.Add("last_sync_time", response.TimeStamp);
                    // A normal login completes at once with the typed username. A social login
                    // waits for UserInfoCommand, whose reply supplies the username and names in
                    // cmd_CompleteEvent.
                    if (!OfflineModel.Instance.socialLogin)
					{
						data.Add("username", username);
						notifyComplete(this, RoutedEventArgs);
					}
					else
                    {

						UserInfoCommand command = new UserInfoCommand();
						command.UID = userId;
						command.CompleteEvent += cmd_CompleteEvent;
						command.ErrorEvent += notifyError;
						command.execute();
					}
				}
				else
				{
					notifyError(response.E);
					File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "response error 1" +  response.E.ToString() + " DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")});
				}

				// Runs for both success and failure replies. Any fraction is cut off before the
				// value is parsed as Int64, so "1700.25" becomes 1700 and is passed to
				// systemTimeUpdate.
				if (!OfflineModel.Instance.lastServerTime && response.TimeStamp != null)
				{
					var strArr = response.TimeStamp.Split('.');
					string strarr = "";
					if (strArr.Length > 1)
					{
						strarr = strArr[0];
					}
					else
					{
						strarr = response.TimeStamp;
					}
					DateCheckOnline.Instance.systemTimeUpdate(Convert.ToInt64(strarr));
				}
			}
			else
			{
				notifyError(Resources.Error + ".....");
				File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "response error 1" + Resources.Error + "..... DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
			}
		}


		/// <summary>
		/// Handles replies raised through AuthCompletedEvent_AHAEU. Site, logo and publisher values
		/// come from OfflineModel rather than from the command's fields. The sync time is fixed at
		/// "0", and the system clock is not updated.
		/// </summary>
		public void resultHandler(AuthResponse_AHAEUJParser response)
		{
			RESTService.Instance.AuthCompletedEvent_AHAEU -= resultHandler;

			if (response != null)
			{

				if (response.STATUS == "Success")
				{

					data = new Hashtable();

					this.userId = response.USERID;	

					// Here an empty user id always aborts, whatever the branding.
					if (userId == "" || userId == null)
					{
						notifyError("Please try again later...");
						return;
					}

					Console.WriteLine("*** " + string.IsNullOrEmpty(response.USERID));

					data.Add("userId", userId);
					data.Add("site_id", OfflineModel.Instance.pub_SiteId);
					data.Add("publisherID", "");
					data.Add("password", "");
					data.Add("userType", "normal");
					data.Add("siteUrl", OfflineModel.Instance.pub_SiteURL);
					data.Add("siteLogoUrl", OfflineModel.Instance.pub_LogoURL);
					data.Add("publisherName", OfflineModel.Instance.publisher_branding);

					data.Add("institutionId", OfflineModel.Instance.pub_SiteId);
					data.Add("last_sync_time", "0");

					if (!OfflineModel.Instance.socialLogin)
					{
						data.Add("username", username);
						notifyComplete(this, RoutedEventArgs);
					}
					else
					{

						UserInfoCommand command = new UserInfoCommand();
						command.UID = userId;
						command.CompleteEvent += cmd_CompleteEvent;
						command.ErrorEvent += notifyError;
						command.execute();
					}
				}
				else
				{
					notifyError(response.MESSAGE);
					File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "response error 1" + response.MESSAGE.ToString() + " DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
				}

			}
			else
			{
				notifyError(Resources.Error + ".....");
				File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "response error 1" + Resources.Error + "..... DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
			}
		}

		/// <summary>
		/// Handles Scholar replies, where STATUS "200" means success. The token is decoded into
		/// Scholar_Token_Parser to derive the account type, business model, classroom flag and
		/// entitlement item type. The token and refresh token are stored on OfflineModel and in the
		/// record.
		/// </summary>
		public void resultHandler(AuthResponse_ScholarJParser response)
		{
			RESTService.Instance.AuthCompletedEventScholar -= resultHandler;

			if (response != null)
			{

				if (response.STATUS == "200")
				{

					// Decoding happens before anything else is stored, so a token that cannot be
					// parsed throws before data is created.
					string typeofAccount = Enum.AccountType.ScholarAccounttype(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(response.Data.TOKEN)));

					data = new Hashtable();

					this.userId = response.Data.UserData.ID;

					if (userId == "" || userId == null)
					{
						notifyError("Please try again later...");
						return;
					}


					Console.WriteLine("*** " + string.IsNullOrEmpty(response.Data.UserData.ID));

					data.Add("userId", userId);
					data.Add("site_id", OfflineModel.Instance.pub_SiteId);
					data.Add("publisherID", "");
					data.Add("password", "");
					data.Add("userType", typeofAccount);
					data.Add("siteUrl", OfflineModel.Instance.pub_SiteURL);
					data.Add("siteLogoUrl", OfflineModel.Instance.pub_LogoURL);
					data.Add("publisherName", OfflineModel.Instance.publisher_branding);

					data.Add("institutionId", OfflineModel.Instance.pub_SiteId);
					if (OfflineModel.Instance.Scholar)
					{
						// The last login time is stored with its dashes and colons removed.
						data.Add("last_sync_time", response.Data.UserData.LoginAt.Replace("-", "").Replace(":", "")); //Takes LastLogin Time
					}
					else
					{
						data.Add("last_sync_time", "0");
					}

					data.Add("token", response.Data.TOKEN);

					OfflineModel.Instance.Token = response.Data.TOKEN.ToString();

					OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

					Enum.AccountType.ScholarBussinessmodel(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));

					OfflineModel.Instance.IsClassRoom = Enum.AccountType.IsClassroomModel(OfflineModel.Instance.ParsedToken);
					data.Add("refreshtoken", response.Data.REFRESHTOKEN);
					OfflineModel.Instance.RefreshToken = response.Data.REFRESHTOKEN.ToString();

					Scholar_Token_Parser scholarinfo = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
					EntitlementModel.Instance.itemType = Enum.AccountType.ScholarAccounttype(scholarinfo);
					// Institutional common users get entitlement user id "0" and an institution
					// lookup that includes settings, contact and user data. Completion for them
					// comes from the end of the resulthandler chain, not from this method.
					if (OfflineModel.Instance.IsInstCommonUser)
					{ 
						EntitlementModel.Instance.UserID = "0";
						StringBuilder sb = new StringBuilder();
						sb.Append(OfflineModel.Instance.pub_SiteURL);
						sb.Append("/account/v1/institutions/");
						sb.Append(scholarinfo.InstitutionId);
						sb.Append("?settingsData=true&contactData=true&userData=true");

						RESTService.Instance.GetInstdataCompletedEventScholar += resulthandler;
						RESTService.Instance.GetInstituiondata(sb.ToString());

						OfflineModel.Instance.Token = response.Data.TOKEN.ToString();
						OfflineModel.Instance.RefreshToken = response.Data.REFRESHTOKEN.ToString();

						OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

						Enum.AccountType.ScholarBussinessmodel(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));

					}

					// The business model is applied again from the same decoded token, after any
					// common-user branch.
					Enum.AccountType.ScholarBussinessmodel(scholarinfo);

					if (!OfflineModel.Instance.socialLogin)
					{
						// The username is the server's first name; the null-conditional access
						// stores null if the reply lacks user data.
						data.Add("username", response.Data?.UserData?.Firstname);
						if (!OfflineModel.Instance.IsInstCommonUser)
							notifyComplete(this, RoutedEventArgs);
					}
					else
					{

						UserInfoCommand command = new UserInfoCommand();
						command.UID = userId;
						command.CompleteEvent += cmd_CompleteEvent;
						command.ErrorEvent += notifyError;
						command.execute();
					}
				}
				else
				{
					notifyError(response.Error.ToString());
					File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "response error 1" + response.Error.ToString() + " DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
				}

			}
			else
			{
				notifyError(Resources.Error + ".....");
				File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "response error 1" + Resources.Error + "..... DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
			}
		}
		/// <summary>
		/// Continues the common-user path. It copies the institution's id, name and tenant id into
		/// EntitlementModel and OfflineModel, then starts the entitlement bookshelf sync. The
		/// tenant id must be numeric, because Convert.ToInt64 throws otherwise.
		/// </summary>
		private void resulthandler(Scholar_Institution_Data results)
		{
			RESTService.Instance.GetInstdataCompletedEventScholar -= resulthandler;
			EntitlementModel.Instance.portalEndPoint = OfflineModel.Instance.pub_SiteURL;
			EntitlementModel.Instance.InstitutionID = results.data.institution.ID;
			OfflineModel.Instance.currentSiteID = results.data.institution.TenantId;
			EntitlementModel.Instance.userName = results.data.institution.Name;
			EntitlementModel.Instance.SiteID = results.data.institution.TenantId;
			EntitlementModel.Instance.LmSiteID = Convert.ToInt64(results.data.institution.TenantId);

			EntitleSyncBookshelfCommand command = new EntitleSyncBookshelfCommand();
			command.CompleteEvent += EntitleSyncBookshelf_CompleteEvent;
			command.execute();
		}

		private void EntitleSyncBookshelf_CompleteEvent(object sender, EventArgs e)
		{
			// UI changes are marshalled to the dispatcher thread. The main window must be the
			// Offline view, or the cast yields null and the property access throws.
			System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				(System.Windows.Application.Current.MainWindow as WinOfflineReader.View.Offline).progressRing.IsActive = true;
			}));
			SyncBookshelfCommand command = new SyncBookshelfCommand();
			command.userType = EntitlementModel.Instance.itemType;
			command.uid = EntitlementModel.Instance.UserID;
			command.siteID = EntitlementModel.Instance.LmSiteID;
			command.firstlogin = true;
			OfflineModel.Instance.currentSiteID = OfflineModel.Instance.currentSiteID;
			command.siteUrl = OfflineModel.Instance.pub_SiteURL;
			command.userID = EntitlementModel.Instance.UserID;

			// Elibrary institutional accounts skip the bookshelf sync and go straight to loading
			// book details. They then hide the shelf preloader and enable the bookshelf view.
			if(OfflineModel.Instance.Elibrary && EntitlementModel.Instance.itemType == Enum.AccountType.INSTITUTIONAL.Value)
			{
				syncBookDetails_CompleteEvent(this, null);
				System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					(System.Windows.Application.Current.MainWindow as WinOfflineReader.View.Offline).BookshelfPreoaderText.Visibility = System.Windows.Visibility.Collapsed;
					(System.Windows.Application.Current.MainWindow as WinOfflineReader.View.Offline).BookshelfProgressRing.IsActive = false;
					(System.Windows.Application.Current.MainWindow as WinOfflineReader.View.Offline).bsView.IsEnabled = true;
				}));
			}
			else
			{
				command.CompleteEvent += syncBookDetails_CompleteEvent;
				command.execute();
			}
		}

		/// <summary>
		/// Resets the shelf to all books with no sort key and booksTo set to 20 before the book
		/// details load, whose completion ends the chain.
		/// </summary>
		private void syncBookDetails_CompleteEvent(object sender, EventArgs e)
		{
			SyncBookshelfCommand command = sender as SyncBookshelfCommand;
			OfflineModel.Instance.sortKey = "";
			BooksDetailsCommand booksDetailsCommand = new BooksDetailsCommand();
			OfflineModel.Instance.ShelvesEvent = Enum.ShelvesEvent.ALLBOOKS.Value;
			OfflineModel.Instance.booksTo = 20;
			booksDetailsCommand.action = Enum.ShelvesEvent.ALLBOOKS.Value;
			booksDetailsCommand.CompleteEvent += bookshelf_CompleteEvent;
			booksDetailsCommand.ErrorEvent += bookshelf_ErrorEvent;
			booksDetailsCommand.execute();
		}

		private void bookshelf_CompleteEvent(object sender, EventArgs e)
		{

			// UI refresh failures are swallowed so that completion is still signalled.
			try
			{
				(System.Windows.Application.Current.MainWindow as WinOfflineReader.View.Offline).bsView.bsshelbookview.BsBooksView.ListRefresh();
				View.BSToolBar.Instance.SearchTextBox.Text = "";
				(System.Windows.Application.Current.MainWindow as WinOfflineReader.View.Offline).bsView.bsshelbookview.BsBooksView.UpdateLayout();
			}
			catch
			{
			}
			notifyComplete(this, RoutedEventArgs);
		}

		/// <summary>
		/// Errors from the book details load are ignored, so on that path the command signals
		/// neither completion nor error.
		/// </summary>
		private void bookshelf_ErrorEvent(string msg)
		{

		}

		private void cmd_CompleteEvent(object sender, EventArgs e)
		{
			// The username check keeps Hashtable.Add from throwing on a duplicate key if this runs
			// again. The first entry of the user-info reply supplies the username, first name and
			// last name.
			if (!data.ContainsKey("username") && sender != null)
			{
				UserInfoResponseJParser uirp = (UserInfoResponseJParser)sender;

				if (uirp.S == "1")
				{
					data.Add("username", uirp.Data[0].uname);
					data.Add("firstname", uirp.Data[0].firstName);
					data.Add("lastname", uirp.Data[0].lastName);
					notifyComplete(this, RoutedEventArgs);
				}
				else
				{
					notifyError(uirp.E);
				}
			}
		}

		/// <summary>
		/// Needs data filled by a successful handler. A second call throws, because CoverType would
		/// be added twice. It saves the account through DBQueryManager and then configures the
		/// site. site_id must convert to Int64. Scholar builds the configuration offline through
		/// setOfflineCongif, and the other branch runs the command.
		/// </summary>
		public void addData()
		{
			data.Add("CoverType", coverType);
			DBQueryManager.Instance.accAddUserAccounts(data);
			siteConfigCommand = new SiteConfigurationCommand();
			siteConfigCommand.siteUrl = data["siteUrl"].ToString();
			siteConfigCommand.uid = data["userId"].ToString();
			siteConfigCommand.userID = data["userId"].ToString();
			siteConfigCommand.siteID = Convert.ToInt64(data["site_id"]);
			siteConfigCommand.userType = data["userType"].ToString();
			siteConfigCommand.CompleteEvent += siteConfigCommand_CompleteEvent;
			siteConfigCommand.ErrorEvent += siteConfigCommand_ErrorEvent;
			
			if (OfflineModel.Instance.Scholar)
			{
				siteConfigCommand.setOfflineCongif(Convert.ToInt64(data["site_id"]), data["userId"].ToString().ToString(),
					data["userType"].ToString());
			}
			else
			{
				siteConfigCommand.execute();
			}
		}

		/// <summary>
		/// Site configuration outcomes are not acted on; addData returns before, and regardless of,
		/// their result.
		/// </summary>
		void siteConfigCommand_ErrorEvent(String msg)
		{
		}

		void siteConfigCommand_CompleteEvent(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Passed unchanged to every notifyComplete call; it is null unless the caller sets it.
		/// </summary>
		public RoutedEventArgs RoutedEventArgs { get; set; }
	}
}
