// Stands in for Unity's UnityEngine.EventSystems handler interfaces (IEventSystemHandler and the
// pointer-click handler the UI components answer).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
