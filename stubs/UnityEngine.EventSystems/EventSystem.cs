// Stand-in for Unity's event system (not the engine's): the host's taps land on the play field,
// never on a button.
namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        public GameObject currentSelectedGameObject => null;

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }
}
