/*
 * Cross-fades between the PMTransition before and after snapshots by drawing a screen-sized plane
 * whose material alpha follows position. Initialize uses direction to choose which snapshot fades,
 * builds the plane and sets the starting position. UpdateTransition then moves position by
 * fadeSpeed toward 1 for a fade in or 0 for a fade out. Render draws at that alpha and sets
 * renderDone when the end value is reached. OnDestroy frees both materials and the mesh before the
 * base cleanup.
 */
using UnityEngine;

public class PMFadeTransition : PMTransition {
    /// <summary>
    /// Alpha of the fading layer, kept between 0 and 1 by UpdateTransition.
    /// </summary>
    public float position;
    public Material beforeMaterial, renderMaterial;
    public Mesh mesh;
    public float fadeSpeed = 0.05f;
    public bool opaque;
    
    private Matrix4x4 renderMatrix;
    
    public override void Render() {
        
        // With opaque set, the other snapshot is drawn first on layer 31 as a backdrop under the
        // fading layer.
        if (opaque)
            Graphics.DrawMesh(mesh, gameObject.transform.localToWorldMatrix, beforeMaterial, 31);
        
        Color c = renderMaterial.color;
        c.a = position;
        renderMaterial.color = c;
        
        Graphics.DrawMesh(mesh, gameObject.transform.localToWorldMatrix, renderMaterial, 31);

        // The exact float comparison works because UpdateTransition clamps position to exactly 1
        // or 0. With a fadeSpeed of 0.05, that takes about 20 updates.
        if (position == (direction == PMTransitionDirection.PM_TransitionIn ? 1 : 0))
            // mark the transition as done
            renderDone = true;
    }
    
    public override void UpdateTransition() {
        if (direction == PMTransitionDirection.PM_TransitionIn) {
            position += fadeSpeed;
            position = Mathf.Min(1, position);
        }
        else {
            position -= fadeSpeed;
            position = Mathf.Max(0, position);
        }
    }
    
    public override void Initialize() {
        // create our render material
        if (renderMaterial == null) {
            // A null renderMaterial means first-time setup; beforeMaterial is cloned from it, so
            // both use the fade shader.
            renderMaterial = new Material(Shader.Find("FadeTransitionShader"));
            beforeMaterial = GameObject.Instantiate(renderMaterial);
        }
        if (direction == PMTransitionDirection.PM_TransitionIn) {
            renderMaterial.mainTexture = PMTransition.after;
            beforeMaterial.mainTexture = PMTransition.before;
            position = 0;
        }
        else {
            renderMaterial.mainTexture = PMTransition.before;
            beforeMaterial.mainTexture = PMTransition.after;
            position = 1;            
        }
        
        // set both textures to point filtering
        PMTransition.before.filterMode = FilterMode.Point;
        PMTransition.after.filterMode = FilterMode.Point;
        
        // The plane's size is the snapshot size as a fraction of the screen; a 1024x768 snapshot
        // on a 1024x768 screen gives 1 by 1.
        float width = ((float) PMTransition.after.width) / Screen.width;
        float height = ((float) PMTransition.after.height) / Screen.height;
        
        // create a plane to render
        mesh = Primitive.CreatePlaneMesh(width, height, 1, 1);
        
        // rotate the plane to face up and flip the image horizontally
        Vector3[] vertices = new Vector3[mesh.vertexCount];
        // Negating x mirrors the plane, and moving the negated z into y stands the flat XZ plane
        // up into XY. RecalculateBounds follows because the vertices moved.
        for (int i = 0; i < mesh.vertexCount; i++) {
            Vector3 v = mesh.vertices[i];
            v.x = -v.x;
            v.y = -v.z;
            v.z = 0;
            vertices[i] = v;
        }
        mesh.vertices = vertices;
        mesh.RecalculateBounds();
    }
    
    public override void OnDestroy() {
        Destroy(renderMaterial);
        Destroy(beforeMaterial);
        Destroy(mesh);
        
        base.OnDestroy();
    }

}
