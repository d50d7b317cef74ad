/*
 * Serializable vehicle geometry: local wheel positions and a two-dimensional vehicle size.
 */
using UnityEngine;
using System;

[Serializable]
public class GeometryInfo {
	public Vector3[] m_wheelsLocalPosition;
	public Vector2 m_vehicleSize;
}
