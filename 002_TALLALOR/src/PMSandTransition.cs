/*
 * Fades the after texture in as a plane over the view. Start builds the material and a plane sized
 * to the texture as a fraction of the screen. FixedUpdate raises position by 0.025 per step, up to
 * 1. Render uses position as the alpha and reports renderDone once the plane is fully opaque,
 * which takes 40 fixed steps.
 */
using UnityEngine;

public class PMSandTransition : PMTransition
{
    public float position;
    public Material material;
    public Mesh mesh;
    
    public override void Render()
    {
        // For a texture 512 wide on a 1024 screen the offset is 0.5 * (0.5 - 1) = -0.25; a texture
        // the size of the screen gives 0.
        float translateMatrixX = 0.5f * ((float)before.width / Screen.width - 1.0f);
        float translateMatrixY = 0.5f * ((float)before.height / Screen.height - 1.0f);
        
        Matrix4x4 translateMatrix = Matrix4x4.TRS(new Vector3(translateMatrixX, translateMatrixY, 0.0f),
                                                  Quaternion.identity,
                                                  new Vector3(1.0f, 1.0f, 1.0f));
        
        Matrix4x4 transform = this.gameObject.transform.localToWorldMatrix * translateMatrix;
        
        Color c = material.color;
        c.a = position;
        material.color = c;
        
        Graphics.DrawMesh(mesh, transform, material, 31);
        
        // The exact comparison works because FixedUpdate clamps position to exactly 1.0.
        if (position == 1)
            renderDone = true;
    }
    
    void FixedUpdate()
    {
        position += 0.025f;
        position = Mathf.Min(1.0f, position);
    }
    
    void Start()
    {
        position = 0;
        
        if (material == null)
            material = new Material(Shader.Find("FadeTransitionShader"));
        
        material.mainTexture = after;
        
        float planeWidth = (float)after.width / Screen.width;
        float planeHeight = (float)after.height / Screen.height;
        
        after.filterMode = FilterMode.Point;
        
        mesh = Primitive.CreatePlaneMesh(planeWidth, planeHeight, 1, 1);
        
        Vector3[] vertices = new Vector3[mesh.vertexCount];
        
        for (int i = 0; i < mesh.vertexCount; i++)
        {
            Vector3 p = mesh.vertices[i];
            // Moves each vertex's z into y and negates x, so the plane stands in XY, mirrored
            // horizontally.
            p.x = -p.x;
            p.y = -p.z;
            p.z = 0.0f;
            vertices[i] = p;
        }
        
        mesh.vertices = vertices;
    }
    
    public override void OnDestroy()
    {
        Destroy(material);
        Destroy(mesh);
        
        base.OnDestroy();
    }
}
