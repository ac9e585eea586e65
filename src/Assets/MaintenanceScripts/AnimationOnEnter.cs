/*
 * Opens a set of animators when something enters a watched area, and closes them some time after
 * the area becomes empty. Awake registers two callbacks on the area and starts it checking. The
 * add callback cancels any pending close, sets the "Open" bool, raises OpenEvent and hides the nav
 * mesh object. The all-removed callback restarts a coroutine that waits, then undoes those steps.
 * The opened flag makes a repeated entry while open do nothing except cancel the pending close.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Animations;

public class AnimationOnEnter : MonoBehaviour
{
    [SerializeField]
    private CheckArea objectArea;
    [SerializeField]
    private float exitTime = 5f;
    [SerializeField]
    private GameObject navMeshCollider;
    [SerializeField]
    private Animator[] animators;
    [SerializeField, Tooltip("Should toggle animators active state?")]
    private bool optimize;
    /// <summary>
    /// Hashed once so each SetBool uses an int instead of a string lookup.
    /// </summary>
    private static readonly int open = Animator.StringToHash("Open");

    private Coroutine exitCoroutine;
    private bool opened;

    public event Action OpenEvent;
    public event Action CloseEvent;

    private void Awake()
    {
        // An empty inspector array falls back to this object's own Animator, so every loop below
        // has at least one entry.
        if (animators.Length < 1)
        {
            animators = new Animator[1];
            animators[0] = GetComponent<Animator>();
        }

        // With optimize set, the animators stay disabled until the first opening turns them on.
        if (optimize)
        {
            foreach (Animator anims in animators)
            {
                anims.enabled = false;
            }
        }

        objectArea.SetAddedAction(ObjectAreaAdded);
        objectArea.SetAllRemovedAction(ObjectAreaAllRemoved);
        objectArea.StartChecking();
    }

    private void ObjectAreaAdded(CheckObject obj)
    {
        // A new arrival while a close is pending cancels it, so the door stays open.
        if (exitCoroutine != null)
        {
            StopCoroutine(exitCoroutine);
            exitCoroutine = null;
        }

        // Already open: the animators, events and collider are left untouched, so OpenEvent is not
        // raised twice.
        if (opened)
        {
            return;
        }

        foreach (Animator anims in animators)
        {
            anims.enabled = true;
            anims.SetBool(open, true);
        }

        OpenEvent?.Invoke();

        if (navMeshCollider)
        {
            navMeshCollider.SetActive(false);
        }

        opened = true;
    }

    private void ObjectAreaAllRemoved()
    {
        if (exitCoroutine != null)
        {
            StopCoroutine(exitCoroutine);
        }
        // Restarting the coroutine counts the close delay from the latest moment the area emptied.
        exitCoroutine = StartCoroutine(ExitCoroutine());
    }

    private IEnumerator ExitCoroutine()
    {
        yield return new WaitForSeconds(6);
        Exit();
        // exitTime only delays turning the animators off after Open is set false; it is the time
        // the close animation gets before the animators are disabled.
        if (optimize)
        {
            yield return new WaitForSeconds(exitTime);
            foreach (Animator anims in animators)
            {
                anims.enabled = false;
            }
        }
        // Cleared so a later arrival does not try to stop a coroutine that has already finished.
        exitCoroutine = null;
    }

    private void Exit()
    {
        foreach (Animator anims in animators)
        {
            anims.SetBool(open, false);
        }

        CloseEvent?.Invoke();

        if (navMeshCollider)
        {
            navMeshCollider.SetActive(true);
        }

        opened = false;
    }
}
