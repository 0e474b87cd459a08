/*
 * Drives a TextMeshPro login, sign-up and referral form against the PlayFab client API, and Update
 * picks which attempt to run from formType when Return is pressed. A username login that fails is
 * retried as an email login with the same text. A successful login stores the PlayFab ID, fetches
 * combined player info, writes missing user-data defaults, reads the moodle username, requests
 * player stats and sends a test or live analytics event before calling the menu controller. The
 * referral step probes the typed name with a login call, and the shared otherUserCheck flag lets
 * the common failure handler treat an InvalidUsernameOrPassword result as an accepted referrer,
 * kept in sharedBy until registration succeeds. Most API failures end in OnClientApiCallFailure,
 * which turns error codes into popup text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine.Analytics;
using TMPro;
using UnityEngine.SceneManagement;
using SimpleJSON;


public class PlayFabUserAuthenticationController : MonoBehaviour
{
    /// <summary>
    /// Panels swapped between the referral step and the sign-up step; SkipToCreateAccount and
    /// DelayCreateAccountFields use them without checking, while SwitchBack checks each one.
    /// </summary>
    public GameObject sharedAccountUI;
    public GameObject createAccountUI;
    public GameObject verifyCheckMark;

    /// <summary>
    /// Last text typed in the referrer field; it is copied into sharedBy only when the probe login
    /// fails with InvalidUsernameOrPassword.
    /// </summary>
    public string shareAttempt;
    /// <summary>
    /// Accepted referrer username; OnRegisterSuccess looks that account up only when this is not
    /// empty.
    /// </summary>
    public string sharedBy = "";

    /// <summary>
    /// Set just before the referral probe and cleared at the end of OnClientApiCallFailure, so that
    /// handler can tell a probe failure from a user's own failed login.
    /// </summary>
    private bool otherUserCheck = false;

    private bool playerLoggedAsTestOrLive;
    /// <summary>
    /// Key/value pairs written to PlayFab user data for each key the player does not already have;
    /// see SetNewUserDataDefaults.
    /// </summary>
    Dictionary<string, string> defaultUserData = new Dictionary<string, string>();

    public TMP_InputField sharedUserFieldPro;
    public TMP_InputField usernameFieldPro;
    public TMP_InputField emailFieldPro;
    public TMP_InputField moodleUsernameFieldPro;
    public TMP_InputField passwordFieldPro;
    public TMP_InputField confirmpasswordFieldPro;
    [HideInInspector]
    public TMP_InputField firstNameFieldPro;
    [HideInInspector]
    public TMP_InputField lastNameFieldPro;

    public MenuNavigationController controller;
    public PlayerStats playerStats;
    public PlayerLeaderboard playerLeaderboard;
    public GameObject alertPopup;

    /// <summary>
    /// Inclusive password length bounds used by ValidateInput: 6 and 100 characters pass, while 5
    /// and 101 fail.
    /// </summary>
    const int minPassLength = 6;
    const int maxPassLength = 100;

    /// <summary>
    /// Decides which attempt the Return key triggers in Update; SwitchBack, SkipToCreateAccount and
    /// DelayCreateAccountFields change it as the panels switch.
    /// </summary>
    public FormType formType;
    /// <summary>
    /// Receives the stored moodle username after login or registration, separate from
    /// moodleUsernameFieldPro on the sign-up form.
    /// </summary>
    public TMP_InputField moodleUsernameInput;

    public enum FormType { Login, Signup, Shared };

    void Start()
    {
        if (playerLoggedAsTestOrLive)
        {
            DebugChannelSO.OverrideRaise(this, "Logged!", new Color(0.4296875f, 0.1640625f, 0f), DebugChannelSO.Severity.Log);
        }
        // Falls back to a MenuNavigationController on the same GameObject; if there is none, the
        // success handlers skip the menu step.
        if(!controller)
        {
            controller = GetComponent<MenuNavigationController>();
        }
        // With no email field assigned there is nothing to restrict, so the method stops before
        // setting the validation mode.
        if(!emailFieldPro)
        {
            return;
        }
        emailFieldPro.characterValidation = TMP_InputField.CharacterValidation.EmailAddress;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            switch(formType)
            {
                case FormType.Login:
                AttemptLogin();
                break;
                case FormType.Signup:
                AttemptCreateAccount();
                break;
                case FormType.Shared:
                AttemptVerifySharer();
                break;
            }
        }
    }

    /// <summary>
    /// Treats the typed text as a PlayFab username first; on any failure OnFailedLoginUsername
    /// retries the same text as an email address. Unassigned fields end the method without a
    /// message.
    /// </summary>
    public void AttemptLogin()
    {
        if (!usernameFieldPro || !passwordFieldPro)
        {
            return;
        }
        string username = usernameFieldPro.text;
        string pass = passwordFieldPro.text;
        // Passing null for the confirmation and leaving email at its default skips the match and
        // email checks, so only emptiness, password length and the 3-character username minimum
        // apply.
        if (!ValidateInput(username, pass, null))
        {
            return;
        }
        var request = new LoginWithPlayFabRequest
        {
            Username = username,
            Password = pass,
            TitleId = PlayFabSettings.TitleId
        };
        PlayFabClientAPI.LoginWithPlayFab(request, OnLoginSuccesUsername, OnFailedLoginUsername);
    }

    /// <summary>
    /// Checks the typed referrer name by sending a login request with a fixed password. The success
    /// callback only prints; what matters is the failure path, where OnClientApiCallFailure reads
    /// otherUserCheck to decide whether to accept the name.
    /// </summary>
    public void AttemptVerifySharer()
    {
        shareAttempt = sharedUserFieldPro.text;

        // A blank referrer field moves straight to sign-up, and sharedBy is emptied.
        if(shareAttempt.Length <= 0)
        {
            sharedBy = "";
            SkipToCreateAccount();
            return;
        }

        var usernameExistsCheck = new LoginWithPlayFabRequest
        {
            Username = shareAttempt,
            Password = "IhVpPx8eCeQbUzTiWj",
            TitleId = PlayFabSettings.TitleId,
        };

        // Must be set before the request is sent, because the failure callback runs later and
        // reads this flag.
        otherUserCheck = true;

        PlayFabClientAPI.LoginWithPlayFab(usernameExistsCheck, result => { print("This should not have worked"); }, OnClientApiCallFailure);
    }

    /// <summary>
    /// Reached only when sharedBy was set; the referrer's PlayFab ID, found by username in
    /// OnRegisterSuccess, goes to the cloud-script call.
    /// </summary>
    void OnSharedUserSuccess(GetAccountInfoResult result)
    {
        PlayfabCloudScriptAPI.AfterRegistration(result.AccountInfo.PlayFabId);
    }

    /// <summary>
    /// Returns from sign-up to the referral panel and hides the check mark; each panel reference is
    /// checked first, so an unassigned panel is simply skipped.
    /// </summary>
    public void SwitchBack()
    {
        if(verifyCheckMark)
        {
            verifyCheckMark.SetActive(false);
        }
        if(createAccountUI)
        {
            createAccountUI.SetActive(false);
        }
        if(sharedAccountUI)
        {
            sharedAccountUI.SetActive(true);
        }
        formType = FormType.Shared;
    }

    /// <summary>
    /// Used for a blank referrer field: it shows sign-up at once and, unlike
    /// DelayCreateAccountFields, never shows the check mark.
    /// </summary>
    public void SkipToCreateAccount()
    {
        sharedAccountUI.SetActive(false);
        createAccountUI.SetActive(true);
        formType = FormType.Signup;
    }

    /// <summary>
    /// Started for an accepted referrer: it shows the check mark and switches formType at once,
    /// then swaps the panels after 2 seconds. WaitForSecondsRealtime ignores Time.timeScale, and
    /// because formType changes first, pressing Return during the wait already runs
    /// AttemptCreateAccount.
    /// </summary>
    IEnumerator DelayCreateAccountFields()
    {
        verifyCheckMark.SetActive(true);
        formType = FormType.Signup;

        yield return new WaitForSecondsRealtime(2);

        sharedAccountUI.SetActive(false);
        createAccountUI.SetActive(true);
    }

    
    /// <summary>
    /// Success handler for username login. It sets the title display name from the username field
    /// with no callbacks, then goes on to the shared login steps without waiting for that update.
    /// </summary>
    void OnLoginSuccesUsername(LoginResult result)
    {
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = usernameFieldPro.text
        },
        null,
        null);
        OnLoginSuccess(result);
    }

    void RunQueryParamsHandlers()
    {

    }

    /// <summary>
    /// Shared tail of the username and email logins. The PlayFab ID is stored first because the
    /// DetermineIfTestUser callback compares against it; the info, stats and title-data requests
    /// are asynchronous, so LoginToMenu runs before any of them return.
    /// </summary>
    void OnLoginSuccess(LoginResult result)
    {
        PersistentData.localPlayerData.playFabId = result.PlayFabId;
        RetrieveLocalPlayerInfo();
        RunQueryParamsHandlers();
        playerStats.GetPlayerStats();
        DetermineIfTestUser();
        if (controller)
        {
            controller.LoginToMenu();
        }
    }

    /// <summary>
    /// Requests user data and account info in one call; SetupPlayerInfoInClient handles the result.
    /// </summary>
    void RetrieveLocalPlayerInfo()
    {
        var infoRequest = new GetPlayerCombinedInfoRequest
        {
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
            {
                GetUserData = true,
                GetUserAccountInfo = true
            }
        };
        PlayFabClientAPI.GetPlayerCombinedInfo(infoRequest, SetupPlayerInfoInClient, OnClientApiCallFailure);
    }

    /// <summary>
    /// Writes missing defaults from the combined result, stores the ID and username, then makes a
    /// separate GetUserData call with no key filter to read moodleUsername.
    /// </summary>
    void SetupPlayerInfoInClient(GetPlayerCombinedInfoResult result)
    {
        SetNewUserDataDefaults(result.InfoResultPayload.UserData);
        PersistentData.localPlayerData.playFabId = result.PlayFabId;
        PersistentData.localPlayerData.username = result.InfoResultPayload.AccountInfo.Username;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest()
        {
            PlayFabId = result.PlayFabId,
            Keys = null
        }, getUserDataResult => {
            // Missing data or a missing moodleUsername key only logs, and the input field keeps
            // its current text.
            if (getUserDataResult.Data == null || !getUserDataResult.Data.ContainsKey("moodleUsername"))
            {
                DebugChannelSO.OverrideRaise(this, "No moodleUsername", new Color(0.4296875f, 0.1640625f, 0f), DebugChannelSO.Severity.Log);
            }
            else
            {
                moodleUsernameInput.text = getUserDataResult.Data["moodleUsername"].Value;
            }
        }, error =>
        {
            DebugChannelSO.OverrideRaise(this, new string[] { "Got error retrieving user data:", error.GenerateErrorReport() }, new Color(0.4296875f, 0.1640625f, 0f), DebugChannelSO.Severity.Error);
        });
    }

    /// <summary>
    /// Compares defaultUserData with the player's existing records and uploads only the absent keys
    /// in one UpdateUserData call, so keys already present are not sent. Example: defaults {a, b}
    /// and an existing record {a} send only b; if every default key exists, no request is made.
    /// </summary>
    void SetNewUserDataDefaults(Dictionary<string, UserDataRecord> userData)
    {
        Dictionary<string, string> userDataInsert = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> pair in defaultUserData)
        {
            if (!userData.ContainsKey(pair.Key))
            {
                userDataInsert.Add(pair.Key, pair.Value);
            }
        }
        if(userDataInsert.Count > 0)
        {
            foreach(var keyvalue in userDataInsert)
            {
                DebugChannelSO.OverrideRaise(this, keyvalue.Key + ":" + keyvalue.Value, new Color(0.4296875f, 0.1640625f, 0f), DebugChannelSO.Severity.Log);
            }
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
            {
                Data = userDataInsert
            }, setDefaultResult => { print("success setting new defaults"); }, OnClientApiCallFailure);
        }
    }

    /// <summary>
    /// Runs after a failed username login, whatever the error. It re-reads and re-validates the
    /// fields, then tries the same text as an email address; that attempt's failures go to
    /// OnClientApiCallFailure, so any popup shown comes from the email attempt.
    /// </summary>
    void OnFailedLoginUsername(PlayFabError error)
    {
        if (!usernameFieldPro || !passwordFieldPro)
        {
            return;
        }
        string username = usernameFieldPro.text;
        string pass = passwordFieldPro.text;
        if (!ValidateInput(username, pass, null))
        {
            return;
        }
        var email = username;
        var request = new LoginWithEmailAddressRequest
        {
            Email = email,
            Password = pass,
            TitleId = PlayFabSettings.TitleId
        };
        PlayFabClientAPI.LoginWithEmailAddress(request, OnLoginSuccess, OnClientApiCallFailure);
    }

    /// <summary>
    /// Maps PlayFab error codes to popup text; codes not listed show the full error report.
    /// </summary>
    void OnClientApiCallFailure(PlayFabError error)
    {
        switch (error.Error)
        {
            case PlayFabErrorCode.InvalidEmailOrPassword:
                MakePopup("Invalid Email or Password. Please re-enter your information.");
                break;
            case PlayFabErrorCode.InvalidUsernameOrPassword:
                // While the referral probe is active, this error is taken as accepting the typed
                // referrer: it becomes sharedBy and the sign-up panel follows after the delay.
                if(otherUserCheck)
                {
                    sharedBy = shareAttempt;
                    StartCoroutine(DelayCreateAccountFields());
                }
                else
                {
                    MakePopup("Invalid Username or Password. Please re-enter your information.");
                }
                break;
            case PlayFabErrorCode.AccountNotFound:
                MakePopup("Account Not Found");
                break;
            case PlayFabErrorCode.InvalidTitleId:
                MakePopup("Invalid Title ID");
                break;
            case PlayFabErrorCode.RequestViewConstraintParamsNotAllowed:
                MakePopup("Request View Constraint Params Not Allowed");
                break;
            case PlayFabErrorCode.EmailAddressNotAvailable:
                MakePopup("Email Address not available.  Please try a new one.");
                break;
            case PlayFabErrorCode.InvalidEmailAddress:
                MakePopup("Invalid Email Address.  Please re-enter your information.");
                break;
            case PlayFabErrorCode.InvalidPartnerResponse:
                MakePopup("Invalid Partner Response");
                break;
            case PlayFabErrorCode.InvalidPassword:
                MakePopup("Invalid Password.  Please re-enter your information.");
                break;
            case PlayFabErrorCode.InvalidUsername:
                MakePopup("Invalid Username.  Please re-enter your information.");
                break;
            case PlayFabErrorCode.NameNotAvailable:
                MakePopup("Name not available. Please choose another.");
                break;
            case PlayFabErrorCode.ProfaneDisplayName:
                MakePopup("Profane Name. Choose another");
                break;
            case PlayFabErrorCode.UsernameNotAvailable:
                MakePopup("Username not available. Please choose another.");
                break;
            case PlayFabErrorCode.InvalidParams:
                MakePopup("Invalid username or password. Please re-enter your information.");
                break;
            default:
                MakePopup("Something went wrong. Debug information:" + error.GenerateErrorReport());
                break;
        }
        // Cleared after every handled error, so a later real login failure shows a popup instead
        // of being read as a probe result.
        otherUserCheck = false;
    }

    /// <summary>
    /// Checks the form in this order: the shared ValidateInput checks, a 20-character limit,
    /// letters and digits only, then the email check only when an email was typed. Example: "ab_12"
    /// fails the character rule, and a 21-character name fails the length rule.
    /// </summary>
    public void AttemptCreateAccount()
    {
        if (!emailFieldPro || !usernameFieldPro || !confirmpasswordFieldPro || !passwordFieldPro)
        {
            return;
        }
        string username = usernameFieldPro.text;
        string email = emailFieldPro.text;
        string moodleUsername = moodleUsernameFieldPro.text;
        string pass = passwordFieldPro.text;
        string passConfirm = confirmpasswordFieldPro.text;
        if (!ValidateInput(username, pass, passConfirm))
        {
            return;
        }
        if(username.Length > 20)
        {
            MakePopup("Username has a limit of 20 characters");
            return;
        }
        // The pattern matches any run of characters outside A-Z, a-z and 0-9, so a single space,
        // underscore or accented letter rejects the name.
        if(new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]+").IsMatch(username))
        {
            MakePopup("Username must contain only letters and numbers");
            return;
        }
        // An empty email registers a username-only account; RequireBothUsernameAndEmail set to
        // false lets the request go without one.
        if (email.Length > 0)
        {
            // Passing the email turns on the IsValidEmail step that the first call skipped.
            if (!ValidateInput(username, pass, passConfirm, email))
            {
                return;
            }
            var request = new RegisterPlayFabUserRequest
            {
                RequireBothUsernameAndEmail = false,
                Username = username,
                DisplayName = username,
                Email = email,
                Password = pass,
                TitleId = PlayFabSettings.TitleId
            };
            PlayFabClientAPI.RegisterPlayFabUser(request, OnRegisterSuccess, OnClientApiCallFailure);
        }
        else
        {
            var request = new RegisterPlayFabUserRequest
            {
                RequireBothUsernameAndEmail = false,
                Username = username,
                DisplayName = username,
                Password = pass,
                TitleId = PlayFabSettings.TitleId
            };
            PlayFabClientAPI.RegisterPlayFabUser(request, OnRegisterSuccess, OnClientApiCallFailure);
        }

    }

    /// <summary>
    /// Sends the moodle username through cloud script and copies it into moodleUsernameInput when
    /// one was typed. It then reloads player info and, for a recorded referrer, looks up that
    /// account so OnSharedUserSuccess can pass its ID on. LoginToMenu runs without waiting for
    /// these requests.
    /// </summary>
    void OnRegisterSuccess(RegisterPlayFabUserResult result)
    {
        string moodleUsername = moodleUsernameFieldPro.text;
        RunQueryParamsHandlers();
        if(moodleUsername.Length > 0)
        {
            PlayfabCloudScriptAPI.UpdatePlayerMoodleData(moodleUsername);
            moodleUsernameInput.text = moodleUsername;
        }
        RetrieveLocalPlayerInfo();
        if(sharedBy != "")
        {
            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest
            {
                Username = sharedBy
            }, OnSharedUserSuccess, OnClientApiCallFailure);
        }
        if(controller)
        {
            controller.LoginToMenu();
        }
    }

    /// <summary>
    /// Returns false after showing the first problem found. Empty fields are reported together, for
    /// example "Please enter your username and password" when both are empty. The later checks are
    /// password length, confirmation match, the 3-character username minimum and, when email is not
    /// the "!" default, the address.
    /// </summary>
    bool ValidateInput(string username, string pass, string passConfirm = null, string email = "!")
    {
        string popupText = "Please enter your ";
        bool usedOnce = false;
        if (username.Length <= 0)
        {
            popupText += "username ";
            usedOnce = true;
        }
        if(pass.Length <= 0)
        {
            if(usedOnce)
            {
                popupText += "and ";
            }
            popupText += "password";
            usedOnce = true;
        }
        if(usedOnce)
        {
            MakePopup(popupText);
            return false;
        }
        if (pass.Length < minPassLength || pass.Length > maxPassLength)
        {
            MakePopup("Password needs to be between " + minPassLength + " and " + maxPassLength + " characters long");
            return false;
        }
        // string.Compare with no options is case-sensitive, and only a zero result counts as a
        // match.
        if(passConfirm != null && string.Compare(pass, passConfirm) != 0)
        {
            MakePopup("Passwords do not match");
            return false;
        }
        if(username.Length < 3)
        {
            MakePopup("Username needs to be at least 3 characters");
            return false;
        }
        if(email != "!" && !IsValidEmail(email))
        {
            MakePopup("Not a valid email address ");
            return false;
        }

        return true;
    }

    /// <summary>
    /// MailAddress parsing is the test, and a FormatException means invalid. Only that exception is
    /// caught; AttemptCreateAccount calls this only with a non-empty string.
    /// </summary>
    public bool IsValidEmail(string emailaddress)
    {
        try
        {
            System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(emailaddress);
            return true;
        }
        catch (System.FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Shows the referral explanation in the same popup used for errors.
    /// </summary>
    public void WhatIsThis()
    {
        alertPopup.SetActive(true);
        alertPopup.GetComponent<Popup>().SetMessageText("Each time a friend creates an account using your username, you and your friend will be entered in for a chance to win cool prizes! If a friend reffered you to our game, enter that username in the space provided.");
    }

    /// <summary>
    /// Reuses the single alertPopup object, and a new message replaces any text already shown.
    /// </summary>
    void MakePopup(string text)
    {
        alertPopup.SetActive(true);
        alertPopup.GetComponent<Popup>().SetMessageText(text);
    }

    /// <summary>
    /// Sends "testUser" when this player's PlayFab ID appears in the title data's JSON array, else
    /// "liveUser". If the key is absent, neither event is sent.
    /// </summary>
    private void DetermineIfTestUser()
    {
        var titleDataRequest = new GetTitleDataRequest();
        titleDataRequest.Keys = new List<string> { "testUsers" };
        PlayFabClientAPI.GetTitleData(titleDataRequest, result =>
        {
            if (result.Data.ContainsKey("testUsers"))
            {
                // The value is parsed with SimpleJSON as an array, and each entry is compared with
                // the stored PlayFab ID until the first match. Example: ["A1","B2"] with ID B2
                // sends testUser.
                JSONArray testUsers = JSON.Parse(result.Data["testUsers"]).AsArray;
                bool isTestUser = false;
                for (int i = 0; i < testUsers.Count; ++i)
                {
                    if (testUsers[i] == PersistentData.localPlayerData.playFabId)
                    {
                        isTestUser = true;
                        break;
                    }
                }
                if (isTestUser)
                {
                    Analytics.CustomEvent("testUser");
                }
                else
                {
                    Analytics.CustomEvent("liveUser");
                }
            }
        },
        OnGetTitleDataFailure);
    }

    /// <summary>
    /// Only logs; the login flow has already moved on without this result.
    /// </summary>
    private void OnGetTitleDataFailure(PlayFabError error)
    {
        DebugChannelSO.OverrideRaise(this, new string[] { "Got error getting titleData:", error.GenerateErrorReport() }, new Color(0.4296875f, 0.1640625f, 0f), DebugChannelSO.Severity.Error);
    }
}
