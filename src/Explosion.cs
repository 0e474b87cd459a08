using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Nothing here starts this coroutine, so the object is not destroyed by this class.
    /// </summary>
    IEnumerator DestroyAfterLoad()
    {
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }
}
