using UnityEngine.EventSystems;

namespace Delegates
{
    public delegate void ButtonEvent(PointerEventData eventData);
    public delegate void MapButtonAction(MapButton mapButton);
    public delegate void SkinEditorButtonAction(SkinEditorButton skinEditorButton);
    public delegate void SkinEditorToggleClick(SkinEditorButton skinEditorButton, bool isOn);
}
