/*
 * Signs the player in to Google Play Games at startup, except in Amazon builds, where the whole
 * step is skipped. Start configures the Play Games platform and activates it as the Unity Social
 * provider. It then calls LogIn, which copies the sign-in state into GameManager.
 */
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialInitialization : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

        if(GameManager.IsAmazonBuild){
            return;
        }

        // Uses the default client configuration, built with no extra options.
        var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration
               .Builder().Build();
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        // recommended for debugging:
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();
        LogIn();

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Signs in to the Play Games service and records the result in GameManager.
    /// </summary>
    public void LogIn()
    {
        if(GameManager.IsAmazonBuild){
            return;
        }

        // Records the current state first, so GameManager is correct even when no sign-in is
        // attempted.
        GameManager.Instance.IsAuthenticated = Social.localUser.authenticated;

        if (!Social.localUser.authenticated)
        {
            // Sign-in is asynchronous, and only success changes GameManager. A failure leaves
            // IsAuthenticated false, and LogIn can be called again later.
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    print("Login Sucess");
                    GameManager.Instance.IsAuthenticated = true;
                }
                else
                {
                    print("Login failed");
                }
            });

        }
    }

}
