using System;
using WinOfflineReader.Json;
using WinOfflineReader.Model;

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
        /// user token without it belongs to an institution when it carries an InstitutionId. Also
        /// sets the matching user-kind flag of OfflineModel (IsInstCommonUser, IsInstSubUser or
        /// IsNormalUser) and clears the other two.
        /// </summary>
        public static string ScholarAccounttype(Scholar_Token_Parser token)
        {
            string type = NORMAL.Value;
            if (token != null && !string.IsNullOrEmpty(Convert.ToString(token.AuthType)))
                type = INSTITUTIONAL.Value;
            else if (token != null && !string.IsNullOrEmpty(Convert.ToString(token.InstitutionId)))
                type = INSTITUTIONAL_USER.Value;
            OfflineModel.Instance.IsInstCommonUser = type == INSTITUTIONAL.Value;
            OfflineModel.Instance.IsInstSubUser = type == INSTITUTIONAL_USER.Value;
            OfflineModel.Instance.IsNormalUser = type == NORMAL.Value;
            return type;
        }

        /// <summary>
        /// True when the token's BusinessModel claim is the e-library model, where books are
        /// checked out and in. Also sets OfflineModel.Elibrary to that and OfflineModel.Enterprise
        /// to whether the claim is the enterprise model (callers call it for these flags alone).
        /// </summary>
        public static bool ScholarBussinessmodel(Scholar_Token_Parser token)
        {
            string model = token != null ? Convert.ToString(token.BusinessModel) : null;
            OfflineModel.Instance.Elibrary = string.Equals(model, "ELIBRARY", StringComparison.OrdinalIgnoreCase);
            OfflineModel.Instance.Enterprise = string.Equals(model, "ENTERPRISE", StringComparison.OrdinalIgnoreCase);
            return OfflineModel.Instance.Elibrary;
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
