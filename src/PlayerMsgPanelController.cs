/*
 * Exposes a Text and an Image so that a player message panel can be wired up in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerMsgPanelController : MonoBehaviour
{
    public Text MsgText;
    public Image MsgImage;

    private string _msg;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable()
    {
    }
}
