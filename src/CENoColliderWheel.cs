/*
 * Per-wheel data for a wheel with no collider: graphic transforms, drive and steer flags, velocity
 * and ground values, skidmark bookkeeping and a smoke particle system; the finalizer clears its
 * references.
 */
using UnityEngine;

public class CENoColliderWheel {
    public Transform wheelGraphicTransform;
    public Transform wheelGraphicTransformParent;
    public Transform tireGraphicTransform;
    public bool isDriveWheel;
    public bool isSteerWheel;

    public Vector3 wheelVelocity = Vector3.zero;
    public Vector3 groundSpeed = Vector3.zero;
    public float lastEmitDuration;
    public int lastSkidmark = -1;
    public int consecutiveSkidmarkRequest = 0;
    public ParticleSystem skidmarkSmoke;
    public Vector3 lastGroundNormal;

    ~CENoColliderWheel() {
        wheelGraphicTransform = null;
        wheelGraphicTransformParent = null;
        tireGraphicTransform = null;
        skidmarkSmoke = null;
    }
}
