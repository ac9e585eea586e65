/*
 * Moves the map camera by deltas its caller passes in. Both drag methods end in Drag, which tells
 * every onDrag callback whether a move happened and scales the move by the current height, so a
 * higher camera pans farther. Zoom changes only the height, clamped to minHeight..maxHeight, and
 * inputBlocked stops drag, zoom and rotate alike.
 */
using System;
using UnityEngine;

/// <summary>
/// The camera of the tablet's map view: dragged over the airport (2D from above, or 3D orbiting), zoomed and rotated
/// by the map view's input while input is not blocked.
/// </summary>
[RequireComponent(typeof(Camera))]
public class MapViewCameraController : MonoBehaviour
{
    [SerializeField] private float dragSpeed = 1f;
    [SerializeField] private float zoomSpeed = 0.01f;
    [SerializeField] private float rotateSpeed = 0.2f;
    [SerializeField] private float minHeight = 50f;
    [SerializeField] private float maxHeight = 2000f;

    private Action<bool> onDrag = _ => { };
    private bool inputBlocked;
    /// <summary>
    /// Sign applied to 2D drags; FlipCamera negates it as it turns the view 180 degrees, so 2D drag
    /// directions reverse along with the view.
    /// </summary>
    private float flip = 1f;

    public void Initialize()
    {
        inputBlocked = false;
    }

    public void AddOnDragAction(Action<bool> action)
    {
        onDrag += action;
    }

    public void SetInputBlocked(bool value)
    {
        inputBlocked = value;
    }

    public void FlipCamera()
    {
        flip = -flip;
        transform.Rotate(0f, 0f, 180f, Space.Self);
    }

    public void CameraDrag2D(Vector2 delta)
    {
        Drag(new Vector3(-delta.x, 0f, -delta.y) * flip);
    }

    public void CameraDrag3D(Vector2 delta)
    {
        Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        Vector3 right = Vector3.ProjectOnPlane(transform.right, Vector3.up).normalized;
        Drag(-(right * delta.x + forward * delta.y));
    }

    private void Drag(Vector3 move)
    {
        bool isDragging = !inputBlocked && move.sqrMagnitude > 0f;
        onDrag(isDragging);
        if (isDragging)
        {
            // At height 500 and dragSpeed 1, a 2D delta of (10, 0) becomes (-10, 0, 0) and moves
            // the camera 50 units along -x.
            transform.position += move * dragSpeed * transform.position.y / 100f;
        }
    }

    public void Zoom(Vector2 scroll)
    {
        if (inputBlocked)
            return;

        Vector3 position = transform.position;
        // Zoom is proportional to height: at 1000, with scroll.y 10 and zoomSpeed 0.01, the height
        // drops by 100 to 900.
        position.y = Mathf.Clamp(position.y - scroll.y * zoomSpeed * position.y, minHeight, maxHeight);
        transform.position = position;
    }

    public void Rotate(Vector2 delta)
    {
        if (inputBlocked)
            return;

        transform.Rotate(Vector3.up, delta.x * rotateSpeed, Space.World);
    }
}
