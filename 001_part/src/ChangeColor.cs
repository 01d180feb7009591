/*
 * Applies a serialized color, yellow by default, to the object's material tint once at startup.
 */
using UnityEngine;
[System.Serializable]
public partial class ChangeColor : MonoBehaviour
{
    public Color color;
    public ChangeColor()
    {
        this.color = Color.yellow;
    }
    public virtual void Start()
    {
        // The color shows only if this object's shader reads the "_TintColor" property.
        this.GetComponent<Renderer>().material.SetColor("_TintColor", this.color);
    }
    public virtual void Update()
    {
    }
}
