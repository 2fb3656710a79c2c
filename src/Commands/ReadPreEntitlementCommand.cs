/*
 * Loads a pre-entitlement XML file and copies the book, user, rights and endpoint details it holds
 * into the shared EntitlementModel singleton, decrypting most values with AES under OfflineModel's
 * ZipKey. readFile does all of the work in one pass: endpoints, then item nodes, then
 * entitlementInfo nodes, then the root's store fields. It then decides whether the book may open.
 * For the zalleNor reader, it may call the REST service to decrypt the user name on the server.
 * Callers must set RoutedEventArgs before readFile, because success is reported through
 * notifyComplete with that value and failure through notifyError.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using WinOfflineReader.Enum;
using WinOfflineReader.Json;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    class ReadPreEntitlementCommand : AbstractCommand
    {
        /// <summary>
        /// Set to a new XmlDocument on each readFile call that has a path, so no state from an
        /// earlier file is reused.
        /// </summary>
        XmlDocument xmlDoc = null;

        public override void execute()
        {
        }

        

        /// <summary>
        /// An empty preEntitlePath skips all parsing and goes straight to the publisher and format
        /// check, which then runs on whatever values the model already holds.
        /// </summary>
        internal void readFile()
        {
            if (EntitlementModel.Instance.preEntitlePath != "")
            {
                Console.WriteLine(EntitlementModel.Instance.preEntitlePath);
                xmlDoc = new XmlDocument();
                xmlDoc.Load(EntitlementModel.Instance.preEntitlePath);

        

                // The entitlementEndPoint node is required, since reading InnerText on a missing
                // node throws NullReferenceException; it is stored without decryption.
                var entitlementEndPoint = xmlDoc.DocumentElement.SelectSingleNode("/ipcPreEntitlement/entitlementEndPoint").InnerText;
                
                EntitlementModel.Instance.entitlementEndPoint = entitlementEndPoint;



                // portalSecEndPoint takes priority over portalEndPoint, and each is used only when
                // present and not blank; the chosen value gets a trailing "/".
                if (xmlDoc.DocumentElement.SelectSingleNode("/ipcPreEntitlement/portalSecEndPoint") != null &&
                   !string.IsNullOrWhiteSpace(xmlDoc.DocumentElement.SelectSingleNode("/ipcPreEntitlement/portalSecEndPoint").InnerText))
                {

                    EntitlementModel.Instance.portalEndPoint = xmlDoc.DocumentElement.SelectSingleNode("/ipcPreEntitlement/portalSecEndPoint").InnerText + "/";

                }
                else if (xmlDoc.DocumentElement.SelectSingleNode("/ipcPreEntitlement/portalEndPoint") != null &&
                    !string.IsNullOrWhiteSpace(xmlDoc.DocumentElement.SelectSingleNode("/ipcPreEntitlement/portalEndPoint").InnerText))
                {
                    EntitlementModel.Instance.portalEndPoint = xmlDoc.DocumentElement.SelectSingleNode("/ipcPreEntitlement/portalEndPoint").InnerText + "/";
                }

                if (EntitlementModel.Instance.portalEndPoint.LastIndexOf("http") < 0 && EntitlementModel.Instance.portalEndPoint.LastIndexOf("https") < 0)
                {
                    EntitlementModel.Instance.portalEndPoint = "http://"+ EntitlementModel.Instance.portalEndPoint + "/";
                }

                XmlNodeList items = xmlDoc.DocumentElement.SelectNodes("/ipcPreEntitlement/item");
                XmlNodeList entitlementInfos = xmlDoc.DocumentElement.SelectNodes("/ipcPreEntitlement/entitlementInfo");
                Console.WriteLine("entitlementEndPoint :: " + EntitlementModel.Instance.entitlementEndPoint + " :: "+ EntitlementModel.Instance.portalEndPoint);
                // This XPath selects the root element itself, so the store loop below runs at most
                // once.
                XmlNodeList StoreInfo = xmlDoc.DocumentElement.SelectNodes("/ipcPreEntitlement");

                // Every item writes to the same singleton fields, so with several item nodes the
                // last one wins.
                foreach (XmlNode item in items)
                {
                    EntitlementModel.Instance.BookName = item.SelectSingleNode("itemName").InnerText;
                    EntitlementModel.Instance.BookDescription = ConvertToPlainText.StripHTML(item.SelectSingleNode("itemDescription").InnerText);
                    EntitlementModel.Instance.BookIdentifier = item.SelectSingleNode("itemIdentifier").InnerText;
                    // itemSystemID is decrypted and then parsed as a long; a decrypted value that
                    // is not numeric throws FormatException.
                    EntitlementModel.Instance.BookID = Convert.ToInt64(decryptEntitlementValues(item.SelectSingleNode("itemSystemID").InnerText));
                    EntitlementModel.Instance.SiteID = decryptEntitlementValues(item.SelectSingleNode("itemSiteID").InnerText);
                    // itemLmsIDDsk is optional and read as plain text; when it is absent, the
                    // publisher site id from OfflineModel is used instead.
                    if (item.SelectSingleNode("itemLmsIDDsk") != null)
                    {
                        EntitlementModel.Instance.LmSiteID = Convert.ToInt64(item.SelectSingleNode("itemLmsIDDsk").InnerText);
                    }
                    else
                    {
                        EntitlementModel.Instance.LmSiteID = Convert.ToInt64(OfflineModel.Instance.pub_SiteId);
                    }
                    EntitlementModel.Instance.BookFormat = decryptEntitlementValues(item.SelectSingleNode("itemFormat").InnerText);
                    EntitlementModel.Instance.coverArtURL = item.SelectSingleNode("itemResource").SelectSingleNode("itemCoverArtURL").InnerText;
                }

                // As with items, each entitlementInfo node overwrites the same fields, so the last
                // node decides the result.
                foreach (XmlNode entitlementInfo in entitlementInfos)
                {
                    EntitlementModel.Instance.UserID = decryptEntitlementValues(entitlementInfo.SelectSingleNode("info1").InnerText);
                    if (entitlementInfo.SelectSingleNode("info2") != null)
                    {
                        EntitlementModel.Instance.InstitutionID = decryptEntitlementValues(entitlementInfo.SelectSingleNode("info2").InnerText);
                    }

                    if (entitlementInfo.SelectSingleNode("info3") != null)
                    {
                        // If decrypting info3 throws, the error is only logged and userName keeps
                        // its earlier value, which the empty check below then tests.
                        try
                        {
                            EntitlementModel.Instance.userName = decryptEntitlementValues(entitlementInfo.SelectSingleNode("info3").InnerText);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                        }
                        if ((EntitlementModel.Instance.userName == null || EntitlementModel.Instance.userName == "") && OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
                        {
                            StringBuilder urlStr = new StringBuilder();
                            // For the zalleNor reader, the still-encrypted info3 value is sent to
                            // the entitlement endpoint, which decrypts the user name on the
                            // server.
                            urlStr.Append( EntitlementModel.Instance.entitlementEndPoint);
                            urlStr.Append("/api/2.0/entitlement/entitlementencryption");

                            // The still-encrypted info3 text is sent as a one-element array; a
                            // null response leaves userName unchanged.
                            string[] UsernameBody = new string[] { entitlementInfo.SelectSingleNode("info3").InnerText };
                            DecryptionResponse Res = RESTService.Instance.Usernamedecrytion(urlStr.ToString(), APIsConstants.APIsUsernameDecryption,UsernameBody);
                            if (Res != null)
                              DecryptUsernameResultHandler(Res);

                        }
                    }

                    // info6 is optional, and when it is absent itemType keeps its previous value.
                    if (entitlementInfo.SelectSingleNode("info6") != null)
                    {
                        EntitlementModel.Instance.itemType = decryptEntitlementValues(entitlementInfo.SelectSingleNode("info6").InnerText);
                    }
                    // For the zalleNor reader the item type is always forced to "CP-USER", whatever
                    // info6 holds, so this has to come after the info6 read.
                    if (OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
                    {
                        EntitlementModel.Instance.itemType = "CP-USER";
                    }

                    if (entitlementInfo.SelectSingleNode("info8") != null)
                    {

                        DateTime eDate;
                        // info8b is decrypted and checked first and, when non-null, parsed as a
                        // date. Otherwise info8a is read as a day count added to today, so a
                        // decrypted "30" gives today plus 30 days.
                        if (decryptEntitlementValues(entitlementInfo.SelectSingleNode("info8").SelectSingleNode("info8b").InnerText) != null)
                        {
                            eDate = DateTime.Parse(decryptEntitlementValues(entitlementInfo.SelectSingleNode("info8").SelectSingleNode("info8b").InnerText));
                        }
                        else
                        {
                            eDate = DateTime.Today.AddDays(Convert.ToInt64(decryptEntitlementValues(entitlementInfo.SelectSingleNode("info8").SelectSingleNode("info8a").InnerText)));
                        }

                        
                        // The date goes through its string form and becomes Unix seconds at the
                        // end of that day.
                        EntitlementModel.Instance.subscriptionEndDate = getPReUnixTime(eDate.ToString());
                    }
                    else
                    {
                        // For the zalleNor reader, an entitlement without info8 is reported as
                        // expired. Other publishers simply keep no end date.
                        if(OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
                        {
                            string notify = Properties.Resources.Book_Expired;
                            notifyError(notify);
                        }
                    }
                    // When info9 exists, both info9a and info9b are read; a missing child throws.
                    // printType is upper-cased, so "pdf" is stored as "PDF".
                    if (entitlementInfo.SelectSingleNode("info9") != null && entitlementInfo.SelectSingleNode("info9").InnerText != null)
                    {
                        if (entitlementInfo.SelectSingleNode("info9").SelectSingleNode("info9a").InnerText != null && entitlementInfo.SelectSingleNode("info9").SelectSingleNode("info9b").InnerText != null)
                        {

                            EntitlementModel.Instance.printType = decryptEntitlementValues(entitlementInfo.SelectSingleNode("info9").SelectSingleNode("info9a").InnerText).ToUpper();
                            EntitlementModel.Instance.printValue = decryptEntitlementValues(entitlementInfo.SelectSingleNode("info9").SelectSingleNode("info9b").InnerText);
                            EntitlementModel.Instance.printStatus = true;

                        }
                    }
                    else
                    {
                        // Without info9, printing is switched off and printValue is cleared.
                        EntitlementModel.Instance.printStatus = false;
                        EntitlementModel.Instance.printValue = "";
                    }

                    if (entitlementInfo.SelectSingleNode("info10") != null)
                    {
                        // info10 is a copy length in decrypted numeric form. A positive value such
                        // as 500 sets copyStatus true and copyLength 500; zero or less leaves both
                        // fields as they were.
                        long val = Convert.ToInt64(decryptEntitlementValues(entitlementInfo.SelectSingleNode("info10").InnerText));
                        if (val > 0)
                        {
                            EntitlementModel.Instance.copyStatus = true;
                            EntitlementModel.Instance.copyLength = val;
                        }

                    }
                    else
                    {
                        EntitlementModel.Instance.copyStatus = false;
                        EntitlementModel.Instance.copyLength = 0;

                    }
                    // nonce is required on every entitlementInfo node and is always decrypted.
                    EntitlementModel.Instance.nonce = decryptEntitlementValues(entitlementInfo.SelectSingleNode("nonce").InnerText);
                    if (entitlementInfo.SelectSingleNode("info11") != null)
                    {
                        EntitlementModel.Instance.InstitutionInfo = decryptEntitlementValues(entitlementInfo.SelectSingleNode("info11").InnerText);
                    }
                }

                foreach (XmlNode storeInfo in StoreInfo)
                {
                    // The insights ids are optional and stored as plain text.
                    if (storeInfo.SelectSingleNode("insightsSiteId") != null)
                    {
                        EntitlementModel.Instance.insightsSiteId = storeInfo.SelectSingleNode("insightsSiteId").InnerText;
                    }
                    if (storeInfo.SelectSingleNode("insightsTenantId") != null)
                    {
                        EntitlementModel.Instance.insightsTenantId = storeInfo.SelectSingleNode("insightsTenantId").InnerText;
                    }
                }

                // UUIDModel's server path is the entitlement endpoint with a trailing "/".
                UUIDModel.Instance.serverPath = EntitlementModel.Instance.entitlementEndPoint  + "/";

                // Dumps the parsed fields to the console only when Constants.localSetting is on.
                if (Constants.localSetting)
                {
                    Console.WriteLine("ancillary: " + EntitlementModel.Instance.ancillary.ToString());
                    Console.WriteLine("BookName: " + EntitlementModel.Instance.BookName);
                    Console.WriteLine("BookDescription: " + EntitlementModel.Instance.BookDescription);
                    Console.WriteLine("BookIdentifier: " + EntitlementModel.Instance.BookIdentifier);
                    Console.WriteLine("BookID: " + EntitlementModel.Instance.BookID.ToString());
                    Console.WriteLine("SiteID: " + EntitlementModel.Instance.SiteID);
                    Console.WriteLine("LmSiteID: " + EntitlementModel.Instance.LmSiteID.ToString());
                    Console.WriteLine("BookFormat: " + EntitlementModel.Instance.BookFormat);
                    Console.WriteLine("coverArtURL: " + EntitlementModel.Instance.coverArtURL);
                    Console.WriteLine("UserID: " + EntitlementModel.Instance.UserID);
                    Console.WriteLine("InstitutionID: " + EntitlementModel.Instance.InstitutionID);
                    Console.WriteLine("UserName: " + EntitlementModel.Instance.userName);
                    Console.WriteLine("nonce: " + EntitlementModel.Instance.nonce);
                    Console.WriteLine("entitlementEndPoint: " + EntitlementModel.Instance.entitlementEndPoint);
                    Console.WriteLine("portalEndPoint: " + EntitlementModel.Instance.portalEndPoint);
                    Console.WriteLine("Book Type: " + EntitlementModel.Instance.itemType);
                    Console.WriteLine("UUID: " + UUIDModel.Instance.uuid);
                }
            }
            // The book belongs to this reader when the publisher site code equals the decrypted
            // SiteID. It also belongs when the site code is empty and the branding is the
            // IPCReader value.
            if ((OfflineModel.Instance.publisherSiteCode == "" && OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value) || OfflineModel.Instance.publisherSiteCode == EntitlementModel.Instance.SiteID)
            {
                // Only the exact lowercase formats "pdf" and "epub" complete; any other string,
                // including "PDF", raises the unsupported-format error.
                if (EntitlementModel.Instance.BookFormat == "pdf")
                {
                    notifyComplete(this, RoutedEventArgs);
                }
                else if (EntitlementModel.Instance.BookFormat == "epub")
                {
                    notifyComplete(this, RoutedEventArgs);
                }
                else
                {
                    string notify = Properties.Resources.format_not_support;
                    notifyError(notify);
                }
            }
            else
            {
               String notify = Properties.Resources.Ebook_Doesnot_Belong_Publisher;
                    notifyError(notify);
                
            }
        }
        /// <summary>
        /// Builds the Unix time for 23:59:59 on the given day. Text before any '|' is parsed with
        /// the current culture and reformatted as "dd-MM-yy". The parts are then split on '-'.
        /// </summary>
        long getPReUnixTime(string val)
        {
            string expDateStr = val;

            string[] values = expDateStr.Split('|');

            values[0] = DateTime.Parse(values[0].ToString()).ToString("dd-MM-yy");

            string[] valuesDate = values[0].Split('-');

            string year = "";
            // A two-digit year gets the "20" prefix, so "25" becomes 2025. A three-digit year gets
            // "2", so "025" also becomes 2025. Any other length is used as it is.
            if (valuesDate[2].Length == 2)
            {
                year = "20" + valuesDate[2];
            }
            else if (valuesDate[2].Length == 3)
            {
                year = "2" + valuesDate[2];
            }
            else
            {
                year = valuesDate[2];
            }
            var month = valuesDate[1];
            var day = valuesDate[0];
            // Parse errors or an impossible day or month throw here; nothing in this method
            // catches them.
            DateTime dt1 = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));



            dt1 = dt1.AddHours(23);
            dt1 = dt1.AddMinutes(59);
            dt1 = dt1.AddSeconds(59);
            // dt1 is not marked as UTC, but subtracting DateTimes ignores Kind. The result is the
            // seconds from the 1970 epoch to that clock time, read as if it were UTC.
            DateTime unixDateFormat = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long unixTime = (long)(dt1 - unixDateFormat).TotalSeconds;

            return unixTime;
        }
        /// <summary>
        /// Status "1" stores the Base64-decoded name, and status "0" shows a toast. Any other
        /// status, or a missing one, changes nothing.
        /// </summary>
        void DecryptUsernameResultHandler(DecryptionResponse result)
        {          
            if (result.Status == "1")
            {
                EntitlementModel.Instance.userName = Base64Decode(result.UsernameDecrypted);
            }
            else if (result.Status == "0")
            {
                Toast.Show("Invalid Username");
            }
        }

        string decryptEntitlementValues(string val)
        {
            // Every encrypted field goes through this one call, so all of them depend on ZipKey
            // being set before readFile runs.
            return AESEncryption.Instance.Decrypt(val, OfflineModel.Instance.ZipKey, "CBC", true);
        }

        string Base64Decode(string base64EncodedData)
        {
            // Input that is not valid Base64 throws FormatException; the bytes are read as UTF-8.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Passed unchanged to notifyComplete on success; readFile never sets it, so the caller
        /// must.
        /// </summary>
        public RoutedEventArgs RoutedEventArgs { get; set; }

    }
}
