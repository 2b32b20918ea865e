// Stand-in for System.Collections.Generic.PriorityQueue<TElement, TPriority> (.NET 6), which net48 lacks:
// an array-backed min-heap; Dequeue returns the element of the lowest priority.
namespace System.Collections.Generic;

public class PriorityQueue<TElement, TPriority>
{
    private readonly List<(TElement Element, TPriority Priority)> _nodes = [];
    /// <summary>
    /// Priorities are always compared with Comparer&lt;TPriority&gt;.Default here, unlike .NET,
    /// whose constructors can also take a custom IComparer&lt;TPriority&gt;.
    /// </summary>
    private readonly IComparer<TPriority> _comparer = Comparer<TPriority>.Default;

    public int Count => _nodes.Count;

    public void Enqueue(TElement element, TPriority priority)
    {
        _nodes.Add((element, priority));
        int index = _nodes.Count - 1;
        while (index > 0)
        {
            int parent = (index - 1) / 2;
            if (_comparer.Compare(_nodes[index].Priority, _nodes[parent].Priority) >= 0) break;
            (_nodes[index], _nodes[parent]) = (_nodes[parent], _nodes[index]);
            index = parent;
        }
    }

    public TElement Dequeue()
    {
        if (_nodes.Count == 0) throw new InvalidOperationException("Queue empty.");

        TElement result = _nodes[0].Element;
        int last = _nodes.Count - 1;
        _nodes[0] = _nodes[last];
        _nodes.RemoveAt(last);

        int index = 0;
        while (true)
        {
            int left = index * 2 + 1, smallest = index;
            if (left < _nodes.Count && _comparer.Compare(_nodes[left].Priority, _nodes[smallest].Priority) < 0) smallest = left;
            if (left + 1 < _nodes.Count && _comparer.Compare(_nodes[left + 1].Priority, _nodes[smallest].Priority) < 0) smallest = left + 1;
            if (smallest == index) break;
            (_nodes[index], _nodes[smallest]) = (_nodes[smallest], _nodes[index]);
            index = smallest;
        }
        return result;
    }
}
