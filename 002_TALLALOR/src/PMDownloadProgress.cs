/*
 * Drives the overlay on one game tile, rechecking only one physics step in six. Start works out
 * the game's name, and FixedUpdate then picks one of three looks. A too-low player level shows the
 * level lock. A game that is uncached and either has a listed bundle or is missing from the build
 * stays locked. In that case the bar shows download progress or a button, or, with no listed
 * bundle, every overlay is hidden. Otherwise the overlay is hidden and the game is playable. Show
 * and Hide remember the last look in state, and progressValue remembers the last slider value, so
 * an unchanged tick rewrites no children. Each branch also sets startGame.locked to match the look
 * it shows.
 */
using UnityEngine;
using PMGameInfo;

public class PMDownloadProgress : MonoBehaviour
{
    public StartGame startGame;
    public bool reversedProgressBar;
    private string gameName;
    /// <summary>
    /// Countdown of physics steps to skip before the next check.
    /// </summary>
    private int delay = 0;
    
    /// <summary>
    /// The last look passed to Show (0, 1 or 2), or 3 after Hide; starting at -1 makes the first
    /// Show or Hide always apply.
    /// </summary>
    private int state = -1;
    
    /// <summary>
    /// The last slider value written; -1 forces the first write, and 1 marks the full bar with its
    /// button showing.
    /// </summary>
    private float progressValue = -1;
    
    // Use this for initialization
    void Start ()
    {
        // A positive GameID takes priority; otherwise the short name is the key into
        // GameInfo.Data.
        if (startGame.GameID > 0)
            gameName = GameInfo.GetGameName(startGame.GameID);
        else
            gameName = GameInfo.Data[startGame.GameShortName].GameName;
    }
    
    void FixedUpdate ()
    {
        if (delay > 0)
        {
            delay --;
            return;
        }
        // After a check, delay is 5, so the next five calls only count it down to 0 and the sixth
        // call checks again.
        delay = 5;

        // checking if player lvl is not low
        if (startGame.GameID > 0 ?
            StartGame.IsLocked(startGame.GameID) : StartGame.IsLocked(startGame.GameShortName))
        {
            // The lock check runs before the bundle checks, so a low-level game shows the lock
            // look even if its bundle is missing.
            startGame.locked = true;
            Show(0);
            if (startGame.GameID > 0)
                SetLevelName(StartGame.LevelName(startGame.GameID));
            else
                SetLevelName(StartGame.LevelName(startGame.GameShortName));
            return;
        }
        
        // checking of already loaded factories bundles
        bool sceneInBuild = Application.CanStreamedLevelBeLoaded(gameName);
        // A scene that is in the build and has no listed bundle falls through to playable even
        // when it is not cached.
        if (!PMBundleLoader.IsCached(gameName) && (
                PMNetworkPlayer.gameBundles.ContainsKey(gameName) ||
                !sceneInBuild
            ))
        {
            // Type 1 shows the progress bar when a bundle is listed. Type 2 hides every overlay
            // child but still leaves the tile locked.
            startGame.locked = true;
            // progress bar or button Play/Get state
            Show(PMNetworkPlayer.gameBundles.ContainsKey(gameName) ? 1 : 2);
            
            // showing download progress if any
            if (PMBundleLoader.IsDownloading(gameName))
            {
                float progress = PMBundleLoader.LoadingProgress(gameName);
                // The slider is written only when the progress changes. With reversedProgressBar,
                // a progress of 0.3 shows as 0.7.
                if (progress != progressValue)
                {
                    progressValue = progress;
                    transform.FindChild("ProgressBar").GetComponent<UISlider>().sliderValue = 
                        reversedProgressBar ? 1 - progress : progress;
                    transform.FindChild("ProgressBar/Button").gameObject.SetActive(false);
                    transform.FindChild("ProgressBar/Text").gameObject.SetActive(true);
                }
            }
            else if (progressValue != 1)
            {
                // When no download is running, the bar is filled and the button replaces the text.
                // The button gets the game name, and progressValue = 1 stops this block from
                // repeating every tick.
                progressValue = 1;
                transform.FindChild("ProgressBar").GetComponent<UISlider>().sliderValue = 1;
                transform.FindChild("ProgressBar/Button").gameObject.SetActive(true);
                transform.FindChild("ProgressBar/Text").gameObject.SetActive(false);
                transform.FindChild("ProgressBar/Button").GetComponent<DownloadBundleButton>().gameName = gameName;
            }
        }
        else // available for play
        {
            startGame.locked = false;
            Hide();
        }

    }
    
    private void Hide()
    {
        // Hide deactivates every child. A later Show of any type differs from 3, so it reapplies
        // its own children.
        if (state == 3) return;
        state = 3;
        for(int i = 0; i < transform.childCount; i++) 
            transform.GetChild(i).gameObject.SetActive(false);
    }

    private void SetLevelName(string name)
    {
        // The name is split on spaces: the first word sets the sprite suffix and the upper-case
        // name label, and the second word fills LevelLabel. For example, "Gold 5" gives sprite
        // reserved-card-gold, label 5 and name GOLD. Missing children are skipped.
        if (name == null) return;
        Transform lvl = transform.FindChild("Level");
        Transform lbl = transform.FindChild("LevelLabel");
        Transform lblName = transform.FindChild("LevelNameLabel");
        if (lvl)
            lvl.GetComponent<UISprite>().spriteName = "reserved-card-" + name.Split(' ')[0].ToLower();
        if (lbl)
            lbl.GetComponent<UILabel>().text = name.Split(' ')[1];
        if (lblName)
            lblName.GetComponent<UILabel>().text = name.Split(' ')[0].ToUpper();
    }
    
    private void Show(int type)
    {
        // The early return means the FindChild lookups run only when the look changes.
        if (type == state) return;
        state = type;
        
        Transform barrier = transform.FindChild("Barrier");
        Transform lvl = transform.FindChild("Level");
        Transform lbl = transform.FindChild("LevelLabel");
        Transform lblName = transform.FindChild("LevelNameLabel");
        
        // Barrier and the level labels are optional and checked for null, but Dark and ProgressBar
        // are looked up without a check.
        if (type == 0) // low level
        {
            if (barrier) barrier.gameObject.SetActive(true);
            if (lvl) lvl.gameObject.SetActive(true);
            if (lbl) lbl.gameObject.SetActive(true);
            if (lblName) lblName.gameObject.SetActive(true);
            transform.FindChild("Dark").gameObject.SetActive(true);
            transform.FindChild("ProgressBar").gameObject.SetActive(false);
        }
        else // all remaining cases
        {
            transform.FindChild("Dark").gameObject.SetActive(false);
            if (barrier) barrier.gameObject.SetActive(false);
            if (lvl) lvl.gameObject.SetActive(false);
            if (lbl) lbl.gameObject.SetActive(false);
            if (lblName) lblName.gameObject.SetActive(false);
            if (type == 1)  // new game
                transform.FindChild("ProgressBar").gameObject.SetActive(true);
            else // no new game
                transform.FindChild("ProgressBar").gameObject.SetActive(false);
        }
    }
}
