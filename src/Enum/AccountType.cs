using System;
using WinOfflineReader.Json;

namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Account kinds as ioffline_user.usertype stores them: "normal" for a personal account, "CP"
    /// for an institution's own login and "CP-USER" for a user of an institution. The Scholar
    /// methods read them from the claims of a parsed token.
    /// </summary>
    public class AccountType
    {
        public static readonly AccountType NORMAL = new AccountType("normal");
        public static readonly AccountType INSTITUTIONAL = new AccountType("CP");
        public static readonly AccountType INSTITUTIONAL_USER = new AccountType("CP-USER");

        private AccountType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        /// <summary>
        /// A token with an AuthType comes from an institution login (for example "INST_IP"); a
        /// user token without it belongs to an institution when it carries an InstitutionId.
        /// </summary>
        public static string ScholarAccounttype(Scholar_Token_Parser token)
        {
            if (token == null)
                return NORMAL.Value;
            if (!string.IsNullOrEmpty(Convert.ToString(token.AuthType)))
                return INSTITUTIONAL.Value;
            if (!string.IsNullOrEmpty(Convert.ToString(token.InstitutionId)))
                return INSTITUTIONAL_USER.Value;
            return NORMAL.Value;
        }

        /// <summary>
        /// True when the token's BusinessModel claim is the e-library model, where books are
        /// checked out and in.
        /// </summary>
        public static bool ScholarBussinessmodel(Scholar_Token_Parser token)
        {
            return token != null && string.Equals(Convert.ToString(token.BusinessModel), "ELIBRARY", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the token's BusinessModel claim is the classroom model.
        /// </summary>
        public static bool IsClassroomModel(Scholar_Token_Parser token)
        {
            return token != null && string.Equals(Convert.ToString(token.BusinessModel), "CLASSROOM", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The number SyncBookshelfCommand stores as a book's applyrule: 0 for a personal account
        /// (and anything unknown), 1 for an institution, 2 for an institution's user.
        /// </summary>
        public static int intAccountType(string accountType)
        {
            if (accountType == INSTITUTIONAL.Value)
                return 1;
            if (accountType == INSTITUTIONAL_USER.Value)
                return 2;
            return 0;
        }
    }
}
