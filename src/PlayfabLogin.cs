/*
 * Login and sign-up form on Unity UI InputFields that authenticates through the PlayFab client API
 * by email and password only. Both attempts first check input locally with ValidateInput, which
 * reports problems with print instead of the popup, then send the request and call the menu
 * controller on success. OnClientApiCallFailure handles failures from both: a wrong email or
 * password shows a popup, and address or password errors turn the matching field's normal color
 * red.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

public class PlayfabLogin : MonoBehaviour
{
    public InputField emailField;
    public InputField passwordField;
    public InputField passwordConfirmField;
    public MenuNavigationController controller;
    public GameObject alertPopup;

    /// <summary>
    /// Shared case-insensitive pattern, built once for all instances and anchored at both ends,
    /// that the whole email text must match.
    /// </summary>
    static System.Text.RegularExpressions.Regex mailValidator = new System.Text.RegularExpressions.Regex(@"^((([a-z]|\d|[!#\$%&'\*\+\-\/=\?\^_`{\|}~]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])+(\.([a-z]|\d|[!#\$%&'\*\+\-\/=\?\^_`{\|}~]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])+)*)|
        ((\x22)((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(([\x01-\x08\x0b\x0c\x0e-\x1f\x7f]|\x21|[\x23-\x5b]|[\x5d-\x7e]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(\\([\x01-\x09\x0b\x0c\x0d-\x7f]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF]))))*
        (((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(\x22)))@((([a-z]|\d|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(([a-z]|\d|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])([a-z]|\d|-|\.|_|~|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])*([a-z]|\d|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])))\.)+(([a-z]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(([a-z]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])([a-z]|\d|-|\.|_|~|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])*([a-z]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])))\.?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    /// <summary>
    /// Inclusive password bounds: 6 and 100 characters pass.
    /// </summary>
    const int minPassLength = 6;
    const int maxPassLength = 100;

    /// <summary>
    /// Looks up a MenuNavigationController on the same GameObject if none was assigned; without an
    /// email field it stops before setting validation.
    /// </summary>
    void Start()
    {
        if(!controller)
        {
            controller = GetComponent<MenuNavigationController>();
        }
        if(!emailField)
        {
            return;
        }
        emailField.characterValidation = InputField.CharacterValidation.EmailAddress;
    }

    /// <summary>
    /// Validates without a confirmation value, then logs in by email; results go to OnLoginSuccess
    /// or OnClientApiCallFailure.
    /// </summary>
    public void AttemptLogin()
    {
        if (!emailField || !passwordField)
        {
            return;
        }
        string email = emailField.text;
        string pass = passwordField.text;
        if (!ValidateInput(email, pass))
        {
            return;
        }
        var request = new LoginWithEmailAddressRequest
        {
            Email = email,
            Password = pass,
            TitleId = PlayFabSettings.TitleId
        };
        PlayFabClientAPI.LoginWithEmailAddress(request, OnLoginSuccess, OnClientApiCallFailure);
    }

    /// <summary>
    /// Only prints and moves to the menu; this flow loads no player data.
    /// </summary>
    void OnLoginSuccess(LoginResult result)
    {
        print("You made your API call!");
        if(controller)
        {
            controller.LoginToMenu();
        }
    }

    /// <summary>
    /// Only InvalidEmailOrPassword shows a popup. The other listed codes print, and three of them
    /// also recolor a field; codes not listed log the full report as errors.
    /// </summary>
    void OnClientApiCallFailure(PlayFabError error)
    {
        switch (error.Error)
        {
            case PlayFabErrorCode.InvalidEmailOrPassword:
                print("Invalid Email or Password");
                MakePopup("Invalid Email or Password");
                break;
            case PlayFabErrorCode.AccountNotFound:
                print("Account Not Found");
                break;
            case PlayFabErrorCode.InvalidTitleId:
                print("Invalid Title ID");
                break;
            case PlayFabErrorCode.RequestViewConstraintParamsNotAllowed:
                print("Request View Constraint Params Not Allowed");
                break;
            case PlayFabErrorCode.EmailAddressNotAvailable:
                print("Email Address not available");
                // ColorBlock is a struct, so it is copied, changed and assigned back; setting
                // emailField.colors.normalColor directly would not compile.
                ColorBlock temp = emailField.colors;
                temp.normalColor = Color.red;
                emailField.colors = temp;
                break;
            case PlayFabErrorCode.InvalidEmailAddress:
                print("Invalid Email Address");
                temp = emailField.colors;
                temp.normalColor = Color.red;
                emailField.colors = temp;
                break;
            case PlayFabErrorCode.InvalidPartnerResponse:
                print("Invalid Partner Response");
                break;
            case PlayFabErrorCode.InvalidPassword:
                print("Invalid Password");
                temp = passwordField.colors;
                temp.normalColor = Color.red;
                passwordField.colors = temp;
                break;
            case PlayFabErrorCode.InvalidUsername:
                print("Invalid Username");
                break;
            case PlayFabErrorCode.NameNotAvailable:
                print("Name not available");
                break;
            case PlayFabErrorCode.ProfaneDisplayName:
                print("Profane Name");
                break;
            case PlayFabErrorCode.UsernameNotAvailable:
                print("Username not available");
                break;
            default:
                Debug.LogWarning("Something went wrong with your API call.");
                Debug.LogError("Here's some debug information:");
                Debug.LogError(error.GenerateErrorReport());
                break;
        }

    }

    /// <summary>
    /// Registers with email and password only, with no username; validation includes the
    /// confirmation match.
    /// </summary>
    public void AttemptCreateAccount()
    {
        if (!emailField || !passwordConfirmField || !passwordField)
        {
            return;
        }
        string email = emailField.text;
        string pass = passwordField.text;
        string passConfirm = passwordConfirmField.text;
        if (!ValidateInput(email, pass, passConfirm))
        {
            return;
        }
        var request = new RegisterPlayFabUserRequest
        {
            RequireBothUsernameAndEmail = false,
            Email = email,
            Password = pass,
            TitleId = PlayFabSettings.TitleId
        };
        PlayFabClientAPI.RegisterPlayFabUser(request, OnRegisterSuccess, OnClientApiCallFailure);
    }
    /// <summary>
    /// Prints the returned username and moves to the menu.
    /// </summary>
    void OnRegisterSuccess(RegisterPlayFabUserResult result)
    {
        print("You your API call!");
        print("You also registered a new user: " + result.Username);
        if(controller)
        {
            controller.LoginToMenu();
        }
    }

    /// <summary>
    /// Checks run in this order: confirmation, length, then email. The first failure prints and
    /// returns false, and when passConfirm keeps its default the match check is skipped. Example: a
    /// 5-character password fails before the email is checked.
    /// </summary>
    private bool ValidateInput(string email, string pass, string passConfirm = "")
    {
        if(passConfirm != "" && string.Compare(pass, passConfirm) != 0)
        {
            print("Passwords do not match");
            return false;
        }
        if (pass.Length < minPassLength || pass.Length > maxPassLength)
        {
            print("Password needs to be between " + minPassLength + " and " + maxPassLength + " characters long");
            return false;
        }
        if (!mailValidator.IsMatch(email))
        {
            print("Invalid Email address");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Shows text in the shared alert popup; InvalidEmailOrPassword is the only failure that
    /// reaches it.
    /// </summary>
    private void MakePopup(string text)
    {
        alertPopup.SetActive(true);
        alertPopup.GetComponent<Popup>().SetMessageText(text);
    }
}
