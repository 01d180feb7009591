/*
 * Reveals the after texture as five vertical strips that slide down into place one after another.
 * Each strip has its own material showing its fifth of the texture, and a height ypos that starts
 * at 1. UpdateTransition lowers a strip by 0.02 per call once the strip before it is at 0.5 or
 * lower. Render draws strip 0 and each later strip whose predecessor is at 0.5 or lower, stops at
 * the first that is not, and sets renderDone when the last strip reaches 0. OnDestroy frees the
 * materials and the mesh.
 */
using UnityEngine;

public class PMSlicesTransition : PMTransition
{
    public Material beforeMaterial;
    /// <summary>
    /// Both arrays are sized from numberOfSlices when the instance is made, so that value must not
    /// change afterwards.
    /// </summary>
    Material[] afterMaterials = new Material[numberOfSlices];
    float[] ypos = new float[numberOfSlices];
    public Mesh mesh;
    
    public static int numberOfSlices = 5;
    
    public override void Render()
    {
        float factor = 1.0f / numberOfSlices;
        
        for (int i = 0; i < numberOfSlices; i++)
        {
            if (i > 0) if (ypos[i-1] > 0.5f) break;
            
            // With five slices, factor 0.2 and 5/2 = 2 in integer division give offsets of -0.4,
            // -0.2, 0, 0.2 and 0.4.
            float translateMatrixX = (factor * i) - (factor * (numberOfSlices/2));
            
            Matrix4x4 translateMatrix = Matrix4x4.TRS(new Vector3(this.transform.position.x + translateMatrixX, ypos[i], this.transform.position.z),
                                                      Quaternion.identity,
                                                      new Vector3(factor, 1, 1));
            
            Matrix4x4 transform = this.gameObject.transform.localToWorldMatrix * translateMatrix;
            Graphics.DrawMesh(mesh, transform, afterMaterials[i], 31);
        }
        
        // Done once the last slice is all the way down.
        if (ypos[numberOfSlices-1] == 0)
            renderDone = true;
    }
    
    public override void UpdateTransition()
    {
        if (ypos[0] > 0)
            ypos[0] -= 0.02f;
        
        // Clamping to exactly 0 is what lets Render's equality test end the transition.
        ypos[0] = Mathf.Max(0, ypos[0]);

        for (int i = 1; i < numberOfSlices; i++)
        {
            if (ypos[i-1] <= 0.5f && ypos[i] > 0)
            {
                ypos[i] -= 0.02f;
                ypos[i] = Mathf.Max(0, ypos[i]);
            }
        }
    }
    
    void Start()
    {
        for (int i = 0; i < numberOfSlices; i++)
            ypos[i] = 1;
        
        for (int i = 0; i < numberOfSlices; i++)
            if (afterMaterials[i] == null)
                afterMaterials[i] = new Material(Shader.Find("FadeTransitionShader"));
        
        for (int i = 0; i < numberOfSlices; i++)
        {
            float factor = 1.0f/numberOfSlices;
            float x = (1.0f/numberOfSlices) * i;
         
            afterMaterials[i].mainTexture = after;
            afterMaterials[i].SetTextureScale("_MainTex", new Vector2(factor, 1));
            // Strip 2, for instance, uses a scale of 0.2 and an offset of 0.4, so it shows u from
            // 0.4 to 0.6.
            afterMaterials[i].SetTextureOffset("_MainTex", new Vector2(x, 0));
        }

        float planeWidth = (float)after.width / Screen.width;
        float planeHeight = (float)after.height / Screen.height;

        mesh = Primitive.CreatePlaneMesh(planeWidth, planeHeight, 1, 1);
        
        Vector3[] vertices = new Vector3[mesh.vertexCount];
        
        for (int i = 0; i < mesh.vertexCount; i++)
        {
            Vector3 p = mesh.vertices[i];
            p.x = -p.x;
            p.y = -p.z;
            p.z = 0;
            vertices[i] = p;
        }
        
        mesh.vertices = vertices;
        mesh.RecalculateBounds();
    }
    
    public override void OnDestroy() {
        DestroyImmediate(beforeMaterial);
        
        for (int i = 0; i < numberOfSlices; i++)
            DestroyImmediate(afterMaterials[i]);
        
        DestroyImmediate(mesh);
        
        base.OnDestroy();
    }
}
