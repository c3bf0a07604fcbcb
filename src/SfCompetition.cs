/*
 * Runs one inspector-chosen action on Start or on click: it either reports a leaderboards or
 * achievements view as a Sparrow event, or looks up a leaderboard or achievement config by id. The
 * configs are found in the scene on first use and kept in static dictionaries keyed by game object
 * name, shared by every SfCompetition. Awake sets the static instance and clears both
 * dictionaries, so the next lookup rescans the scene. The Sparrow reference is only set in Start,
 * so tracking calls made before any Start has run are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class SfCompetition : MonoBehaviour
{
    public enum ShowMode
    {
        Manual,
        Start,
        OnClick
    }
    public ShowMode showMode;
    
    public enum ActionMode
    {
        Manual,
        ShowLeaderboards,
        ShowLeaderboard,
        ShowAchievements,
        UnlockAchievement
    }
    public ActionMode actionMode;
    
    public string leaderboardID;
    public string unlockAchievement;
    
    /// <summary>
    /// Static caches are built at the first use after an SfCompetition awakes, from the scene
    /// loaded then.
    /// </summary>
    private static Dictionary<string, SfLeaderboardConfig> _lbConfig;  // Leaderboard collection for internal cache
    private static Dictionary<string, SfAchievementConfig> _acConfig;  // Achievement collection for internal cache

    
    /// <summary>
    /// Static and set by whichever instance last ran Start; while it is null, ShowLeaderboards and
    /// ShowAchievements track nothing.
    /// </summary>
    private static Sparrow _sf;                                 //reference to Sparrow SDK
    /// <summary>
    /// The last SfCompetition to run Awake wins; destroying it clears the reference.
    /// </summary>
    private static SfCompetition _instance = null;
    public static SfCompetition GetInstance()
    {
        return _instance;
    }
    
    #region Instance Management
    
    /// <summary>
    /// Keep static reference of this script instance.
    /// </summary>
    void Awake()
    {
        // save instance
        _instance = this;
        // Nulling the caches means configs from an earlier scene are not reused; the next lookup
        // builds them again.
        _lbConfig = null;
        _acConfig = null;
    }
    #endregion
    #region Instance Cleanup
    
    /// <summary>
    /// Clean static reference to this script instance.
    /// </summary>
    /// <remarks>
    /// You can write custom cleanup code here without worry about overriding this method.
    /// </remarks>
    void OnDestroy()
        {

            // remove instance
            if (_instance == this) _instance = null;
        }
    #endregion
    
    void Start ()
    {
        // Tracking depends on this; if Sparrow has no instance yet, it stays null until another
        // Start runs.
        _sf = Sparrow.GetInstance();
        if (showMode == ShowMode.Start)
        {
            DoAction();
        }
    }
    
    void OnClick()
    {
        if (showMode == ShowMode.OnClick)
        {
            DoAction();
        }
    }
    
    /// <summary>
    /// A Manual action does nothing here, and neither does ShowLeaderboard or UnlockAchievement
    /// when its id is null or empty.
    /// </summary>
    private void DoAction()
    {
        if (actionMode == ActionMode.ShowLeaderboards)
        {
            ShowLeaderboards();
        }else if (actionMode == ActionMode.ShowAchievements)
        {
            ShowAchievements();
        }else if (actionMode == ActionMode.ShowLeaderboard && 
                  leaderboardID != null && leaderboardID.Length>0)
        {
            ShowLeaderboard (leaderboardID);
        }else if (actionMode == ActionMode.UnlockAchievement && 
                  unlockAchievement != null && unlockAchievement.Length > 0)
        {
            UnlockAchievement(unlockAchievement);
        }
    }
    public void SubmitScore(int score, string leaderboardID)
    {
        if (_lbConfig == null)
        {
            GetConfigLeaderboards();
        }

        // If the scene has no configs, the dictionary is cached empty rather than null, so later
        // calls skip the lookup without rescanning until the next Awake.
        if (_lbConfig != null && _lbConfig.Count > 0)
        {
            SfLeaderboardConfig lConfig = null;
            // TryGetValue leaves lConfig null when the id is not a key.
            _lbConfig.TryGetValue(leaderboardID, out lConfig);
            if (lConfig != null)
            {
                
            }
        }
    }

    public void ShowLeaderboards ( )
    {
        if (_sf != null)
        {
            _sf.TrackEvent ( "sf.showLeaderboards" );
        }
    }

    public void ShowLeaderboard ( string leaderboardID )
    {
        if (_lbConfig == null)
        {
            GetConfigLeaderboards();
        }

        if (_lbConfig != null && _lbConfig.Count > 0)
        {
            SfLeaderboardConfig lConfig = null;
            _lbConfig.TryGetValue(leaderboardID, out lConfig);
            if (lConfig != null)
            {
            
            }
        }

    }
    public void ShowAchievements ( )
    {
        if (_sf != null)
        {
            _sf.TrackEvent ( "sf.showAchievements" );
        }
    }

    public void UnlockAchievement (string achievementID)
    {
        if (_acConfig == null)
        {
            GetConfigAchievements();
        }

        if (_acConfig != null && _acConfig.Count > 0)
        {
            SfAchievementConfig aConfig = null;
            _acConfig.TryGetValue(achievementID, out aConfig);
            if (aConfig != null)
            {
                
            }
        }
    }


    /// <summary>
    /// Builds the cache once from the loaded scene's active SfLeaderboardConfig objects and returns
    /// that same dictionary on later calls. If two configs sit on game objects with the same name,
    /// Add throws an ArgumentException.
    /// </summary>
    public static Dictionary<string, SfLeaderboardConfig> GetConfigLeaderboards()
    {
        if (_lbConfig == null)
        {
            _lbConfig = new Dictionary<string, SfLeaderboardConfig>();

            SfLeaderboardConfig[] allLbConfigs = FindObjectsOfType (typeof(SfLeaderboardConfig)) as SfLeaderboardConfig[];

            foreach ( SfLeaderboardConfig lConfig in allLbConfigs)
            {
                _lbConfig.Add(lConfig.gameObject.name, lConfig);
            }
        }

        return _lbConfig;
    }

    /// <summary>
    /// Works like GetConfigLeaderboards, but for SfAchievementConfig objects, again keyed by game
    /// object name.
    /// </summary>
    public static Dictionary<string, SfAchievementConfig> GetConfigAchievements()
    {
        if (_acConfig == null)
        {
            _acConfig = new Dictionary<string, SfAchievementConfig>();
            SfAchievementConfig[] allacConfigs = FindObjectsOfType (typeof(SfAchievementConfig)) as SfAchievementConfig[];
            
            foreach ( SfAchievementConfig aConfig in allacConfigs)
            {
                _acConfig.Add(aConfig.gameObject.name, aConfig);
            }
        }

        return _acConfig;

    }
}
