/*
 * Logs, then loads the main menu scene named by the network manager singleton.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerSceneHandler : NetworkBehaviour
{
    public void GoToMainMenu()
    {
        Debug.Log("Returning to main menu");
        SceneManager.LoadScene(CustomNetworkManager.Instance.mainMenuScene);
    }
}
