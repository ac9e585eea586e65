namespace JalroRen.PathsTool
{
    public enum ConnectionDirection
    {
        FirstToSecond,
        SecondToFirst,
        Both
    }

    public enum VirtualPointConnectionType
    {
        Simple,
        Rounded
    }

    /// <summary>
    /// Changes a path found by Pathfinding before a vehicle follows it.
    /// </summary>
    public interface IEditPath
    {
        void Edit(System.Collections.Generic.List<PathElement> path);
    }
}
