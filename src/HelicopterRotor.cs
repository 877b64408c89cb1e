using UnityEngine;

public sealed class HelicopterRotor : MonoBehaviour
{
    public float rotationSpeed = 3.0f;
    public int axis = 1;

    Vector3 rotation = Vector3.zero;
	// Use this for initialization
	void Start ()
    {
        this.rotation = transform.localEulerAngles;
        // Randomises the start angle so several rotors do not spin in step.
        this.rotation[this.axis] = Random.Range(0.0f, 360.0f);
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Speed is in degrees per second about the chosen axis (0 x, 1 y, 2 z).
        this.rotation[this.axis] += this.rotationSpeed * Time.deltaTime;
        transform.localEulerAngles = this.rotation;
    }
}
