// Stand-in for NGUI's example EnvelopContent: Execute fits a widget around its content; nothing
// is laid out here.
using UnityEngine;

public class EnvelopContent : MonoBehaviour
{
    public void Execute()
    {
    }
}
