/*
 * Opens and closes a tray through Animator triggers. The Base button toggles it, and every button
 * under Tray, including inactive ones, closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlyoutMenu : MonoBehaviour
{
  Animator animator;

  bool tabsOpen;
  int openHash;
  int closedHash;

  void Awake()
  {
    animator = GetComponent<Animator>();
    openHash = Animator.StringToHash("Open");
    closedHash = Animator.StringToHash("Closed");
    transform.Find("Base").GetComponent<Button>().onClick.AddListener(() =>
    {
      EnableTabFlyout(!tabsOpen);
    });
    foreach (var button in transform.Find("Tray").GetComponentsInChildren<Button>(true))
    {
      button.onClick.AddListener(() =>
      {
        EnableTabFlyout(false);
      });
    }
  }

  void EnableTabFlyout(bool on)
  {
    tabsOpen = on;
    // tabsOpen records only the last trigger sent; it does not read the animator's state.
    animator.SetTrigger(on ? openHash : closedHash);
  }
}
