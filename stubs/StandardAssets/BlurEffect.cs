// Stand-in for the Standard Assets BlurEffect image effect: a camera behaviour that the scope
// switches on and off; nothing is drawn.
using UnityEngine;

public class BlurEffect : MonoBehaviour
{
}
