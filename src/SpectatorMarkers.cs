/*
 * Declares an empty component and a serializable per-player colour and assignment record.
 */
using UnityEngine;

public class SpectatorMarkers : MonoBehaviour
{
}

[System.Serializable]
public class PlayerMarker
{
    public Color markerColor;
    public bool isAssigned;
}
