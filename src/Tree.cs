/*
 * A directed graph of unique values. Each node keeps lists of predecessors and successors, and a
 * dictionary maps each value to its node. Add and AddToNewest record the value they add as Newest;
 * AddToNode does not change it. Adding an existing value throws from the dictionary, and asking
 * about an unknown value throws KeyNotFoundException.
 */
using System.Collections.Generic;

public class Tree<T>
{
    public T Root => root.Value;
    public T Newest { get; private set; }

    private TreeElement<T> root;
    private Dictionary<T, TreeElement<T>> elements;

    /// <summary>
    /// Node holding one value plus links both ways; a node can have several predecessors as well as
    /// several successors.
    /// </summary>
    private class TreeElement<T1>
    {
        public T1 Value { get; private set; }
        public List<TreeElement<T1>> Prev { get; private set; }
        public List<TreeElement<T1>> Next { get; set; }

        public TreeElement(T1 value, List<TreeElement<T1>> prev)
        {
            Value = value;
            Prev = prev;
            Next = new List<TreeElement<T1>>();
        }

        public void AddNext(TreeElement<T1> nextElement)
        {
            Next.Add(nextElement);
        }

        /// <summary>
        /// Replaces the successor list with a fresh one-item list rather than clearing the old list
        /// in place.
        /// </summary>
        public void SetNext(TreeElement<T1> nextElement)
        {
            var list = new List<TreeElement<T1>>();
            list.Add(nextElement);
            Next = list;
        }
    }

    public List<T> GetKeys()
    {
        var list = new List<T>();

        foreach (var item in elements)
        {
            list.Add(item.Key);
        }

        return list;
    }

    public Tree(T value)
    {
        root = new TreeElement<T>(value, new List<TreeElement<T>>());
        elements = new Dictionary<T, TreeElement<T>>();
        elements.Add(value, root);
        Newest = value;
    }

    /// <summary>
    /// Links the new node after every listed predecessor; an empty prev leaves it with no
    /// predecessors, unreachable from the root.
    /// </summary>
    public void Add(T value, List<T> prev)
    {
        var prevList = new List<TreeElement<T>>();

        for (var i = 0; i < prev.Count; i++)
        {
            prevList.Add(elements[prev[i]]);
        }

        var element = new TreeElement<T>(value, prevList);
        elements.Add(value, element);

        for (var i = 0; i < prevList.Count; i++)
        {
            prevList[i].AddNext(element);
        }

        Newest = value;
    }

    /// <summary>
    /// Chains the new value after Newest, so repeated calls build a straight line.
    /// </summary>
    public void AddToNewest(T value)
    {
        var prevList = new List<TreeElement<T>> { elements[Newest] };
        var element = new TreeElement<T>(value, prevList);
        elements.Add(value, element);

        for (var i = 0; i < prevList.Count; i++)
        {
            prevList[i].AddNext(element);
        }

        Newest = value;
    }

    public List<T> GetNext(T value)
    {
        var result = new List<T>();

        var element = elements[value];
        for (var i = 0; i < element.Next.Count; i++)
        {
            result.Add(element.Next[i].Value);
        }

        return result;
    }

    public List<T> GetPrev(T value)
    {
        var result = new List<T>();

        var element = elements[value];
        for (var i = 0; i < element.Prev.Count; i++)
        {
            result.Add(element.Prev[i].Value);
        }

        return result;
    }

    /// <summary>
    /// Inserts value between prevValue and all of its successors. Example: with A → {B, C},
    /// AddToNode(A, X) hands A's successor list to X, and B and C then point back to X instead of
    /// A. A then points only to X, giving A → X → {B, C}.
    /// </summary>
    public void AddToNode(T prevValue, T value)
    {
        var node = new TreeElement<T>(value, new List<TreeElement<T>> { elements[prevValue] });

        node.Next = elements[prevValue].Next;

        for (var i = 0; i < node.Next.Count; i++)
        {
            var p = node.Next[i].Prev;
            p[p.IndexOf(elements[prevValue])] = node;
        }

        // SetNext gives A a new list, so X keeps sole ownership of the old successor list handed
        // over above.
        elements[prevValue].SetNext(node);

        elements.Add(value, node);
    }
}
