/*
 * Controls whether editor helper objects show in the hierarchy, reapplied on every inspector
 * change according to hideChildObjects. HideChildren and UnhideChildren walk the transform tree
 * with mirrored rules. Direct children of a parent tagged StartFinish or TrackManager, and any
 * child named Pivot or Icon, switch between HideInHierarchy and None. A child switched this way is
 * not descended into.
 */
using UnityEngine;

[ExecuteAlways]
public class HideTransforms : MonoBehaviour
{
    public bool hideChildObjects = true;

    void OnValidate()
    {
        // Runs on every inspector edit, so the current value of the checkbox is reapplied each
        // time.
        if (hideChildObjects)
        {
            HideChildren(this.transform);
        }

        else
        {
            UnhideChildren(this.transform);
        }
    }

    void HideChildren(Transform sourceObj)
    {
        foreach (Transform child in sourceObj)
        {
            if ((sourceObj.tag == "StartFinish") || (sourceObj.tag == "TrackManager"))
            {
                // Only children whose flags are exactly None are switched, so objects with any
                // other flags are left alone.
                if (child.hideFlags == HideFlags.None)
                {
                    child.hideFlags = HideFlags.HideInHierarchy;
                    continue;
                }
            }

            if ((child.name == "Pivot") || (child.name == "Icon"))
            {
                if (child.hideFlags == HideFlags.None)
                {
                    child.hideFlags = HideFlags.HideInHierarchy;
                    continue;
                }
            }
            
            if ((child.name != "Pivot") || (child.name != "Icon"))
            {
                // A child that reaches this point and has children of its own is walked
                // recursively, so matches deeper in the tree are handled as well.
                if (child.childCount > 0)
                {
                    HideChildren(child);
                }
            }
        }
    }

    void UnhideChildren(Transform sourceObj)
    {
        foreach (Transform child in sourceObj)
        {
            if ((sourceObj.tag == "StartFinish") || (sourceObj.tag == "TrackManager"))
            {
                // Only children flagged HideInHierarchy are restored, which mirrors the check in
                // HideChildren.
                if (child.hideFlags == HideFlags.HideInHierarchy)
                {
                    child.hideFlags = HideFlags.None;
                    continue;
                }
            }

            if ((child.name == "Pivot") || (child.name == "Icon"))
            {
                if (child.hideFlags == HideFlags.HideInHierarchy)
                {
                    child.hideFlags = HideFlags.None;
                    continue;
                }
            }

            if ((child.name != "Pivot") || (child.name != "Icon"))
            {
                if (child.childCount > 0)
                {
                    UnhideChildren(child);
                }
            }
        }
    }
}
