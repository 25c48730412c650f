/*
 * Captures the current screen as a PNG, saves it to persistent storage and hands it to the Android
 * share sheet with a text message. TakeScreenshotAndSave is a coroutine, so a MonoBehaviour must
 * run it with StartCoroutine. It builds the message body, then calls shareScreenshot, which reads
 * _body and _shareSubject from the fields. In the editor the file is written but no share is
 * started.
 */
using MoreMountains.Tools;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class ShareScreenHelper
{
    private string _body;

    private string _shareSubject = "Icebreaker Mobile Game";
    private string _path = string.Empty;
    private  string _googlePlayUrl= "https://play.google.com/store/apps/details?id=com.TordeVel.IceBreaker";
    private string _iOSUrl = string.Empty;
    private string _amazonPlayUrl = string.Empty;
    // Use this for initialization
    public IEnumerator TakeScreenshotAndSave(int score)
    {
        //Wait for the end of the frame before sharing
        yield return new WaitForEndOfFrame();
        // Example: a score of 120 gives "Can you beat my score of 120?", and the store lines are
        // appended below it.
        _body = string.Format("Can you beat my score of {0}?",score);
        // Because this runs after the frame has finished rendering, ReadPixels copies the
        // completed frame at full screen size.
        var screenImage = new Texture2D(Screen.width, Screen.height);
        screenImage.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenImage.Apply();
        //Save the screenshot as Screenshot.png in persistentDataPath
        byte[] imageBytes = screenImage.EncodeToPNG();
        // The texture is destroyed as soon as its PNG bytes exist, so it does not stay in memory.
        Object.Destroy(screenImage);
        // The file name is the same every time, so each share overwrites the previous screenshot.
        _path = Application.persistentDataPath + "/screenshot.png";
        File.WriteAllBytes(_path, imageBytes);
        _body = string.Format("{0}\nAvailable on Android: {1}", _body, _googlePlayUrl);
        // Store lines are appended only when their link is set, each on its own line.
        if (!string.IsNullOrEmpty(_iOSUrl))
        {
            _body = string.Format("{0}\nApple iOS: {1}", _body, _iOSUrl);
        }

        if (!string.IsNullOrEmpty(_amazonPlayUrl))
        {
            _body = string.Format("{0}\nAmazon {1}", _body, _amazonPlayUrl);
        }
        shareScreenshot(_path, score);

    }


    void shareScreenshot(string destination,int score)
    {

        // Skipped in the editor, where the Android Java classes are not available.
        if (!Application.isEditor)
        {

            AndroidJavaClass jClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = jClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

            //This gets the app's package name - Needed for intialising the FileProvider
            string packageName = context.Call<string>("getPackageName");
            // Must match the FileProvider authority declared in the app's Android manifest. For
            // example, the package "com.example.game" gives "com.example.game.fileprovider".
            string authorityName = packageName + ".fileprovider";

            //This lets the app use the Intent class
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");

            //This calls the setAction method on the Intent object
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            ////We get the location of the image and convert it as a URI
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", destination);

            AndroidJavaClass fileProvider = new AndroidJavaClass("android.support.v4.content.FileProvider");
            // A content URI from FileProvider lets the receiving app read the file from this app's
            // private storage, which a plain file path would not allow.
            AndroidJavaObject uriObject = fileProvider.CallStatic<AndroidJavaObject>("getUriForFile", context, authorityName, fileObject);

            //This creates the intent and passes the URL of the file
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);

            //This adds the URL and share text to the intent
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), _body);
            // The text and subject travel as extras alongside the image stream.
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), _shareSubject);
            //This defines the file type of the intent
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            //This calls the startActivity method on the Android object
            currentActivity.Call("startActivity", intentObject);

        }
    }
}
