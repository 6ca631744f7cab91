/*
 * Makes the attached Button play the "click" sound each time it is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour
{
    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            Music.Play("click");
        });
    }
}
