/*
 * A button that stores one move, shows its readable name, and on Click asks GameController to
 * perform the legal move with the same MoveID.
 */
using TMPro;
using UnityEngine;

public class MoveButton : MonoBehaviour
{
    public CallAceWhist.Move move;

    public void Click()
    {
        GameController.i.PlayerOtherMove(move.MoveID());
    }

    public void Set(CallAceWhist.Move move)
    {
        this.move = move;
        this.GetComponentInChildren<TextMeshProUGUI>().text = move.HumanReadableName();
    }
}
