/*
 * Adds Facebook SDK setup, login, logout and account deletion on top of the inherited device and
 * player authentication. CustomStart begins FB.Init, and CustomInit holds base initialization
 * until FBInitSucceeded sets the static fbInitialized flag. FBLogin asks for read permissions, and
 * its callback stores the access token. If a player is already authenticated, the callback posts
 * the token to the server and saves the returned device player key in prefs. Login, logout and
 * deletion each turn canTick off while they run and back on when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class PMNetworkFB : PMNetworkIAP
{
  protected override void CustomStart()
  {
    // Facebook setup is started ahead of the base start logic, and InitFacebook does nothing if
    // the static flag is already set.
    InitFacebook();
    base.CustomStart();
  }

  protected override IEnumerator CustomInit()
  {
    if (!fbInitialized)
    {
      PMComponent.GetInstance<PMLoadingIndicator>(true, true);
      // Polls once per frame with no timeout, so base init does not run until the Facebook init
      // callback has fired.
      while (!fbInitialized)
        yield return 0;
    }
    yield return this.StartCoroutine(base.CustomInit());
  }

  protected override IEnumerator AttemptLogin()
  {
    yield return this.StartCoroutine(base.AttemptLogin());
  }

  /// <summary>
  /// Removes both the in-memory thumbnail for the current player and the stored "thumbnail" pref,
  /// so no cached avatar copy remains.
  /// </summary>
  protected void ResetAvatar()
  {
    if (PMSharedData.thumbnailCache.ContainsKey(PMSharedData.currentPlayerID))
      PMSharedData.thumbnailCache.Remove(PMSharedData.currentPlayerID);
    if (!PMPlayerPrefs.HasKey("thumbnail"))
      return;
    PMPlayerPrefs.DeleteKey("thumbnail");
  }

  public IEnumerator PostFacebookAccessToken(string token, bool newsletter)
  {
    if (Analytics.Instance)
      Analytics.Instance.SendEventHit("facebook.login", "Facebook Events");
    if (!PMNetworkCore.deviceAuthed)
      yield return this.StartCoroutine(LoginDevice());
    // Checked again because LoginDevice may itself fail to authorize the device.
    if (!PMNetworkCore.deviceAuthed)
    {
      Debug.LogError("Device unauthorized");
    }
    else
    {
      PMNetworkCore.playerAuthed = false;
      WWWForm form = new WWWForm();
      form.AddField("token", token);
      form.AddField("email_opt_in", newsletter ? "true" : "false");
      form.AddField("appID", FB.AppId);
      // Read before the request, so that the avatar is reset only when the player was not already
      // linked to Facebook.
      bool wasConnected = PMSharedData.connectedToFB;
      PMNetworkCore.httpResponse<PMNetworkCore.DeviceKeyData> response = null;
      yield return this.StartCoroutine(this.httpPost<PMNetworkCore.httpResponse<PMNetworkCore.DeviceKeyData>>(PMNetworkCore.BuildURL("a/link_facebook.php"), form, value => response = value, true, () => PMSharedData.currentLevel.Value = string.Empty, null, 0.0f));
      // response stays null unless the post callback assigns it, and that case clears both auth
      // flags.
      if (response == null)
      {
        Debug.LogError("Failed to login user. Null response from server");
        PMNetworkCore.deviceAuthed = false;
        PMNetworkCore.playerAuthed = false;
      }
      else if (response.meta.status == "ok")
      {
        PMNetworkCore.sessionExists = false;
        this.CheckPrefsReset();
        // The new key is stored encoded under "tokenkey", the player ID is stored next to it, and
        // prefs are flushed at once.
        this.tokenKey = response.data.auth.device_player_key;
        PMPlayerPrefs.SetString("tokenkey", PMNetworkCore.Encode(this.tokenKey));
        PMPlayerPrefs.SetString("id", PMSharedData.currentPlayerID);
        PMPlayerPrefs.Save();
        if (!wasConnected)
          this.ResetAvatar();
        PMNetworkCore.playerAuthed = true;
        PMSharedData.currentPlayerID.UpdateListeners();
        yield return this.StartCoroutine(RetrieveUserData());
        this.VerifyBalance(0.0);
        PMNetworkFB.pendingFBToken = null;
        // Checked again because RetrieveUserData can leave the player unauthenticated, and refresh
        // listeners fire only on success.
        if (PMNetworkCore.playerAuthed)
          PMSharedData.refreshPlayerInfo.UpdateListeners();
      }
      else
        PMNetworkCore.playerAuthed = false;
    }
  }

  public IEnumerator LogoutFacebook()
  {
    FB.LogOut();
    this.canTick = false;
    PMNetworkCore.httpGenericData result = null;
    yield return this.StartCoroutine(this.TalkToServer<PMNetworkCore.httpGenericData>("a/logoff_facebook.php", null, null, value => result = value));
    // The player is re-checked only when the server call leaves the Facebook connection cleared.
    if (!PMSharedData.connectedToFB)
    {
      this.ResetAvatar();
      PMNetworkCore.playerAuthed = false;
      yield return this.StartCoroutine(CheckPlayer());
      if (PMNetworkCore.playerAuthed)
        PMSharedData.refreshPlayerInfo.UpdateListeners();
    }
    this.canTick = true;
  }

  public IEnumerator DeleteAccount()
  {
    FB.LogOut();
    this.canTick = false;
    // Wipes stored preferences and then signs in anonymously, which yields a fresh player in place
    // of the deleted one.
    this.ResetPreferences();
    PMNetworkCore.playerAuthed = false;
    yield return this.StartCoroutine(AnonymousLogin(null));
    if (PMNetworkCore.playerAuthed)
      PMSharedData.refreshPlayerInfo.UpdateListeners();
    this.canTick = true;
  }

  private void FBCallback(IResult result)
  {
    Debug.Log(result.RawResult);
  }

  /// <summary>
  /// On success the token is kept in pendingFBToken, and it is posted straight away only if a
  /// player is already authenticated. On error the SDK session is logged out. canTick is restored
  /// on both paths.
  /// </summary>
  private IEnumerator FBLoginCallback(IResult result)
  {
    if (result.Error == null)
    {
      if (FB.IsLoggedIn)
      {
        PMNetworkFB.pendingFBToken = AccessToken.CurrentAccessToken.TokenString;
        if (PMNetworkCore.playerAuthed)
          yield return this.StartCoroutine(PostFacebookAccessToken(AccessToken.CurrentAccessToken.TokenString, this.joinNewsletter));
      }
    }
    else
    {
      Debug.LogError("FBError: " + result.Error);
      FB.LogOut();
    }
    this.canTick = true;
  }

  private void FBHideUnity(bool show)
  {
  }

  private void OnApplicationPause(bool paused)
  {
    // Activation is reported only on resume and only after Facebook has initialized.
    if (paused || !PMNetworkFB.fbInitialized)
      return;
    FB.ActivateApp();
  }

  private void FBInitSucceeded()
  {
    FB.ActivateApp();
    FB.Mobile.FetchDeferredAppLinkData(null);
    PMNetworkFB.fbInitialized = true;
  }

  /// <summary>
  /// Waits two seconds, then requests an app link every half second outside the editor until init
  /// completes. DeepLinkCallback runs onInit when a non-null raw result arrives before the flag is
  /// set. Exceptions are logged only in debug builds.
  /// </summary>
  private IEnumerator InitFailsafe(System.Action onInit)
  {
    yield return new WaitForSeconds(2f);
    while (!PMNetworkFB.fbInitialized)
    {
      try
      {
        if (!Application.isEditor)
          FB.GetAppLink(r => this.DeepLinkCallback(r, onInit));
      }
      catch (System.Exception ex)
      {
        if (Debug.isDebugBuild)
          Debug.LogError(ex.Message);
      }
      yield return new WaitForSeconds(0.5f);
    }
  }

  private void DeepLinkCallback(IAppLinkResult r, System.Action onInit)
  {
    if (r == null || r.RawResult == null || PMNetworkFB.fbInitialized)
      return;
    onInit();
  }

  private void InitFacebook()
  {
    if (PMNetworkFB.fbInitialized)
      return;
    FB.Init(this.FBInitSucceeded, this.FBHideUnity, null);
  }

  public void FBLogin(bool newsletter = false)
  {
    this.canTick = false;
    this.joinNewsletter = newsletter;
    FB.LogInWithReadPermissions(PMNetworkFB.fb_permissions, r => this.StartCoroutine(this.FBLoginCallback(r)));
  }

  public void SendFBInvite(string friendID)
  {
    FB.AppRequest((string) PMSharedData.fullPlayerName + " invites you to play the amazing Players Paradise Slots!", new string[1]{ friendID });
  }

  /// <summary>
  /// These fields are static, so every network component shares the init state, the pending token
  /// and the permission list.
  /// </summary>
  private static List<string> fb_permissions = new List<string>(new string[2]{ "email", "user_friends" });
  private static string pendingFBToken = null;
  private static bool fbInitialized = false;
}
