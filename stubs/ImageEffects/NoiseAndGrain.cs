// Stand-in for the Noise And Grain image effect (Unity standard assets): a camera component; rendering
// is inert here, so it only keeps whether it is enabled.
using UnityEngine;

public class NoiseAndGrain : MonoBehaviour
{
}
