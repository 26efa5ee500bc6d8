// Stand-in for the PlayFab client SDK (PlayFab, PlayFab.ClientModels), a sign-in service: accounts,
// user data and account info kept in memory; answers come on the next frame. The first login with a
// username creates that account; a later login with another password fails.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId = "";
    }

    public enum PlayFabErrorCode { InvalidUsernameOrPassword = 1142, NotLoggedIn = 1074 }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public string GenerateErrorReport() => ErrorMessage + " (" + Error + ")";
        public override string ToString() => GenerateErrorReport();
    }

    public class PlayFabAuthenticationContext
    {
        public string PlayFabId;
    }

    public static class PlayFabClientAPI
    {
        class Account
        {
            public string id, username, password;
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
        }

        static readonly List<Account> accounts = new List<Account>();
        static readonly List<Action> answers = new List<Action>();
        static Account current;

        internal static void Reset()
        {
            accounts.Clear();
            answers.Clear();
            current = null;
        }

        internal static void Tick()
        {
            var now = answers.ToList();
            answers.Clear();
            foreach (Action answer in now) answer();
        }

        static void Answer<T>(Func<T> work, Action<T> resultCallback, Action<PlayFabError> errorCallback)
        {
            answers.Add(() =>
            {
                if (current == null) { errorCallback?.Invoke(new PlayFabError { Error = PlayFabErrorCode.NotLoggedIn, ErrorMessage = "Must be logged in to call this method" }); return; }
                T result = work();
                resultCallback?.Invoke(result);
            });
        }

        static void Login(string username, string password, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            answers.Add(() =>
            {
                Account account = accounts.FirstOrDefault(a => a.username == username);
                if (account == null) accounts.Add(account = new Account { id = (accounts.Count + 1).ToString("X16"), username = username, password = password });
                if (account.password != password)
                {
                    errorCallback?.Invoke(new PlayFabError { Error = PlayFabErrorCode.InvalidUsernameOrPassword, ErrorMessage = "Invalid username or password" });
                    return;
                }
                current = account;
                resultCallback?.Invoke(new LoginResult { AuthenticationContext = new PlayFabAuthenticationContext { PlayFabId = account.id } });
            });
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Login(request.Username, request.Password, resultCallback, errorCallback);

        /// <summary>The Google access token names the account.</summary>
        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The stub's request class declares no AccessToken field, so token is null here and
            // each Google login gets the Invalid Google token error on the next tick, unlike the
            // real service.
            string token = request.GetType().GetField("AccessToken")?.GetValue(request) as string;
            if (string.IsNullOrEmpty(token))
                answers.Add(() => errorCallback?.Invoke(new PlayFabError { Error = PlayFabErrorCode.InvalidUsernameOrPassword, ErrorMessage = "Invalid Google token" }));
            else
                Login("google:" + token, "", resultCallback, errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Answer(() => new GetUserDataResult { Request = request, Data = current.data.ToDictionary(p => p.Key, p => new UserDataRecord { Value = p.Value }) }, resultCallback, errorCallback);

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Answer(() =>
            {
                foreach (var pair in request.Data) current.data[pair.Key] = pair.Value;
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Answer(() => new GetAccountInfoResult { AccountInfo = new UserAccountInfo { PlayFabId = current.id, Username = current.username } }, resultCallback, errorCallback);
    }
}

namespace PlayFab.ClientModels
{
    public class PlayFabRequestCommon
    {
        public PlayFabAuthenticationContext AuthenticationContext;
    }

    public class LoginWithPlayFabRequest : PlayFabRequestCommon
    {
        public string Username, Password;
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public bool? CreateAccount;
        public string TitleId;
    }

    public class LoginResult
    {
        public PlayFabAuthenticationContext AuthenticationContext;
    }

    public class GetUserDataRequest : PlayFabRequestCommon { }

    public class UserDataRecord
    {
        public string Value;
    }

    public class GetUserDataResult
    {
        public PlayFabRequestCommon Request;
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
    }

    public class UpdateUserDataResult { }

    public class GetAccountInfoRequest : PlayFabRequestCommon { }

    public class UserAccountInfo
    {
        public string PlayFabId, Username;
    }

    public class GetAccountInfoResult
    {
        public UserAccountInfo AccountInfo;
    }
}
