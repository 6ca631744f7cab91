/*
 * Shows the target object only while the game is in the menu state, checking every frame.
 */
using UnityEngine;

public class MainMenuToggler : MonoBehaviour
{
    public GameObject target;

    private void Update()
    {
        target.SetActive(GameController.i.CurrentState == GameController.gameState.Menu);
    }
}
