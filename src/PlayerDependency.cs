/*
 * Holds a settable static mouse-up callback that starts null until assigned.
 */
using System;

public static class PlayerDependency
{
    public static Action OnMouseUp { get; set; }
}
