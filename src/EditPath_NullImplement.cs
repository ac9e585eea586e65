/*
 * An IEditPath whose Edit leaves the given path unchanged.
 */
using JalroRen.PathsTool;
using System.Collections.Generic;

public class EditPath_NullImplement : IEditPath
{
    public void Edit(List<PathElement> path)
    {
        return;
    }
}
