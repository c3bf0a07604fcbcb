// Stand-in for the ad, analytics and billing SDK: the Sparrow scene object with its configured ad
// placements, one stand-in ad network and a log of tracked events. There is no store here, so a
// purchase is never paid.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The SDK's scene object: one instance, kept across levels, with its ad blocker beside it.
/// </summary>
public class Sparrow : MonoBehaviour
{
	/// <summary>Names of the enabled ad placements.</summary>
	public string[] adPlacements = new string[0];
	/// <summary>Impressions each placement may show in a session; 0 means no limit.</summary>
	public int adQuota = 0;
	public SfAdBlocker _adBlocker;
	/// <summary>Every tracked event and ad impression, in order.</summary>
	public List<string> events = new List<string>();
	
	private static Sparrow _instance;
	private SfLibAdIntegration _network;
	private Dictionary<string, SfLibAdPlacement> _placements = new Dictionary<string, SfLibAdPlacement>();
	
	public static Sparrow GetInstance()
	{
		return _instance;
	}
	
	void Awake()
	{
		// A level loaded again brings its own copy; the first one stays.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
		_network = new SfLibAdIntegration(this);
		if (_adBlocker == null)
			_adBlocker = gameObject.AddComponent<SfAdBlocker>();
	}
	
	public bool IsAdPlacementEnabled(string placement)
	{
		return System.Array.IndexOf(adPlacements, placement) >= 0;
	}
	
	internal SfLibAdPlacement GetAdPlacement(string placement)
	{
		if (!IsAdPlacementEnabled(placement))
			return null;
		SfLibAdPlacement p;
		if (!_placements.TryGetValue(placement, out p))
			_placements[placement] = p = new SfLibAdPlacement(placement, adQuota, _network);
		return p;
	}
	
	/// <summary>The virtual good on the object of that name, or null.</summary>
	public SfVirtualGood VgGetItem(string uid)
	{
		foreach (SfVirtualGood vg in FindObjectsOfType(typeof(SfVirtualGood)))
			if (vg.gameObject.name == uid)
				return vg;
		return null;
	}
	
	public void TrackEvent(string eventName)
	{
		Debug.Log("Sparrow event: " + eventName);
		events.Add(eventName);
	}
	
	public void TrackAdImpression(string placement, string provider, string adType)
	{
		TrackEvent("sf.adImpression:" + placement + ":" + provider + ":" + adType);
	}
	
	/// <summary>No store here: the purchase is answered unpaid and nothing is granted.</summary>
	public void InitiatePurchase(string purchaseId, bool fromPromo)
	{
		TrackEvent("sf.purchase:" + purchaseId + ":unpaid");
	}
	
	public void PromoNotPurchased(bool fromPromo)
	{
		TrackEvent("sf.promoNotPurchased");
	}
}

public static class SfLibAdPlacementManager
{
	/// <summary>The enabled placement of that name on the Sparrow instance, or null.</summary>
	public static SfLibAdPlacement getAdPlacement(string placement)
	{
		Sparrow sf = Sparrow.GetInstance();
		return sf == null ? null : sf.GetAdPlacement(placement);
	}
}

/// <summary>
/// An ad placement: its providers in order of preference and its impressions against the quota.
/// </summary>
public class SfLibAdPlacement
{
	private string _name;
	private int _quota;
	private int _shown;
	private SfLibAdIntegration[] _providers;
	private int _current;
	
	public SfLibAdPlacement(string name, int quota, params SfLibAdIntegration[] providers)
	{
		_name = name;
		_quota = quota;
		_providers = providers;
		foreach (SfLibAdIntegration p in providers)
			p.onShowDone += OnShowDone;
	}
	
	private void OnShowDone(string placement)
	{
		if (placement == _name)
			_shown++;
	}
	
	public bool appliedQuotaLimit()
	{
		return _quota > 0 && _shown >= _quota;
	}
	
	public void resetFirstProvider()
	{
		_current = 0;
	}
	
	public void requestNextProvider()
	{
		_current++;
	}
	
	public SfLibAdIntegration getCurrentIntegrationProvider()
	{
		return _current < _providers.Length ? _providers[_current] : null;
	}
}

/// <summary>
/// The one stand-in ad network: it pays no rewards, caches at once, and shows an ad by writing a
/// line to standard output. It holds an ad back while the Sparrow's ad blocker blocks.
/// </summary>
public class SfLibAdIntegration
{
	public event System.Action<string> onCache;
	/// <summary>Caching never fails here.</summary>
	public event System.Action<string> onCacheFailed { add { } remove { } }
	public event System.Action<string> onShowDone;
	
	private Sparrow _sf;
	private List<string> _cached = new List<string>();
	
	public SfLibAdIntegration(Sparrow sf)
	{
		_sf = sf;
	}
	
	public string getName()
	{
		return "standin";
	}
	
	public bool checkSupport(SfAd.AdType adType, SfAd.Rewards rewards, SfAd.CustomRewards customRewards, string uidVG, int quantityVG)
	{
		return rewards != SfAd.Rewards.Required && customRewards != SfAd.CustomRewards.Required;
	}
	
	public void cacheAd(string placement, SfAd.AdType adType, SfAd.Rewards rewards, SfAd.CustomRewards customRewards, string uidVG, int quantityVG)
	{
		if (!_cached.Contains(placement))
			_cached.Add(placement);
		if (onCache != null)
			onCache(placement);
	}
	
	public bool canShowAd(string placement, SfAd.AdType adType, SfAd.Rewards rewards, SfAd.CustomRewards customRewards, string uidVG, int quantityVG)
	{
		return _cached.Contains(placement) && !_sf._adBlocker.IsBlocked();
	}
	
	public void showAd(string placement, SfAd.AdType adType, SfAd.Rewards rewards, SfAd.CustomRewards customRewards, string uidVG, int quantityVG)
	{
		_cached.Remove(placement);
		System.Console.WriteLine("AD (" + placement + "): " + (adType == SfAd.AdType.Interstitial ? "interstitial" : "more games"));
		if (onShowDone != null)
			onShowDone(placement);
	}
}

public class SfLeaderboardConfig : MonoBehaviour
{
}

public class SfAchievementConfig : MonoBehaviour
{
}
