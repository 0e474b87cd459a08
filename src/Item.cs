/*
 * Base component holding a display name and a level value.
 */
using UnityEngine;
public class Item : MonoBehaviour
{
    #region Variables
    public string _name;
    public int _level;
    #endregion
}
