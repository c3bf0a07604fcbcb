using UnityEngine;

/// <summary>
/// This class is used to avoid triggering several calls to the ad providers in a short period of time.<br>
/// Sometimes an ad is requested simultaneously from several gameobjects in this case,
/// the first would be triggered, but the second wouldn't because a short period of time must be respected between every ad call.
/// 
/// <remarks>
/// Tt is typically used in implementations, but you can also use it if you want to avoid certain things for a certain period of time.
/// </remarks>
/// 
/// <example>
/// The block is imposed by calling Block() and this class controls times only, IsBlocked are for verifying if 
/// you are between that time.
/// <code>
/// if (sf._adBlocker!=null)
/// {
///     if (sf._adBlocker.IsBlocked())
///     {
///         Debug.Log ("ad blocked");
///         _invalid = true;
///     }
/// }
/// </code>
/// </example>
/// </summary>
public class SfAdBlocker : MonoBehaviour
{
	private enum enSTATE
	{ 
		IDLE,
		BLOCKING
	}
	/// <summary>
	/// A Block call takes effect on the next Update; IsBlocked also checks _block so it reports
	/// blocked during that frame gap.
	/// </summary>
	private enSTATE _state = enSTATE.IDLE;
	
	private float _timeToRelease;
	
	/// <summary>
	/// Each Block call while blocking restarts the full period, so repeated shows extend the
	/// cool-down by 50 seconds from the latest one.
	/// </summary>
	private float _releaseTime = 50f; // time to unblock in seconds
	
	private bool _block = false;

	void Start ()
	{
	}
	
	void Update ()
	{
		switch (_state)
		{
			case enSTATE.IDLE:
				if (_block)
				{
					_block = false;
					ResetTimer ();
					_state = enSTATE.BLOCKING;
				}
				break;
			case enSTATE.BLOCKING:
				// realtimeSinceStartup is not affected by Time.timeScale, so the cool-down keeps
				// running while a dialog freezes time.
				if (Time.realtimeSinceStartup >= _timeToRelease) //time to unblock
				{
					_state = enSTATE.IDLE;
				}else
				{
					if (_block)
					{
						_block = false;
						ResetTimer ();
					}
				}
			break;
		}
	}
	
	private void ResetTimer()
	{
		_timeToRelease = Time.realtimeSinceStartup + _releaseTime;
	}
	
	/// <summary>
	/// when this method is called, this will impose a block to the further calls
	/// </summary>
	public void Block()
	{
		_block = true;
	}
	
	/// <summary>
	/// With this method, the programmer can ask this object if it is blocking.
	/// </summary>
	public bool IsBlocked()
	{
		return _block || (_state == enSTATE.BLOCKING);
	}
	
	
}
