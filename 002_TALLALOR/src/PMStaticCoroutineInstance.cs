/*
 * Provides one shared host object: the first read of Instance creates a GameObject carrying this
 * component and keeps it across scene loads. If that object is destroyed, the next read makes
 * another.
 */
using UnityEngine;

public class PMStaticCoroutineInstance : MonoBehaviour
{
    static PMStaticCoroutineInstance instance = null;
    
    public static PMStaticCoroutineInstance Instance
    {
        get
        {
            if (!instance)
            {
                GameObject go = new GameObject("StaticCoroutineInstance");
                instance = go.AddComponent<PMStaticCoroutineInstance>();
    
                DontDestroyOnLoad(go);
            }
            
            return instance;
        }
    }
}
