/*
 * A ScrollRect whose begin, drag and end handlers return early while DraggingDisabled is set, so
 * pointer drags do not move the content.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class NoDragScrollRect : ScrollRect
{

	[SerializeField]
	public bool DraggingDisabled = false;


	public override void OnBeginDrag(PointerEventData eventData)
	{
		if(DraggingDisabled){ return; }
		base.OnBeginDrag(eventData);
	}

	public override void OnDrag(PointerEventData eventData)
	{
		if(DraggingDisabled){ return; }
		base.OnDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if(DraggingDisabled){ return; }
		base.OnEndDrag(eventData);
	}
}
