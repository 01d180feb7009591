using UnityEngine;

/// <summary>
/// Rescales this transform each frame so it fills the parent UI camera's view.
/// </summary>
public class PMFullScreen : PMComponent {
    private Camera uicamera;
    
    void Start() {
        uicamera = GetComponentInParent<Camera>();
        // Called at once so the first frame already has the right size.
        Update();
    }
    
    void Update() {
        if (uicamera == null)
            return;
        
        Vector3 scale = transform.lossyScale;
        Vector3 localScale = transform.localScale;
        
        // calculate what the sprites scale would have to be in local scale:
        //
        // screen height / actual height gives us the ratio ie height_ratio = 2
        // aspect ratio is width / height so to get the correct scale we multiple it by the aspect ratio
        // to get that same totalscale in local terms we divide it by the overarching parents scale
        // we've got that scale into local units instead of world units
        // it also respects rotation so becomes important if the sprite is rotated at all
        //
        // most of the time parent and child scale is 1, however sometimes if the sprite has a explicit
        // parent scale it will be less, the scale fall off is also important if the item has been disabled
        // and thus is slightly off screen (so fills screen then doesnt)
        
        float aspectRatio = uicamera.pixelRect.width / uicamera.pixelRect.height;
        
        // Dividing by lossyScale takes out the parent scale. With lossy scale 1, local 1 and
        // aspect 1.5, x becomes 3 and y becomes 2.
        localScale.x *= (2 * aspectRatio) / scale.x;
        localScale.y *= 2 / scale.y;        
        
        transform.localScale = localScale;
    }
}
