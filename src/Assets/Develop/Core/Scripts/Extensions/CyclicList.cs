using System.Collections.Generic;

namespace Extensions
{
    /// <summary>Hands out the elements of a list in turn, starting again after the last.</summary>
    public class CyclicList<T>
    {
        private readonly List<T> _list;
        private int _next;

        public CyclicList(List<T> list)
        {
            _list = new List<T>(list);
        }

        public T Get()
        {
            if (_list.Count == 0)
                return default(T);
            T item = _list[_next];
            _next = (_next + 1) % _list.Count;
            return item;
        }
    }
}
