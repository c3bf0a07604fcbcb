/*
 * Per-wheel data record that pairs a WheelCollider with its graphic and holds velocity, skidmark
 * and emission tracking values.
 */
using System;
using Holoville.HOTween;
using UnityEngine;
using Random = UnityEngine.Random;

internal class Wheel {
    public WheelCollider collider;
    public Transform wheelGraphic;
    public Vector3 wheelVelo = Vector3.zero;
    public Vector3 groundSpeed = Vector3.zero;
    public int lastSkidmark = -1;
    public Vector3 lastEmitPosition = Vector3.zero;
    public float lastEmitTime = Time.time;
}
