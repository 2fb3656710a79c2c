/*
 * Logs a user in against one of three login back ends and turns the answer into an account record
 * that is later written to the local database. execute picks the endpoint URL and the posted
 * values from the shared OfflineModel settings, hooks a resultHandler overload to a RESTService
 * completion event and posts the request. Each handler detaches itself, checks the status and
 * fills the data Hashtable, then either raises completion at once or first runs UserInfoCommand to
 * fetch the username and names. addData appends to that same Hashtable, stores it through
 * DBQueryManager and starts site configuration, so it belongs after a successful completion.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Data.SQLite;
using System.Text;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The public fields are set by the caller before execute; they feed both the request values
    /// and the record the default handler builds.
    /// </summary>
    class AuthenticateUserCommand : AbstractCommand
    {
        private SQLiteConnection dbconn;
        private SQLiteCommand command;
        public String username;
        public String password;
        public String siteUrl;
        public String userType;
        public String site_id;
        public String publisherName;
        public String publisherID = "0";
        public String coverType = "";
        public bool IsremoteLogin;
        public String userId;
        public String siteLogoUrl;
        private SiteConfigurationCommand siteConfigCommand;
        /// <summary>
        /// Account record built by whichever result handler fires. Hashtable.Add throws on a
        /// repeated key, so each key may be added only once. addData and cmd_CompleteEvent append
        /// to it, so a handler must have created it first.
        /// </summary>
        private Hashtable data;
        public String token = "";

        public String refreshtoken = "";

        public AuthenticateUserCommand()
        {
            // The connection targets content.db in the application folder under the user's
            // Personal folder; it is created here but not opened.
            this.dbconn = new SQLiteConnection("Data Source=" + Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\content.db; Version=3;");
        }

        public override void execute()
        {
            // Only the NORMAL account type posts anything; for any other userType execute returns
            // without a request or an event.
            if (this.userType == AccountType.NORMAL.Value)
            {
                StringBuilder urlSb = new StringBuilder();
                // With customLogin the configured custom URL is used as is, without the
                // "webcall/login" path.
                if (OfflineModel.Instance.customLogin)
                    urlSb.Append(OfflineModel.Instance.pub_SiteCustomURL);
                else
                {
                    // Adds one separator only when the URL lacks one, so "abc" becomes
                    // "abc/webcall/login" while "abc/" and "abc\" keep their last character.
                    // siteUrl must be non-empty here, because an empty string fails on the
                    // last-character index.
                    if ((this.siteUrl[this.siteUrl.Length - 1].ToString() != "/") && (this.siteUrl[this.siteUrl.Length - 1].ToString() != "\\"))
                        this.siteUrl = this.siteUrl + "/";
                    urlSb.Append(this.siteUrl).Append("webcall/").Append("login");
                }
                string[] values;
                // This branding check replaces the URL built above with socialLoginURL, so it wins
                // over customLogin. The password is sent as typed and the AHA_EU completion event
                // is also hooked.
                if (OfflineModel.Instance.publisher_branding == Properties.Resources.AHA_EU)
                {
                    urlSb = new StringBuilder();
                    urlSb.Append(OfflineModel.Instance.socialLoginURL);
                    values = new string[] { "en_IN", ReaderViewModel.Instance.physicalKey, "1", Constants.version, username, password };
                    RESTService.Instance.AuthCompletedEvent_AHAEU += resultHandler;
                }
                else if (OfflineModel.Instance.Scholar)
                {
                    // isFirstLogin is set before the Scholar request goes out.
                    OfflineModel.Instance.isFirstLogin = true;
                    // Scholar posts four values: the credentials, the tenant id and the
                    // remote-login flag as "True" or "False".
                    values = new string[]{username, password,OfflineModel.Instance.TenantId,IsremoteLogin.ToString()};
                    RESTService.Instance.AuthCompletedEventScholar += resultHandler;
                }
                else
                {
                    // The default branch uses the same order as the AHA_EU one (locale, physical
                    // key, a fixed "1", app version, username, password), but the password is
                    // encrypted with AESEncryption first.
                    values = new string[] { "en_IN", ReaderViewModel.Instance.physicalKey, "1", Constants.version, username, AESEncryption.Instance.Encrypt(password, "ENCRYPTION_KEY_PLACEHOLDER") };
                }

                String logData = urlSb.ToString() + " // " + APIsConstants.APIsLoginParaName + " // " + values;
                Console.WriteLine(logData);
                   
                    // The generic event is hooked in every branch, on top of any branch-specific
                    // one; this overload resolves to the AuthResponseJParser handler.
                    RESTService.Instance.AuthCompletedEvent += new RESTService.AuthCompletedEventHandler(resultHandler);
                    // The parameter-name set depends on Scholar alone, so the AHA_EU branch posts
                    // the default names to its own URL.
                    RESTService.Instance.HttpPost(urlSb.ToString(), OfflineModel.Instance.Scholar ? APIsConstants.APIsLoginParaNameScholar : APIsConstants.APIsLoginParaName, values);
            }
        }

        /// <summary>
        /// Handles the default login answer, where S equal to "1" means success. It detaches first
        /// so a later post doesn't call it again on this instance. The record takes the command's
        /// own fields, with institutionId fixed at 0 and an empty password.
        /// </summary>
        public void resultHandler(AuthResponseJParser response)
        {
            RESTService.Instance.AuthCompletedEvent -= new RESTService.AuthCompletedEventHandler(resultHandler);
            if (response != null)
            {
             if (response.S == "1")
                {

                    long institutionId = 0;
                    data = new Hashtable();
                    this.userId = response.Data.ID;
                    // With AHA_EU branding and Login set, an empty or null user ID ends the
                    // handler here with an error, skipping the time update below as well.
                    if (OfflineModel.Instance.publisher_branding == Properties.Resources.AHA_EU && OfflineModel.Instance.Login)
                    {
                        if (this.userId == "" || this.userId == null)
                            { notifyError("Please try again later..."); return; }
                    }
                    Console.WriteLine("*** "+String.IsNullOrEmpty(response.Data.InstitutionId).ToString());
                   
                    // Rounds the timestamp to a whole number, e.g. "1700000000.6" becomes
                    // "1700000001". A null timestamp converts to 0 and becomes "0".
                    response.TimeStamp = System.Math.Round(Convert.ToDouble(response.TimeStamp)).ToString();

                    data.Add("userId", this.userId);
                    data.Add("site_id", this.site_id);
                    data.Add("publisherID", this.publisherID);
                    data.Add("password", "");
                    data.Add("userType", userType);
                    data.Add("siteUrl", siteUrl);
                    data.Add("siteLogoUrl", siteLogoUrl);
                    data.Add("publisherName", publisherName);
                    data.Add("institutionId", institutionId);
                    data.Add("last_sync_time", response.TimeStamp);
                    // With socialLogin off, the typed username is stored and completion is raised
                    // now. Otherwise UserInfoCommand supplies the username and names, and
                    // cmd_CompleteEvent raises completion.
                    if (!OfflineModel.Instance.socialLogin)
                    {
                        data.Add("username", username);
                        notifyComplete(this, this.RoutedEventArgs);
                    }
                    else
                    {
                        UserInfoCommand cmd = new UserInfoCommand();
                        cmd.UID = this.userId;
                        cmd.CompleteEvent += new Complete(cmd_CompleteEvent);
                        cmd.ErrorEvent += new Error(notifyError);
                        cmd.execute();                       
                    }
                }
                else
                {
                    // A non-null E message is reported in place of the code C.
                    if (response.E != null)
                    {
                        notifyError(response.E);
                    }
                    else
                    {
                        if (string.Equals(response.C, "USER_CONCURRENCY_LIMIT_REACHED", StringComparison.CurrentCultureIgnoreCase))
                        {
                            notifyError(response.C);
                        }
                        else if (string.IsNullOrEmpty(response.C) || string.IsNullOrEmpty(response.E))
                        {
                            notifyError("GenericError");
                        }
                        notifyError(response.C);
                    }
                }
                //for Date without Internet connection
                if (!OfflineModel.Instance.lastServerTime && response.TimeStamp != null)
                {

                    string[] splitValues = response.TimeStamp.Split('.');
                    string val = "";
                    if (splitValues.Length > 1)
                    {
                        val = splitValues[0];
                    }
                    else
                    {
                        val = response.TimeStamp;
                    }
                    DateCheckOnline.Instance.systemTimeUpdate(Convert.ToInt64(val));
                }
            }
            else
            {
                // A null response is reported with the generic error resource and appended to the
                // log file.
                notifyError(Properties.Resources.Error + ".....");
                // write error on logger file
                System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "response error 1" + Properties.Resources.Error + "....." });
            }
        }
        //aha user login
        public void resultHandler(AuthResponse_AHAEUJParser response)
        {
            // AHA_EU answer: success is STATUS "Success". Site, logo, publisher and institution
            // come from OfflineModel's pub_ settings rather than the command fields, and
            // last_sync_time is always "0". This handler makes no server-time update.
            RESTService.Instance.AuthCompletedEvent_AHAEU -= new RESTService.AHAEU_AuthCompletedEvent(resultHandler);
            if (response != null)
            {
                if (response.STATUS == "Success")
                {
                    data = new Hashtable();
                    this.userId = response.USERID;
                    if (this.userId == "" || this.userId == null)
                        notifyError("Please try again later...");
                    else
                    {
                        Console.WriteLine("*** " + String.IsNullOrEmpty(response.USERID).ToString());
                        data.Add("userId", this.userId);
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
                            notifyComplete(this, this.RoutedEventArgs);
                        }
                        else
                        {
                            UserInfoCommand cmd = new UserInfoCommand();
                            cmd.UID = this.userId;
                            cmd.CompleteEvent += new Complete(cmd_CompleteEvent);
                            cmd.ErrorEvent += new Error(notifyError);
                            cmd.execute();
                        }
                    }

                }
                else
                {
                    // Any other status reports MESSAGE and writes it to the log file.
                    notifyError(response.MESSAGE);
                    //log which doesn't have complete access
                    System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "response error 1" + response.MESSAGE.ToString() });
                }
            }
            else
            {
                notifyError(Properties.Resources.Error + ".....");
                // write error on logger file
                System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "response error 1" + Properties.Resources.Error + "....." });
            }
        }
        /// <summary>
        /// Scholar answer: success is STATUS "200". The token is decoded to decide the account
        /// type, and institutional accounts are stored with userId "0" rather than the returned
        /// user ID.
        /// </summary>
        public void resultHandler(AuthResponse_ScholarJParser response)
        {
            RESTService.Instance.AuthCompletedEventScholar -= new RESTService.AuthCompletedEvent_Scholar(resultHandler);
            if (response != null)
            {
                if (response.STATUS == "200")
                {
                    // ParseUserInfoFromToken yields JSON text, which is then deserialized into the
                    // token model.
                    var userDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(response.Data.TOKEN));
                    string currentIxbetorAccountType = AccountType.ScholarAccounttype(userDetails);
                    data = new Hashtable();
                    if (currentIxbetorAccountType == AccountType.INSTITUTIONAL.Value)
                    {
                        userId = "0";
                    }
                    else
                    {
                        userId = response.Data.UserData.ID;
                    }
                    if (userId == "" || userId == null)
                        notifyError("Please try again later...");
                    else
                    {
                        Console.WriteLine("*** " + String.IsNullOrEmpty(response.Data.UserData.ID).ToString());
                        data.Add("userId", userId);
                        data.Add("site_id", OfflineModel.Instance.pub_SiteId);
                        data.Add("publisherID", "");
                        data.Add("password", "");
                        data.Add("userType", currentIxbetorAccountType);
                        data.Add("siteUrl", OfflineModel.Instance.pub_SiteURL);
                        data.Add("siteLogoUrl", OfflineModel.Instance.pub_LogoURL);
                        data.Add("publisherName", OfflineModel.Instance.publisher_branding);
                        data.Add("institutionId", OfflineModel.Instance.pub_SiteId);
                        // When Scholar is off, the name fields are skipped and last_sync_time
                        // falls back to "0".
                        if (OfflineModel.Instance.Scholar)
                        {
                            if (!String.IsNullOrEmpty(response.Data.UserData.Firstname))
                            {
                                data.Add("firstname", response.Data.UserData.Firstname.ToString());
                            }
                            if (!String.IsNullOrEmpty(response.Data.UserData.Lastname))
                            {
                                data.Add("lastname", response.Data.UserData.Lastname.ToString());
                            }
                            // Stores LoginAt with every '-' and ':' removed and the remaining
                            // characters kept.
                            data.Add("last_sync_time", response.Data.UserData.LoginAt.Replace("-", "").Replace(":", ""));
                        }
                        else
                        {
                            data.Add("last_sync_time", "0");
                        }
                        
                        // for Scholar
                        data.Add("token", response.Data.TOKEN);
                        // The token is kept globally and parsed into ParsedToken, from which the
                        // institution id, Elibrary and IsClassRoom are derived; the code below and
                        // addData read ParsedToken.
                        OfflineModel.Instance.Token = response.Data.TOKEN.ToString();

                        OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                        OfflineModel.Instance.currentInstitutionId = OfflineModel.Instance.ParsedToken.InstitutionId;
                        OfflineModel.Instance.Elibrary = AccountType.ScholarBussinessmodel(OfflineModel.Instance.ParsedToken);
                        OfflineModel.Instance.IsClassRoom = AccountType.IsClassroomModel(OfflineModel.Instance.ParsedToken);
                        // The refresh token goes into both the record and OfflineModel.
                        data.Add("refreshtoken", response.Data.REFRESHTOKEN);
                        
                        OfflineModel.Instance.RefreshToken = response.Data.REFRESHTOKEN.ToString();
                        Console.WriteLine("Token received");
                        Scholar_Token_Parser userResources = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                        // itemType from the token decides both the institution-data request and
                        // the e-library message below.
                        EntitlementModel.Instance.itemType = AccountType.ScholarAccounttype(OfflineModel.Instance.ParsedToken);
                        OfflineModel.Instance.Elibrary = AccountType.ScholarBussinessmodel(OfflineModel.Instance.ParsedToken);
                        OfflineModel.Instance.IsClassRoom = AccountType.IsClassroomModel(OfflineModel.Instance.ParsedToken);
                        if (OfflineModel.Instance.IsInstCommonUser)
                        {
                            // A common institutional user gets entitlement user ID "0". The
                            // institution details are requested and arrive later in resulthandler.
                            EntitlementModel.Instance.UserID = "0";
                            StringBuilder builder = new StringBuilder();
                            builder.Append(OfflineModel.Instance.pub_SiteURL);
                            builder.Append("/account/v1/institutions/");
                            builder.Append(userResources.InstitutionId);
                            builder.Append("?settingsData=true&contactData=true&userData=true");
                            RESTService.Instance.GetInstdataCompletedEventScholar += new RESTService.GetInstdataCompletedEvent_Scholar(resulthandler);
                            RESTService.Instance.GetInstituiondata(builder.ToString());
                            OfflineModel.Instance.Token = response.Data.TOKEN.ToString();
                            OfflineModel.Instance.RefreshToken = response.Data.REFRESHTOKEN.ToString();
                            OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                            AccountType.ScholarBussinessmodel(Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));
                        }
                        // An institutional token can also be a common user, so this request can be
                        // sent a second time; the handler detaches itself, so each answer runs it once.
                        if (EntitlementModel.Instance.itemType == AccountType.INSTITUTIONAL.Value)
                        {
                            StringBuilder builder = new StringBuilder();
                            builder.Append(OfflineModel.Instance.pub_SiteURL);
                            builder.Append("/account/v1/institutions/");
                            builder.Append(OfflineModel.Instance.ParsedToken.InstitutionId);
                            builder.Append("?settingsData=true&contactData=true&userData=true");
                            RESTService.Instance.GetInstdataCompletedEventScholar += new RESTService.GetInstdataCompletedEvent_Scholar(resulthandler);
                            RESTService.Instance.GetInstituiondata(builder.ToString());
                        }

                        // An e-library institutional login is reported through notifyError with a
                        // welcome message, so completion is not raised for it.
                        if (OfflineModel.Instance.Elibrary && EntitlementModel.Instance.itemType == AccountType.INSTITUTIONAL.Value)
                        {
                            notifyError("Welcome to " + OfflineModel.Instance.ParsedToken.SUB.ToString() + ". You will have to login with your sub-user account on the portal and check-out the titles to access the Books on the App.");
                        }
                        else if (!OfflineModel.Instance.socialLogin)
                        {
                            data.Add("username", username);
                            notifyComplete(this, this.RoutedEventArgs);
                        }
                        
                        else
                        {
                            UserInfoCommand cmd = new UserInfoCommand();
                            cmd.UID = this.userId;
                            cmd.CompleteEvent += new Complete(cmd_CompleteEvent);
                            cmd.ErrorEvent += new Error(notifyError);
                            cmd.execute();
                        }
                    }

                }
                else
                {
                    // Any other status reports Error and writes it to the log file.
                    notifyError(response.Error.ToString());
                    //log which doesn't have complete access
                    System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "response error 1" + response.Error.ToString() });
                }
            }
            else
            {
                notifyError(Properties.Resources.Error + ".....");
                // write error on logger file
                System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "response error 1" + Properties.Resources.Error + "....." });
            }
        }

        /// <summary>
        /// On Status "200" copies the institution ID, name and tenant into EntitlementModel and
        /// OfflineModel; any other status changes nothing. TenantId must be numeric for the
        /// LmSiteID conversion.
        /// </summary>
        private void resulthandler(Scholar_Institution_Data results)
        {
            RESTService.Instance.GetInstdataCompletedEventScholar -= resulthandler;
            if (results.Status == "200")
            {
                EntitlementModel.Instance.portalEndPoint = OfflineModel.Instance.pub_SiteURL;
                EntitlementModel.Instance.InstitutionID = results.data.institution.ID;
                OfflineModel.Instance.currentSiteID = results.data.institution.TenantId;
                EntitlementModel.Instance.userName = OfflineModel.Instance.ParsedToken.UserName;
                EntitlementModel.Instance.InstitutionName = results.data.institution.Name;
                EntitlementModel.Instance.SiteID = results.data.institution.TenantId;
                EntitlementModel.Instance.LmSiteID = Convert.ToInt64(results.data.institution.TenantId);
            }
        }

        /// <summary>
        /// sender is cast to UserInfoResponseJParser, so the command must raise completion with its
        /// response as sender. The username check stops a repeated completion from adding duplicate
        /// keys, which Hashtable.Add would reject. Only the first Data entry is read.
        /// </summary>
        private void cmd_CompleteEvent(object sender, EventArgs e)
        {
            if (!this.data.ContainsKey("username") && sender !=null)
            {
                UserInfoResponseJParser response = (UserInfoResponseJParser)sender;
                if (response.S == "1")
                {
                    this.data.Add("username", response.Data[0].uname);
                    data.Add("firstname", response.Data[0].firstName);
                    data.Add("lastname", response.Data[0].lastName);
                    notifyComplete(this, this.RoutedEventArgs);
                }
                else
                    notifyError(response.E);
            }
        }

        /// <summary>
        /// Must run after a handler has built data. It adds the cover type and, for Scholar, either
        /// the institution name or a first name from the token. It then saves the record and
        /// configures SiteConfigurationCommand from the stored values.
        /// </summary>
        public void addData()
        {
            data.Add("CoverType", coverType);
            if (OfflineModel.Instance.Scholar)
            {
                if (AccountType.INSTITUTIONAL.Value == AccountType.ScholarAccounttype(OfflineModel.Instance.ParsedToken))
                {
                    data.Add("institutionname", EntitlementModel.Instance.InstitutionName);
                }
                else if (OfflineModel.Instance.ParsedToken.FirstName !=null)
                {
                    // The indexer fills a missing or empty first name; Add would throw when the
                    // key already exists.
                    if (!data.ContainsKey("firstname") || String.IsNullOrEmpty(Convert.ToString(data["firstname"])))
                    {
                        data["firstname"] = OfflineModel.Instance.ParsedToken.FirstName.ToString();
                    }
                }
            }
            
            DBQueryManager.Instance.accAddUserAccounts(data);
            //call siteConfiguration service only for adding publisher site 
            siteConfigCommand = new SiteConfigurationCommand();
            siteConfigCommand.siteUrl = data["siteUrl"].ToString();
            siteConfigCommand.uid = data["userId"].ToString();
            siteConfigCommand.userID = data["userId"].ToString();
            // Convert.ToInt64 throws on a non-numeric site_id; for Scholar and AHA_EU logins this
            // value is pub_SiteId.
            siteConfigCommand.siteID = Convert.ToInt64(data["site_id"]);
            siteConfigCommand.userType = data["userType"].ToString();
            siteConfigCommand.CompleteEvent += new Complete(siteConfigCommand_CompleteEvent);
            siteConfigCommand.ErrorEvent += new Error(siteConfigCommand_ErrorEvent);

            // Scholar applies the configuration offline with the same site, user and type instead
            // of running the request.
            if (OfflineModel.Instance.Scholar)
            {
                siteConfigCommand.setOfflineCongif(Convert.ToInt64(data["site_id"]), data["userId"].ToString().ToString(), data["userType"].ToString());
            }
            else
            {
                siteConfigCommand.execute();
            }

        }

        /// <summary>
        /// Site-configuration errors are ignored.
        /// </summary>
        private void siteConfigCommand_ErrorEvent(string msg)
        {
        }

        /// <summary>
        /// Site-configuration completion triggers nothing further here.
        /// </summary>
        private void siteConfigCommand_CompleteEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passed unchanged to every notifyComplete call; the caller sets it.
        /// </summary>
        public RoutedEventArgs RoutedEventArgs { get; set; }
    }
}
