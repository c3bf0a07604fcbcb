/*
 * Fixed-angle camera that keeps a constant world offset from the car: dx and dz from Awake plus
 * height 20. It looks leadBy units ahead along the car's right axis, and falls back to Spectate
 * while spectating.
 */
using UnityEngine;

public class IsoCamera : CarCameraBase {

	public float angle = 45f;
	public float distance = 10f;
	public float leadBy = 3f;
	
	private float dx;
	private float dz;
	
	public override Vector3 GetInitialPosition()
	{
		Vector3 _offset;
		_offset.x = dx;
		_offset.y = 0;
		_offset.z = dz;
		return target.position + _offset + Vector3.up * height;
	}
	
	public override Quaternion GetInitialRotation()
	{
		return (Quaternion.LookRotation(target.position - GetInitialPosition(), target.forward));
	}

	void Awake()
	{
		base.Awake ();
		height = 20f;
		// With angle 45 and distance 10, dx and dz both come to about 7.07.
		dx = distance * Mathf.Cos(angle * Mathf.Deg2Rad);
		dz = distance * Mathf.Sin(angle * Mathf.Deg2Rad);
	}
	
	void FixedUpdate ()
	{	
	}
	
	void LateUpdate ()
	{
		if(!isSpectating)
		{			
			Vector3 _offset;
			_offset.x = dx;
			_offset.y = 0;
			_offset.z = dz;
			
			transform.position = target.position + _offset + Vector3.up * height;
			transform.LookAt(target.position + target.right * leadBy);
		}
		else
		{
			Spectate();
		}
	}
}
