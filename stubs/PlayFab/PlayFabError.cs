// Stand-in for the PlayFab client SDK's errors (PlayFab): PlayFabError, PlayFabErrorCode with the service's numeric codes.
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    /// <summary>The codes the stand-in answers with or the game switches on; numbers as the service documents them.</summary>
    public enum PlayFabErrorCode
    {
        InvalidParams = 1000,
        AccountNotFound = 1001,
        InvalidUsernameOrPassword = 1003,
        InvalidTitleId = 1004,
        InvalidEmailAddress = 1005,
        EmailAddressNotAvailable = 1006,
        InvalidUsername = 1007,
        InvalidPassword = 1008,
        UsernameNotAvailable = 1009,
        NameNotAvailable = 1058,
        NotAuthenticated = 1074,
        InvalidPartnerResponse = 1193,
        ProfaneDisplayName = 1234,
        InvalidEmailOrPassword = 1142,
        RequestViewConstraintParamsNotAllowed = 1303,
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        /// <summary>The endpoint and message, then one line per detail, as the SDK prints them.</summary>
        public string GenerateErrorReport()
        {
            var sb = new StringBuilder();
            if (ApiEndpoint != null)
                sb.Append(ApiEndpoint).Append(": ");
            sb.Append(ErrorMessage);
            if (ErrorDetails != null)
                foreach (var pair in ErrorDetails)
                    foreach (var msg in pair.Value)
                        sb.Append('\n').Append(pair.Key).Append(": ").Append(msg);
            return sb.ToString();
        }
    }
}
