using UnityEngine;

/// <summary>
/// This class helps the developers to integrate ad placements established in DevTools  
/// </summary>
public class SfAd : MonoBehaviour
{
    /// <summary>
    /// this enum sets the way the ad will be shown
    /// </summary>
    public enum AdShowMode
    {
        Manual,             //Show the ad mannually, see SfAd.ShowAd()
        Start,              //Show the ad at the beginning of the game
        OnClick,            //Show the ad when the gameobject is clicked, it is NGUI compatible
        /// <summary>
        /// AppResume is declared but no branch in this class acts on it; Update only treats Start
        /// specially, so AppResume behaves like Manual.
        /// </summary>
        AppResume
    }
    public AdShowMode adShowMode = AdShowMode.Start;

    /// <summary>
    /// it defines the kind of ad it is
    /// </summary>
    public enum AdType
    { 
        Interstitial,
        MoreApps
    }
    public AdType adType;

    /// <summary>
    /// name of the ad placement
    /// </summary>
    public string placement = "main";

    /// <summary>
    /// if true, the ad will be cached before the ad is requested.<br>
    /// Caching the ad is recommended in order to show the ad faster when it is requested, not all ad networks support this.
    /// </summary> 
    public bool cacheOnStart = true;
    
    /// <summary>
    /// it defines if the ad should provides rewards (typically in the form of virtual currency)
    /// </summary> 
    public enum Rewards
    {
        Off,            //ads will not reward
        Optional,       //ads will reward if it is configured and supported
        Required        //ads will reward, a third party network must be configured and supported
    }
    public Rewards rewards;

    
    /// <summary>
    /// If the end-user who has seen the ad, can actually receive a reward from the developer in the form of virtual good that is known by the developer<br>
    /// The virtual good is described in the inspector. It means that the virtual good stated in the following settings would be rewarded to the end-user. 
    /// </summary> 
    public enum CustomRewards
    {
        Off,            //No custom reward, this is the default mode
        Optional,       //Custom reward will be given if supported
        Required        //Custom reward will be given, if the network doesn't support able to do so, another ad provider
                        //will be taken into account for this ad placement.
    }
    public CustomRewards customRewards;
    public string customRewardItem;
    public int customRewardQuantity;
    
    private Sparrow sf; //reference for Sparrow singleton object
    private SfLibAdPlacement _adPlacement = null;       //holds all the settings, parameters and reference to ad providers
    private SfLibAdIntegration _currentProvider = null; //a referece to the current integrated ad provider, an ad that has been cached or 
                                                        //it is being cached
    /// <summary>
    /// If this boolean is true, this ad would not work, either the placement doesn't exist or all ad providers will not support this ad
    /// </summary>
    public bool invalid = false;
    
    
    private string uidVG;   //unique id of the virtual good
    private int quantityVG; //amount of virtual good
    
    /// <summary>
    /// Captured once per Init; AppliedQuotaLimit reports this snapshot, not the placement's live
    /// quota.
    /// </summary>
    private bool hadQuotaLimit = false;
    
    //states of this class' state machine, STATE_INVALIDATED state can be reached from any
    //other state
    private enum enSTATES
    { 
        STATE_LIMBO,            //initial state, active config and validations are done on this stage
        STATE_INITIALIZED,      //This state indicates that the ad/gameobject is good to work
        STATE_CACHING,          //trying to cache the ad
        STATE_TRYING_TO_SHOW,   //an attempt to show the ad is being made
        STATE_FINDING_PROVIDER, //just after an attempt to cache or to show, the current provider could not
                                //cached the ad or did not show it, but there is another provider available.
                                //we try again to cache or show the ad with a different provider
        STATE_SHOWING,          //the ad is being shown
        
        STATE_INVALIDATED       //an error occurred invalidating the ad. A show or cache request can reactivate the ad. Should release every resource at this stage.
    }

    
    
    //conditions and internal logic that are affected by request from this class' public members.
    private enSTATES _state = enSTATES.STATE_LIMBO;
    /// <summary>
    /// Request flags are only consumed by Update, so ShowAd and CacheAd take effect on the next
    /// frame at the earliest and repeated calls before then collapse into one request.
    /// </summary>
    private bool _showAd;
    private bool _cacheAd;
    private bool _nextCacheProvider;
    /// <summary>
    /// Set by the provider's cache callback; together with _showAfterCache it decides whether
    /// STATE_CACHING moves on to showing.
    /// </summary>
    private bool _cached;
    private bool _showAfterCache;
    
    /// <summary>
    /// this method triggers an ad request, this causes that the ad is shown or cached.
    /// </summary>
    public void CacheAd()
    {
        Debug.Log(this.gameObject.name + " - Cache request!");
        _cacheAd = true;
    }
    
    /// <summary>
    /// this method triggers an ad request, this causes that the ad is shown or cached.
    /// </summary>
    public void ShowAd()
    {
        _showAd = true;
    }
    
    /// <summary>
    /// This your delegate functions should look like to be able to subscribe to OnInit, OnCache, OnCacheFailed
    /// </summary>
    public delegate void AdEvent();
    
    /// <summary>
    /// This event is triggered when this ad has been setup and it is ready to work
    /// </summary>
    public event AdEvent OnInit;

    /// <summary>
    /// This event is triggering when the ad has been cached by the ad network
    /// </summary>
    public event AdEvent OnCache;

    /// <summary>
    /// This event is triggering when the ad has failed to be cached and there is no other ad network available
    /// </summary>
    public event AdEvent OnCacheFailed;
    
    

    /// <summary>
    /// Start
    /// </summary>
    void Start ()
    {   
    }

    /// <summary>
    /// Initializes the SfAd class
    /// </summary>
    private void Init()
    {
        sf = Sparrow.GetInstance();
        if (sf == null)
        {
            Debug.LogWarning("No Sparrow instance available!");
            this.invalid = true;
        }
        else
        {
            Debug.Log(this.gameObject.name+" - Sparrow is good");
            
            // Verify placement exists
            if (sf.IsAdPlacementEnabled(placement))
            {
                Debug.Log(this.gameObject.name+" - Placement enabled");
                _adPlacement = SfLibAdPlacementManager.getAdPlacement(placement); 
                if (_adPlacement != null)
                {
                    Debug.Log(this.gameObject.name+" - Placement valid");
                    // Rewinds the provider list so a retry does not begin at whatever provider a
                    // previous attempt stopped on.
                    _adPlacement.resetFirstProvider();
                    hadQuotaLimit = _adPlacement.appliedQuotaLimit();
                    if (!hadQuotaLimit)
                    {
                        _currentProvider = _adPlacement.getCurrentIntegrationProvider();
                        if (_currentProvider != null)
                        {
                            Debug.Log (this.gameObject.name+" "+ _currentProvider.getName() +" - provider is good");

                            // Hooked before any cache or show call so callbacks arriving during
                            // those calls are not missed; releaseCurrentProvider must undo every
                            // subscription added here.
                            hookCurrentProvider();

                            // Custom reward 
                            uidVG = customRewardItem;
                            quantityVG = customRewardQuantity;
                            if (customRewards != SfAd.CustomRewards.Off)
                            {
                                if (uidVG == null || uidVG.Length == 0)
                                {
                                    Debug.LogWarning("Custom reward item not set!");
                                }
                            }
                            if (uidVG != null && uidVG.Length > 0)
                            {
                                SfVirtualGood vg = sf.VgGetItem(uidVG);
                                if (vg == null)
                                {
                                    Debug.LogWarning("Virtual Good item doesn't exist.");
                                    // An unknown item is dropped so the provider is asked for no
                                    // custom reward, unless custom rewards are Required, in which
                                    // case the ad is invalidated.
                                    uidVG = null;
                                    quantityVG = 0;
                                    if (customRewards == SfAd.CustomRewards.Required)
                                    {
                                        this.invalid = true;
                                        if (OnInit!=null) OnInit();
                                        return;
                                    }
                                }
                            }
                            
                            // Verify the provider in the spectated conditions.
                            if (!_currentProvider.checkSupport(this.adType, this.rewards, this.customRewards, uidVG, quantityVG))
                            {
                                Debug.LogWarning("Not Supported - reward:" + this.rewards + " - customRewards:" + this.customRewards);
                                // nextProvider recurses past every unsupported provider, so on
                                // return _currentProvider is either supported or null.
                                nextProvider();
                                
                                // if there are no providers
                                if (_currentProvider == null)
                                {
                                    Debug.LogWarning("Out of ad providers");
                                    _cacheAd = false;
                                    _showAd = false;
                                    this.invalid = true;
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("No ad provider found for placement: " + this.placement);
                            this._cacheAd = false;
                            this._showAd = false;
                            this.invalid = true;
                        }
                    }else
                    {
                        Debug.Log ("Quota limit reached");
                        this._cacheAd = false;
                        this._showAd = false;
                        this.invalid = true;
                    }
                }
                else
                {
                    Debug.LogWarning("Unknown ad placement: " + this.placement);
                    this.invalid = true;
                }
            }else
            {
                this.invalid = true;
                Debug.LogWarning("Ad Placement disabled or Empty.");
            }
        }
        
        // OnInit fires even when Init has just invalidated the ad, so listeners must check the
        // invalid field.
        if (OnInit!=null)
        {
            OnInit();
        }
        Debug.Log(this.gameObject.name+" - initialized");
    }
    
    /// <summary>
    /// Update
    /// </summary>
    void Update ()
    {
        switch (_state)
        {
            case enSTATES.STATE_LIMBO:
                //only once, every ad placement available will pass through this state, and will shortly go
                //to the next state.
                this.Init();
                // Init can set invalid without returning early, so this flag, not the state,
                // decides the next step.
                if (this.invalid==false)
                {
                    if (this.adShowMode==AdShowMode.Start)
                    {
                        // Start mode always caches first and shows as soon as the cache callback
                        // arrives.
                        _showAfterCache = true;
                        ChangeState(enSTATES.STATE_CACHING);
                    }else
                    {
                        if (this.cacheOnStart)
                        {
                            _showAfterCache = false;
                            ChangeState(enSTATES.STATE_CACHING);
                        }else
                        {
                            _state = enSTATES.STATE_INITIALIZED;
                        }
                    }
                }else
                {
                    Debug.Log(this.gameObject.name+" - Invalidated");
                    _state = enSTATES.STATE_INVALIDATED;
                }
            break;
            
            case enSTATES.STATE_INVALIDATED:
            
                //if there is any request for showing or caching the ad, this ad will try again
                //to resolve valid providers, but the placement is not capable of
                //providing us with one or a placement with this name does not exist
                //we enter this state over and over.
                if (_showAd || _cacheAd)
                {
                    // Clearing invalid here lets Init run again; the pending request flags stay
                    // set and are handled once the ad reaches STATE_INITIALIZED or STATE_CACHING.
                    this.invalid = false;
                    releaseCurrentProvider();
                    _state = enSTATES.STATE_LIMBO;
                }
                
            break;
            
            case enSTATES.STATE_INITIALIZED:
                if (_showAd)
                {
                    _showAd = false;
                    _showAfterCache = true;
                    ChangeState(enSTATES.STATE_CACHING);
                }else
                {
                    if (_cacheAd)
                    {
                        _cacheAd = false;
                        _showAfterCache = false;
                        ChangeState(enSTATES.STATE_CACHING);
                    }
                }
                    
            break;
            
            case enSTATES.STATE_TRYING_TO_SHOW:
                // Show returns 1 on success, -3 when the provider cannot show now and another may
                // be tried, and any other value ends in STATE_INVALIDATED.
                switch (Show())
                {
                    case 1:
                        _state = enSTATES.STATE_SHOWING;
                    break;
                    
                    case -3:
                        _state = enSTATES.STATE_FINDING_PROVIDER;
                    break;
                    
                    default:
                        _state = enSTATES.STATE_INVALIDATED;
                    break;
                }
            break;
            
            case enSTATES.STATE_FINDING_PROVIDER:
                nextProvider();
                if (_currentProvider!= null)
                {
                    _state = enSTATES.STATE_TRYING_TO_SHOW;
                }else
                {
                    _state = enSTATES.STATE_INVALIDATED;
                }
                
            break;
            
            case enSTATES.STATE_CACHING:
                
                // A ShowAd request while caching skips waiting for the cache and tries to show
                // straight away.
                if (_showAd || (_cached && _showAfterCache) )
                {
                    _cached = false;
                    _showAfterCache = false;
                    _showAd = false;
                    _state = enSTATES.STATE_TRYING_TO_SHOW;
                }else
                {

                    // Set by onCacheFailedIntegration; handled here on the frame after the
                    // callback instead of inside it, so provider switching never runs from within
                    // a provider event.
                    if (_nextCacheProvider)
                    {
                        _nextCacheProvider = false;
                        nextProvider();
                        if (_currentProvider != null)
                        {
                            Cache();
                        }else
                        {
                            // Fired only when every provider has failed to cache.
                            if (OnCacheFailed != null)
                                OnCacheFailed();
                            
                            _state = enSTATES.STATE_INVALIDATED;
                        }
                    }
                    else if (this.invalid)
                    {
                        _state = enSTATES.STATE_INVALIDATED;
                    }
                }
            break;
            
            case enSTATES.STATE_SHOWING:
                // onShowDoneIntegration sets invalid, so a finished ad passes through
                // STATE_INVALIDATED and a later request rebuilds it from STATE_LIMBO.
                if (this.invalid)
                    _state = enSTATES.STATE_INVALIDATED;
                else{
                    if (_showAd || _cacheAd)
                    {
                        releaseCurrentProvider();
                        _state = enSTATES.STATE_LIMBO;
                    }
                }
            break;
            
        }
    }
    
    /// <summary>
    /// changes the state of this ad, sometimes internal logic is executed as well.
    /// </summary>
    /// <param name="newState">New state.</param>
    private void ChangeState(enSTATES newState)
    {
        switch (newState)
        {
            case enSTATES.STATE_CACHING:
                Debug.Log(this.gameObject.name+" - caching");
                // Clearing both flags before Cache keeps a result left over from an earlier
                // attempt from being taken for this one; a pending cache request is taken up here.
                _cached = false;
                _nextCacheProvider = false;
                _cacheAd = false;
                Cache ();
            break;
        }
        
        //finally, the state is changed
        _state = newState;
    }
    
    /// <summary>
    /// OnDestroy
    /// </summary>
    void OnDestroy()
    {
        releaseCurrentProvider();
    }
    
    /// <summary>
    /// This method indicates if the quota limit of the ad placement was reached when the ad was initialized.
    /// </summary>
    public bool AppliedQuotaLimit()
    {
        return hadQuotaLimit;
    }
    
    private void Cache()
    {
        Debug.Log("Cache");
        // Only reached with a null provider when invalid is true, so this check guards the
        // provider call below.
        if (this.invalid)
        {
            Debug.Log ("Cache invalid");
            if (OnCacheFailed!=null)
            {
                Debug.Log ("Cache failed");
                OnCacheFailed();
            }
            
        }else
        {
            _currentProvider.cacheAd(this.placement,this.adType, this.rewards, this.customRewards, uidVG, quantityVG);
        }
    }

    
    /// <summary>
    /// triggers the show when the adShowMode is OnClick.
    /// </summary>
    void OnClick()
    {
        if (this.adShowMode == AdShowMode.OnClick)
        {
            this.ShowAd ();
        }
    }
    
    
    private int Show()
    {

        if (this.invalid)
        {
            return -1;
        }
        
        if (sf == null)
        {
            return -2;
        }   
        
        if (!sf.IsAdPlacementEnabled(placement))
        {
            return -4;
        }
        
        if (_currentProvider.canShowAd(this.placement,this.adType, this.rewards, this.customRewards, uidVG, quantityVG))
        {

            // The cast relies on Interstitial being the first enum value; every other type is
            // tracked as "moregames".
            sf.TrackAdImpression(this.placement,_currentProvider.getName(), (int)adType == 0?"interstitial":"moregames");
            _currentProvider.showAd(placement,this.adType, this.rewards, this.customRewards, uidVG, quantityVG);
            
            //
            // block other ad requests for a short period of time
            //
            
            sf._adBlocker.Block();
            
            return 1;
        }
        return -3;
    }
    
    private double getEncodedProvider(string prov)
    {
        double prov_code = 0;
        for (int i=0;i<prov.Length; i++)
        {
            System.Char t = prov[i];
            // Each character is shifted left by its index and added, e.g. "ab" gives 97 + (98 <<
            // 1) = 293.
            prov_code += t  << i;
            
        }
        Debug.Log("CODE AD-PROVIDER: "+prov+"="+prov_code);
        return prov_code;
    }
    
    private string rewardsString(SfAd.Rewards rwd)
    {
        switch (rwd)
        {
            case Rewards.Off:
                return "off";
            case Rewards.Optional:
                return "optional";
            case Rewards.Required:
                return "required";
        }
        // Not reached for the declared enum values; returned only for a value cast from an
        // undeclared number.
        return string.Empty;
    }
    
    private string customRewardsString(SfAd.CustomRewards rwd)
    {
        switch (rwd)
        {
            case CustomRewards.Off:
                return "off";
            case CustomRewards.Optional:
                return "optional";
            case CustomRewards.Required:
                return "required";
        }
        return string.Empty;
    }
    
    /// <summary>
    /// This method is used to reclaim the current provider. This is typically used when there is a need to switch the ad network.
    /// </summary>
    private void releaseCurrentProvider()
    {
        if (_currentProvider != null)
        {
            // Unsubscribing before dropping the reference keeps an old provider's late callbacks
            // from reaching this ad after a switch.
            _currentProvider.onCache        -= onCacheIntegration;
            _currentProvider.onCacheFailed  -= onCacheFailedIntegration;
            _currentProvider.onShowDone     -= onShowDoneIntegration;
            _currentProvider = null;
        }
    }
    
    /// <summary>
    /// This method is used to hook the event listeners of a provider. This is typically used after getting a reference of an ad network.
    /// </summary>
    private void hookCurrentProvider()
    {
        
        _currentProvider.onCache        += onCacheIntegration;
        _currentProvider.onCacheFailed  += onCacheFailedIntegration;
        _currentProvider.onShowDone     += onShowDoneIntegration;
    }

    /// <summary>
    /// This method is used to switch the ad network to next one. 
    /// </summary>
    private void nextProvider()
    {
        releaseCurrentProvider ();
        _adPlacement.requestNextProvider();
        _currentProvider = _adPlacement.getCurrentIntegrationProvider();
        if (_currentProvider!=null)
        {
            hookCurrentProvider();
            if (!_currentProvider.checkSupport(this.adType, this.rewards, this.customRewards, uidVG, quantityVG))
            {
                // Recursion depth grows with the number of consecutive unsupported providers in
                // the placement.
                nextProvider();
            }
        }else
        {
            Debug.Log ("Out of ad providers for placement: " + this.placement);
            // Running out of providers marks the ad invalid, which the state machine turns into
            // STATE_INVALIDATED.
            this.invalid = true;
        }
    }

    #region Ad Networks Event Handlers

    /// <summary>
    /// This event is called when the ad has been cached by the network
    /// </summary>
    /// <param name="epl">Name of the ad placement</param>
    private void onCacheIntegration(string epl)
    {
        Debug.Log (this.gameObject.name + " - cache success!");
        if (this.invalid)
        {
            return;
        }
        Debug.Log (this.gameObject.name + " - cache success!!");
        Debug.Log (this.gameObject.name + " - epl: " + epl +" - placement: "+this.placement);
        // Providers can be shared between placements, so callbacks for other placement names are
        // ignored.
        if (this.placement.CompareTo(epl) == 0)
        {
            _cached = true;
            Debug.Log (this.gameObject.name + " - cache success!!!");
            if (OnCache!=null)
            {
                OnCache();
            }
        }
    }
    
    /// <summary>
    /// This event is called when the provider has failed to cache the ad
    /// </summary>
    /// <param name="epl">Name of the ad placement</param>
    private void onCacheFailedIntegration(string epl)
    {
        if (this.invalid)
        {
            return;
        }
        if (this.placement.CompareTo(epl)==0)
        {
            _nextCacheProvider = true;
        }
    }
    
    /// <summary>
    /// This event is called when the ad has been shown
    /// </summary>
    /// <param name="epl">Name of the ad placement</param>
    private void onShowDoneIntegration(string epl)
    {
        if (this.invalid)
        {
            return;
        }
        if (this.placement.CompareTo(epl)==0)
        {
            // Releasing here means a completed show never reuses this provider; the next request
            // starts again from the first one.
            releaseCurrentProvider();
            this.invalid = true;
        }
    }
    #endregion
}
