/*
 * Tests the reader's data layer and its helpers against real SQLite tables: each fact seeds rows
 * through AddBook or raw SQL via Exec, calls DBQueryManager methods, then checks their return
 * values or reads the tables back through Select. Some facts go through view-model singletons as
 * well, because bsGetShef fills BookShelfViewModel.Instance and bsUpdateLastReadPage takes its
 * book from ReaderViewModel.Instance. The class is in the xUnit "Database" collection, so xUnit
 * runs it one at a time with other classes of that collection, not in parallel with them. The last
 * facts check the token parser, StringEncryption and DateConversion and touch no table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using Newtonsoft.Json;
using WinOfflineReader.Enum;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using Xunit;

namespace WinOfflineReader.Tests
{
    /// <summary>
    /// The data jobs that touch no WPF type and no OfflineModel, each against a new SQLite file
    /// made by the program's schema.
    /// </summary>
    [Collection("Database")]
    public class DataTests : DatabaseTest
    {
        /// <summary>
        /// Ids are strings because most query methods take them as text, but getCopyConfiguration,
        /// siteGetConfiguration and BSBookModel.site_id take the site as the int 25, so that
        /// literal must change along with Site.
        /// </summary>
        private const string Site = "25";
        private const string User = "7";

        /// <summary>
        /// One process-wide query manager serves every fact, so only the table contents differ from
        /// one fact to the next.
        /// </summary>
        private readonly DBQueryManager db = DBQueryManager.Instance;

        public DataTests() : base("datatests")
        {
        }

        /// <summary>
        /// Reads through DBManager directly rather than DBQueryManager, so assertions see the
        /// stored column values as they are, not as a query method converts them.
        /// </summary>
        private static DataTable Select(string sql)
        {
            return DBManager.Instance.returnDataTable(sql);
        }

        /// <summary>
        /// A signed-in account at the site holding the book, as the sync stores them.
        /// </summary>
        private static void AddBook(string site, string user, string dams, string status)
        {
            // INSERT OR IGNORE lets a fact add several books for one account, or one book for
            // several accounts, without a second insert failing on an existing site or book row.
            Exec("INSERT OR IGNORE INTO ioffline_sites_master(site_id, user_id, publishername) VALUES(@s, @u, 'Publisher')", "@s", site, "@u", user);
            // The user row is guarded by NOT EXISTS, so a second book for the same site and user
            // adds no second user row.
            Exec("INSERT INTO ioffline_user(user_id, site_id, usertype) SELECT @u, @s, 'normal' WHERE NOT EXISTS (SELECT 1 FROM ioffline_user WHERE user_id=@u AND site_id=@s)", "@s", site, "@u", user);
            // The title is built in SQL, so dams "1001" gets the title "Title 1001".
            Exec("INSERT OR IGNORE INTO ioffline_book(dams_id, site_id, title) VALUES(@d, @s, 'Title ' || @d)", "@d", dams, "@s", site);
            // The link row is inserted on every call and carries the status the fact passes, so
            // calling twice with the same site, user and book gives two link rows.
            Exec("INSERT INTO ioffline_site_user_book(site_id, user_id, dams_id, download_status) VALUES(@s, @u, @d, @st)", "@s", site, "@u", user, "@d", dams, "@st", status);
        }

        [Fact]
        public void CreatingTheTablesAgainKeepsTheStoredRows()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.READY_TO_DOWNLOAD.Value);

            // Runs the schema creation a second time over tables that already hold a row.
            db.createTables();

            Assert.Equal(1, Select("SELECT * FROM ioffline_site_user_book").Rows.Count);
            // The defaults the code converts without ifnull are there for a row written without them.
            DataRow row = Select("SELECT download_date, download_percent, lastread_date, subscription_end_date, isVideoBook FROM ioffline_site_user_book").Rows[0];
            // AddBook never sets download_date or isVideoBook, so 0 and "NO" can only come from
            // the column defaults.
            Assert.Equal(0L, Convert.ToInt64(row["download_date"]));
            Assert.Equal("NO", row["isVideoBook"].ToString());
        }

        [Fact]
        public void DuplicateCountMatchesTheWholeTitleAndKeepsQuotesInside()
        {
            // The first two shelves have the same title, including its apostrophe, and the third
            // only begins with it.
            db.bsDuplicateShelf(new AddShlefModel { AddShelfTitle = "Kid's books", AddShelfSiteID = Site });
            db.bsDuplicateShelf(new AddShlefModel { AddShelfTitle = "Kid's books", AddShelfSiteID = Site });
            db.bsDuplicateShelf(new AddShlefModel { AddShelfTitle = "Kid's books 2", AddShelfSiteID = Site });

            // Two means the count matches the title exactly: the apostrophe reaches the query
            // intact, and "Kid's books 2" is not counted.
            Assert.Equal(2, db.bsDuplicateCount("Kid's books"));
            // Zero for "Kid" shows the match is on the whole title, not a prefix.
            Assert.Equal(0, db.bsDuplicateCount("Kid"));
        }

        [Fact]
        public void ABookAlreadyOnTheShelfIsNotAddedAgain()
        {
            // bsDuplicateShelf returns the new shelf's id, which is the only field the later shelf
            // calls need.
            AddShlefModel shelf = new AddShlefModel { AddShelfId = db.bsDuplicateShelf(new AddShlefModel { AddShelfTitle = "New", AddShelfSiteID = Site }) };
            Assert.False(db.checkBookExist(shelf, "1001", User, Site));

            db.bsAddBook(shelf, "1001", Site, User);
            // Adding the same book a second time must leave the shelf with one entry.
            db.bsAddBook(shelf, "1001", Site, User);

            Assert.True(db.checkBookExist(shelf, "1001", User, Site));
            Assert.Single(db.getAddshelfBookIds(shelf.AddShelfId));
            // The same book of another site is another book.
            Assert.False(db.checkBookExist(shelf, "1001", User, "26"));
        }

        [Fact]
        public void ShelfListCountsOnlyBooksTheAccountStillHolds()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            // Another reader of the site holds the same book: it is not this shelf's.
            AddBook(Site, "8", "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook(Site, User, "1002", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddShlefModel shelf = new AddShlefModel { AddShelfId = db.bsDuplicateShelf(new AddShlefModel { AddShelfTitle = "New", AddShelfSiteID = Site }) };
            db.bsAddBook(shelf, "1001", Site, User);
            db.bsAddBook(shelf, "1002", Site, User);
            // The sync drops a book the server no longer lists, leaving its shelf entry.
            Exec("DELETE FROM ioffline_site_user_book WHERE dams_id='1002'");

            // bsGetShef fills BookShelfViewModel.Instance.AddShelfColl rather than returning the
            // shelves.
            db.bsGetShef();

            AddShlefModel listed = Assert.Single(BookShelfViewModel.Instance.AddShelfColl);
            // The count is text in parentheses: 1001 counts once even though user 8 holds it too,
            // and 1002 is left out because its link row is gone.
            Assert.Equal("(1)", listed.AddShelfBookCount);
            Assert.Equal(Site, listed.AddShelfSiteID);
        }

        [Fact]
        public void RemovedBookKeepsItsCatalogueEntryWhileAnotherUserHoldsIt()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook(Site, "8", "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddShlefModel shelf = new AddShlefModel { AddShelfId = db.bsDuplicateShelf(new AddShlefModel { AddShelfTitle = "New", AddShelfSiteID = Site }) };
            db.bsAddBook(shelf, "1001", Site, User);

            // User 8 still holds 1001, so this removal may drop only this account's link and shelf
            // entry, not the catalogue row.
            db.removeBookFromTablet("1001", Site, User);

            Assert.Empty(db.getAddshelfBookIds(shelf.AddShelfId));
            Assert.Equal(1, Select("SELECT * FROM ioffline_book WHERE dams_id='1001'").Rows.Count);

            // With the last holder gone, the catalogue row and every link row go as well.
            db.removeBookFromTablet("1001", Site, "8");

            Assert.Equal(0, Select("SELECT * FROM ioffline_book WHERE dams_id='1001'").Rows.Count);
            Assert.Equal(0, Select("SELECT * FROM ioffline_site_user_book").Rows.Count);
        }

        [Fact]
        public void LastReadPageAndChapterAreKeptPerBook()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook(Site, User, "1002", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            // bsUpdateLastReadPage takes no book id and writes to the book set here, so this must
            // be set before the call.
            ReaderViewModel.Instance.Book = new BSBookModel { dams_id = "1001", site_id = 25, user_id = User };

            db.bsUpdateLastReadPage(12, 3);

            // The values come back as a two-item list in the order they were stored; a held book
            // never read and a book that is not held both give 0 and 0.
            Assert.Equal(new List<int> { 12, 3 }, db.bsGetLastRead(Site, "1001", User));
            Assert.Equal(new List<int> { 0, 0 }, db.bsGetLastRead(Site, "1002", User));
            Assert.Equal(new List<int> { 0, 0 }, db.bsGetLastRead(Site, "9999", User));
        }

        [Fact]
        public void ReaderModeAndBrightnessAreStoredForTheBookOnly()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook(Site, User, "1002", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);

            // Mode and brightness are stored as text per site, book and user.
            db.bsUpdateEpubMode(Site, "1001", User, ReaderViewType.SCROLL.Value);
            db.bsUpdateEpubBrightness(Site, "1001", User, "0.7");

            Assert.Equal(ReaderViewType.SCROLL.Value, db.bsGetReaderMode(Site, "1001", User));
            Assert.Equal("0.7", db.bsGetEpubBrightnessLevel(Site, "1001", User));
            // A held book with no mode stored reads back as an empty string.
            Assert.Equal("", db.bsGetReaderMode(Site, "1002", User));
            // A book the user does not hold has no settings, and none are made for it.
            db.bsUpdateEpubMode(Site, "9999", User, ReaderViewType.SCROLL.Value);
            Assert.Equal("", db.bsGetReaderMode(Site, "9999", User));
        }

        [Fact]
        public void SyncDateIsStoredPerSiteAndUnknownSitesStartFromZero()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.READY_TO_DOWNLOAD.Value);
            AddBook("26", User, "2001", BookDownloadStatus.READY_TO_DOWNLOAD.Value);

            // The sync date is stored as text for this one site.
            db.bsupdateSyncDate(Site, "1700000000");

            Assert.Equal("1700000000", db.bsGetSyncDate(Site));
            // GetSyncdate, not bsGetSyncDate, is the reader that gives "0" for a site with no
            // stored date.
            Assert.Equal("0", db.GetSyncdate("99"));
            // Site 26 has an account too, and storing Site's date must leave site 26's date
            // unchanged.
            Assert.NotEqual("1700000000", db.bsGetSyncDate("26"));
        }

        [Fact]
        public void ExpiredAndRemovedBooksLeaveTheDownloadedCountAndPausedOnesStay()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook(Site, User, "1002", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook(Site, User, "1003", BookDownloadStatus.READY_TO_DOWNLOAD.Value);
            // bsUpdateStatus parks interrupted downloads as PAUSE; the downloaded shelf asks for PAUSED.
            db.downloadSetToDownloading("1003", 25, User, "0", "0");
            db.updateBookDownloadStatus("1003", Site, User, BookDownloadStatus.PAUSE.Value, "0", 0);
            // Three means the count takes both completed and paused books.
            Assert.Equal(3, db.BSGetDowloadedBooksCount());

            db.bsUpdateExpiryRemoveStatus(BookDownloadStatus.EXPIRED.Value, Site, "1001", User);
            db.bsUpdateExpiryRemoveStatus(BookDownloadStatus.REMOVED.Value, Site, "1002", User);

            // Marking books expired and removed takes them out of the count, and only the paused
            // 1003 is left.
            Assert.Equal(1, db.BSGetDowloadedBooksCount());
            // The expired status is stored as the text "expired".
            Assert.Equal("expired", Select("SELECT download_status FROM ioffline_site_user_book WHERE dams_id='1001'").Rows[0][0].ToString());
        }

        [Fact]
        public void LogoutRemovesTheAccountAndItsBooksOnly()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook("26", "8", "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddShlefModel shelf = new AddShlefModel { AddShelfId = db.bsDuplicateShelf(new AddShlefModel { AddShelfTitle = "New", AddShelfSiteID = Site }) };
            db.bsAddBook(shelf, "1001", Site, User);

            // Logging out of site 25 must reach the account tables, the catalogue and the shelves,
            // and must not touch site 26.
            db.bsLogout(Site, User);

            // accAccountCheck returns a count as a long, so 0L means no account is left for the
            // site.
            Assert.Equal(0L, db.accAccountCheck(Site));
            Assert.Equal(0, Select("SELECT * FROM ioffline_sites_master WHERE site_id=25").Rows.Count);
            Assert.Equal(0, Select("SELECT * FROM ioffline_book WHERE site_id=25").Rows.Count);
            // The shelf itself stays, but it no longer lists the logged-out account's book.
            Assert.Empty(db.getAddshelfBookIds(shelf.AddShelfId));
            Assert.Equal(1L, db.accAccountCheck("26"));
            Assert.Equal(1, Select("SELECT * FROM ioffline_site_user_book WHERE site_id=26").Rows.Count);
        }

        [Fact]
        public void SubUserLoginClearsOnlyTheInstitutionUsers()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            AddBook("26", "8", "2001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            // User 8 becomes an institution user, and the row added next is the institution's own
            // account on site 26.
            Exec("UPDATE ioffline_user SET usertype=@t WHERE user_id='8'", "@t", AccountType.INSTITUTIONAL_USER.Value);
            Exec("INSERT INTO ioffline_user(user_id, site_id, usertype) VALUES('0', 26, @t)", "@t", AccountType.INSTITUTIONAL.Value);

            // Clears the institution users' data when a sub-user signs in.
            db.subuserLoginDeleteTable();

            Assert.Equal(1L, db.accAccountCheck(Site));
            // Site 26 still has an account because the institution row survives, as the next
            // assertion checks.
            Assert.Equal(1L, db.accAccountCheck("26"));
            Assert.Equal(AccountType.INSTITUTIONAL.Value, Select("SELECT usertype FROM ioffline_user WHERE site_id=26").Rows[0][0].ToString());
            // User 8's books go with the user.
            Assert.Equal(0, Select("SELECT * FROM ioffline_site_user_book WHERE user_id='8'").Rows.Count);
            // The site 25 user is not an institution user, so their single book still counts.
            Assert.Equal("(1)", db.getPublisherBooksCount(Site, User));
        }

        [Fact]
        public void HighlightOnTheServerIsOnlyMarkedForDeletion()
        {
            // Highlight 1 has server id 0, while highlight 2 has server id 55.
            Exec("INSERT INTO ioffline_epub_highlight(highlightId, userid, damsid, site_id, type, serverhighlightid) VALUES(1, @u, '1001', 25, 'H', 0), (2, @u, '1001', 25, 'H', 55)", "@u", User);

            db.epubDeleteHighlight("H", 1);
            db.epubDeleteHighlight("H", 2);

            // A highlight with server id 0 is deleted from the table outright.
            Assert.Null(db.epubGetHighlight(1));
            EpubHighlightModel onServer = db.epubGetHighlight(2);
            Assert.NotNull(onServer);
            // A highlight with a server id stays in the table with its dataStatus set to DELETE.
            Assert.Equal(SyncdataStatus.DELETE.Value, Select("SELECT dataStatus FROM ioffline_epub_highlight WHERE highlightId=2").Rows[0][0].ToString());
        }

        [Fact]
        public void CopyCountHasARowForEveryBookAndKeepsTheTotal()
        {
            // Asking for a book with no stored configuration still returns one row, with the copy
            // count at 0.
            DataTable fresh = db.getCopyConfiguration(25, User, 1001);
            Assert.Equal(1, fresh.Rows.Count);
            Assert.Equal(0L, Convert.ToInt64(fresh.Rows[0]["currentCopy"]));

            // 140 replaces the count rather than adding to it, as the next line reads back exactly
            // 140.
            db.UpdateeLibroCopyCount(25, User, 1001, 140);

            Assert.Equal(140L, Convert.ToInt64(db.getCopyConfiguration(25, User, 1001).Rows[0]["currentCopy"]));
            // The update changes the row the first read gave and does not add another.
            Assert.Equal(1, Select("SELECT * FROM ioffline_book_config").Rows.Count);
        }

        [Fact]
        public void PrintIsAllowedWhenEitherSourceAllowsItWithItsRuleAndOnlyForAHeldBook()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            // Gives the book its configuration row before any print setting is written.
            db.getCopyConfiguration(25, User, 1001);

            db.pdfUpdatePrintEnabled(User, "1001", true, false, "PAGES", "12", "TL");
            // This call passes null rule fields, and printRange below shows they leave the "12" of
            // the first call in place.
            db.pdfUpdatePrintEnabled(User, "1001", false, true, null, null, null);
            // 9999 is not held by this user, so the fact expects no row for it.
            db.pdfUpdatePrintEnabled(User, "9999", true, false, "PAGES", "12", "TL");
            AddBook(Site, User, "1002", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);
            // 1002 gets only the call with null rule fields.
            db.pdfUpdatePrintEnabled(User, "1002", false, true, null, null, null);

            // One row per book, as the PDF reader reads it: print settings allow, pre-entitlement
            // does not, and the refusal leaves the allowance's rule.
            DataTable found = db.pdfPrintEnabled(User, "1001");
            Assert.Equal(1, found.Rows.Count);
            DataRow rights = found.Rows[0];
            Assert.True(Convert.ToBoolean(rights["printEnabled"]));
            Assert.False(Convert.ToBoolean(rights["print_enabled"]));
            Assert.Equal("12", rights["printRange"].ToString());
            Assert.Equal(0, db.pdfPrintEnabled(User, "9999").Rows.Count);
            // A book with no print rule known has no print right.
            Assert.Equal(0, db.pdfPrintEnabled(User, "1002").Rows.Count);
        }

        [Fact]
        public void CopyLimitIsReadWithTheCopyCountAndIsZeroWhereNoneWasStored()
        {
            AddBook(Site, User, "1001", BookDownloadStatus.DOWNLOAD_COMPLETE.Value);

            // The copy limit is stored per user and book.
            db.UpdateCopyLimit(User, "1001", 120);

            Assert.Equal(120L, Convert.ToInt64(db.getCopyConfiguration(25, User, 1001).Rows[0]["copyLimit"]));
            // Book 1002 has no stored limit and no link row, yet a configuration row still comes
            // back, with copyLimit 0.
            Assert.Equal(0L, Convert.ToInt64(db.getCopyConfiguration(25, User, 1002).Rows[0]["copyLimit"]));
        }

        [Fact]
        public void SiteSettingsAreStoredPerAccountAndReadBack()
        {
            // Five flags stored for site 25 and this user.
            db.siteUpdateConfiguration(25, User, true, true, false, false, true);

            DataRow stored = db.siteGetConfiguration(25, User).Rows[0];
            Assert.True(Convert.ToBoolean(stored["bookmarkEnabled"]));
            Assert.False(Convert.ToBoolean(stored["noteEnabled"]));
            Assert.False(Convert.ToBoolean(stored["copyEnabled"]));
            Assert.True(Convert.ToBoolean(stored["printEnabled"]));
            // The settings belong to one account, so user 8 on the same site reads no rows.
            Assert.Equal(0, db.siteGetConfiguration(25, "8").Rows.Count);
        }

        [Fact]
        public void TokenPayloadIsDecodedFromBase64Url()
        {
            // Claims whose base64url form has a '_' (a '/' in base64) and drops two padding letters.
            string claims = "{\"USERID\":\"42\",\"InstitutionId\":\"9\",\"BusinessModel\":\"ELIBRARY\",\"UserName\":\"a>b?cd\"}";
            // Turns the claims into base64url: the padding is dropped and '+' and '/' become '-'
            // and '_', so the parser has to undo both.
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(claims)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // Only the middle segment is read, and the outer two only make the token three
            // dot-separated parts.
            string token = "eyJhbGciOiJIUzI1NiJ9." + payload + ".c2lnbmF0dXJl";

            // The parser returns JSON text, which is deserialized here into the claim fields.
            Scholar_Token_Parser parsed = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(token));

            Assert.Equal("42", parsed.USERID);
            Assert.Equal("a>b?cd", parsed.UserName);
            Assert.Equal("ELIBRARY", parsed.BusinessModel);
            // No token (a build without sign-in tokens) parses to no claims rather than failing.
            Assert.Null(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken("")));
            // A string without the dot-separated parts likewise gives JSON that deserializes to
            // null.
            Assert.Null(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken("not-a-token")));
        }

        [Fact]
        public void NoteTextIsStoredUnreadableAndComesBackUnchanged()
        {
            // Non-ASCII letters, quotes, an ampersand and markup make sure the round trip keeps
            // any character.
            string note = "Ünïcode note: \"quoted\" & <b>bold</b>";

            string stored = StringEncryption.Encode(note);

            // The stored form must not contain the plain word from the note.
            Assert.DoesNotContain("note", stored);
            Assert.Equal(note, StringEncryption.Decode(stored));
            // Encoding null and decoding the result gives an empty string, not null.
            Assert.Equal("", StringEncryption.Decode(StringEncryption.Encode(null)));
        }

        [Fact]
        public void LocalAndServerTimesUseTheSameUnits()
        {
            // The book-open clock check compares times from both within 10000 seconds.
            long local = DateConversion.Instance.convertDate(DateTime.Now.ToString());
            // convertDateGMT(null) gives the current time in the same seconds count as
            // convertDate.
            long gmt = DateConversion.Instance.convertDateGMT(null);

            // Up to 2 seconds allows the clock to move on between the two calls.
            Assert.InRange(gmt - local, 0, 2);
            // The two conversions must undo each other for the same value.
            Assert.Equal(1700000000L, DateConversion.Instance.ConvertToUnixTime(DateConversion.Instance.UnixTimeStampToDateTime(1700000000)));
            // A string that does not parse as a date gives 0.
            Assert.Equal(0L, DateConversion.Instance.convertDate("not a date"));
        }

        [Fact]
        public void UnreadableExpiryDateHasPassedRatherThanMeaningUnlimited()
        {
            // An expiry date that cannot be read.
            long expiry = DateConversion.Instance.convertExpiryDate("not a date");

            // The book-open check takes 0 as "never expires".
            Assert.NotEqual(0L, expiry);
            // The result is earlier than the current time, so a book with an unreadable expiry
            // counts as expired.
            Assert.True(expiry < DateConversion.Instance.convertDateGMT(null));
        }
    }
}
