/*
 * At Start, sets the _Color of this object's MeshRenderer material to mainColor.
 */
using UnityEngine;

public sealed class FontColorChanger : MonoBehaviour 
{
    public Color mainColor = Color.black;

    // Use this for initialization
    void Start()
    {
        transform.GetComponent<MeshRenderer>().material.SetColor("_Color", mainColor);
    }
}
