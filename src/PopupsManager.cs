/*
 * Creates the downloading popup once, on the surviving singleton, and starts it hidden; Popup
 * shows and hides by toggling its object's active state.
 */
using UnityEngine;

public class PopupsManager : BaseGenericSingleton<PopupsManager>
{
    public Popup gameIsBeingDownloadedPopup;

    protected override void UniqueAwake()
    {
        base.UniqueAwake();
        gameIsBeingDownloadedPopup = new GameObject("GameIsBeingDownloadedPopup").AddComponent<Popup>();
        gameIsBeingDownloadedPopup.gameObject.SetActive(false);
    }
}

public class Popup : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
