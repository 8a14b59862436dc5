/*
 * Grants one click, then rejects further AllowClick calls until enough LateUpdate passes have
 * counted the block down.
 */
using UnityEngine;

public class ButtonClickedGroup : MonoBehaviour
{
    public bool oneClickPerFrameLimit = true;
    private bool clickTaken = false; 
    public int blockedFrames = 2;
    private int _blockedFrames;

    public bool AllowClick()
    {
        if (!clickTaken)
        {
            _blockedFrames = blockedFrames; 
            clickTaken = true;
            return true;
        }
        return false;
    }

    void Start()
    {

    }

    void LateUpdate()
    {
        // With blockedFrames 2, LateUpdate steps 2 to 1 to 0, and the third pass clears
        // clickTaken.
        if (_blockedFrames <= 0)
        {
            clickTaken = false;
        }
        else
        {
            _blockedFrames--;
        }
    }
}
